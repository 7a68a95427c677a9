// Stand-in for BepInEx 5: the plug-in attribute, the plug-in base class and the folder paths.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
        }
    }

    /// <summary>The BepInEx folders; the host sets them before it loads the plug-in.</summary>
    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        public static string PluginPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "plugins");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        private ConfigFile config;
        private ManualLogSource logger;

        private BepInPlugin Metadata
        {
            get
            {
                var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
                if (meta == null) throw new InvalidOperationException(GetType().FullName + " has no [BepInPlugin] attribute");
                return meta;
            }
        }

        /// <summary>Log source named after the plug-in.</summary>
        protected ManualLogSource Logger => logger ??= new ManualLogSource(Metadata.Name);

        /// <summary>The plug-in's config file, created on first use at Paths.ConfigPath/GUID.cfg.</summary>
        public ConfigFile Config
        {
            get
            {
                if (config == null)
                {
                    var meta = Metadata;
                    config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
                }
                return config;
            }
        }
    }
}
