using System.IO;
using Xunit;

namespace CWSkate.Tests
{
    public class StartTests
    {
        // Job 1 through the host: loaded as BepInEx loads it, the plug-in says so, writes its
        // config with the numbered sections, and its manager puts the skate controller on the
        // local player.
        [Fact]
        public void HostLoadsPluginAndManagerAttachesController()
        {
            string dir = HostRun.NewRunDir();
            string output = HostRun.Run("wait 0.5\nstate\n", dir);
            Assert.Contains("CW Skate 1.0.0 loaded. Press B to ride, F8 for settings.", output);
            Assert.Contains("SkateController", HostRun.LastState(output));
            string cfg = File.ReadAllText(Path.Combine(dir, "BepInEx", "config", "com.zalvirix.cwskate.cfg"));
            Assert.Contains("[1. Keys]", cfg);
            Assert.Contains("[14. Dev]", cfg);
            Assert.Contains("ToggleSkateboard = B", cfg);
        }
    }
}
