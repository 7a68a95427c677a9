// Stand-in for BepInEx 5: log sources.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        /// <summary>Host hook (level, source, text) that prints each line; when null, lines go to the console.</summary>
        public static Action<string, string, string> Printed;

        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data) { Print("Info", data); }
        public void LogWarning(object data) { Print("Warning", data); }
        public void LogError(object data) { Print("Error", data); }

        private void Print(string level, object data)
        {
            string text = data?.ToString() ?? "";
            if (Printed != null) Printed(level, SourceName, text);
            else Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName.PadLeft(10) + "] " + text);
        }
    }
}
