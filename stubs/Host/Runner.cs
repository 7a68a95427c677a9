// Stand-in for the host program: the run itself, the frame clock and what gets printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Logging;
using Photon.Pun;
using UnityEngine;

namespace Host
{
    public partial class Runner
    {
        public const float FrameTime = 1f / 60f;

        private readonly string runDir;
        private readonly Dictionary<string, DateTime> files = new Dictionary<string, DateTime>();
        private HashSet<string> onScreen = new HashSet<string>();
        public bool Failed;
        public Assembly Plugin;
        public World World;

        public Runner(string runDir) { this.runDir = runDir; }

        public static string F(float v) => v.ToString("0.00", CultureInfo.InvariantCulture);
        public static string V(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";

        public void Print(string text) =>
            Console.WriteLine("[" + Time.unscaledTime.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(7) + "] " + text);

        public void Start()
        {
            Directory.CreateDirectory(runDir);
            Paths.ConfigPath = Path.Combine(runDir, "BepInEx", "config");
            Paths.PluginPath = Path.Combine(runDir, "BepInEx", "plugins");
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);
            ManualLogSource.Printed = (level, source, text) => Print("[" + level + ":" + source + "] " + text);
            Debug.Printed = (type, text) => Print("[Unity " + type + "] " + text);
            PhotonStandIn.Traffic = text => Print("net> " + text);
            AudioSource.Played = text => Print("sound: " + text);
            GuiStandIn.Dropped = text => Print("gui: " + text);
            GameItemsStandIn.Print = text => Print(text);
            GameItemsStandIn.CommentShown = text => Print("comment: " + text);
            GameItemsStandIn.SoundPlayed = text => Print("sound: " + text);
            GuiStandIn.Install();
            EngineLoop.PhysicsStep = Physics.Simulate;
            UnityEngine.Random.InitState(1);

            World = new World();
            World.BuildAssets();
            LoadPlugin();
            World.BuildScene();
            ScanFiles(false);
        }

        // As BepInEx's chainloader: the plug-in's dll sits in the plugins folder, its
        // [BepInPlugin] class is added to a new GameObject and Awake runs.
        private void LoadPlugin()
        {
            string source = Path.Combine(AppContext.BaseDirectory, "plugin", "CWSkate.dll");
            string target = Path.Combine(Paths.PluginPath, "CWSkate.dll");
            File.Copy(source, target, true);
            Plugin = Assembly.LoadFrom(target);
            foreach (var type in Plugin.GetTypes())
            {
                var meta = type.GetCustomAttribute<BepInPlugin>();
                if (meta == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                Print("Loading [" + meta.Name + " " + meta.Version + "]");
                // BepInEx's chainloader adds every loaded plug-in to one shared manager object and
                // honours dependency and process attributes; this stub gives each plug-in its own
                // object named after its GUID and checks neither.
                var holder = new GameObject("BepInEx_Manager_" + meta.GUID);
                holder.AddComponent(type);
            }
        }

        // Runs one frame and prints what changed.
        public void Frame()
        {
            EngineLoop.Frame(FrameTime);
            Observe();
        }

        // The texts on screen this frame: shadows and repeats folded, rich text stripped.
        public List<string> ScreenTexts()
        {
            var list = new List<string>();
            foreach (var item in GuiStandIn.Drawn)
            {
                if (item.Color.a < 0.05f || (item.Color.r + item.Color.g + item.Color.b < 0.05f)) continue;
                string text = GuiStandIn.Plain(item.Text ?? "").Trim();
                if (text.Length == 0) continue;
                foreach (var line in text.Split('\n'))
                    if (line.Trim().Length > 0 && (list.Count == 0 || list[list.Count - 1] != line.Trim())) list.Add(line.Trim());
            }
            return list;
        }

        private static string Shape(string text) => Regex.Replace(text, "[0-9]+", "#");

        private void Observe()
        {
            var now = new HashSet<string>();
            foreach (var text in ScreenTexts())
            {
                string key = Shape(text);
                if (now.Add(key) && !onScreen.Contains(key)) Print("screen: " + text);
            }
            onScreen = now;
            if (Time.frameCount % 30 == 0) ScanFiles(true);
        }

        public void ScanFiles(bool report)
        {
            foreach (var path in Directory.GetFiles(runDir, "*", SearchOption.AllDirectories))
            {
                var stamp = File.GetLastWriteTimeUtc(path);
                if (files.TryGetValue(path, out var seen) && seen == stamp) continue;
                files[path] = stamp;
                if (report && !path.EndsWith(".dll")) Print("file written: " + Path.GetRelativePath(runDir, path).Replace('\\', '/'));
            }
        }

        public Type PluginType(string name) => Plugin.GetType("CWSkate." + name);

        public object PluginStatic(string type, string member)
        {
            var t = PluginType(type);
            const BindingFlags any = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var p = t.GetProperty(member, any);
            return p != null ? p.GetValue(null) : t.GetField(member, any)?.GetValue(null);
        }
    }
}
