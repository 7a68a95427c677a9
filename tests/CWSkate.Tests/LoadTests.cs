using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

namespace CWSkate.Tests
{
    public class LoadTests
    {
        // The plug-in added to a GameObject as BepInEx does: its config is bound and written with
        // the numbered sections, and the board is in the game's item database.
        [Fact]
        public void PluginBindsConfigAndRegistersBoard()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cwskate-load-" + System.Guid.NewGuid().ToString("N"));
            Paths.ConfigPath = dir;
            Paths.PluginPath = dir;
            Directory.CreateDirectory(dir);
            GameItemsStandIn.SetUp();

            new GameObject("BepInEx_Manager").AddComponent<SkatePlugin>();

            string cfg = File.ReadAllText(Path.Combine(dir, "com.zalvirix.cwskate.cfg"));
            Assert.Contains("[1. Keys]", cfg);
            Assert.Contains("[14. Dev]", cfg);
            Assert.Contains("ToggleSkateboard = B", cfg);
            Assert.Contains(ItemDatabase.Instance.Objects, i => i != null && i.name == "Skateboard" && i.price == 400);
        }
    }
}
