// Stand-in for the host program: the scenario commands, one a line, run top to bottom on the frame clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using UnityEngine;

namespace Host
{
    public partial class Runner
    {
        private readonly Dictionary<KeyCode, float> releaseAt = new Dictionary<KeyCode, float>();

        public void Execute(IEnumerable<string> lines)
        {
            int n = 0;
            foreach (var raw in lines)
            {
                n++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try { Command(Split(line)); }
                catch (Exception e)
                {
                    Print("scenario line " + n + " failed: " + line + " -- " + (e.InnerException ?? e).Message);
                    Failed = true;
                }
            }
            Print("end of scenario");
        }

        private static List<string> Split(string line) =>
            Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();

        public static float N(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        public static Vector3 Vec(List<string> a, int i) => new Vector3(N(a[i]), N(a[i + 1]), N(a[i + 2]));
        public static KeyCode Key(string s) => (KeyCode)Enum.Parse(typeof(KeyCode), s, true);

        // Options written as name=value after the positional words.
        private static string Opt(List<string> a, string name, string fallback = null)
        {
            foreach (var w in a)
                if (w.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase)) return w.Substring(name.Length + 1);
            return fallback;
        }

        private void Wait(float seconds)
        {
            int frames = Mathf.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++)
            {
                foreach (var k in releaseAt.Where(p => p.Value <= Time.time + FrameTime * 0.5f).Select(p => p.Key).ToList())
                {
                    Input.SetKey(k, false);
                    releaseAt.Remove(k);
                }
                Frame();
            }
        }

        private void Command(List<string> a)
        {
            string c = a[0].ToLowerInvariant();
            switch (c)
            {
                case "wait": Wait(N(a[1])); break;
                case "hold":
                    Input.SetKey(Key(a[1]), true);
                    if (a.Count > 2) releaseAt[Key(a[1])] = Time.time + N(a[2]);
                    break;
                case "release": Input.SetKey(Key(a[1]), false); break;
                case "press": Input.Tap(Key(a[1])); break;
                case "mouse": Input.MoveMouse(new Vector2(N(a[1]), N(a[2]))); break;
                case "look": World.Local.data.playerLookValues = new Vector2(N(a[1]), a.Count > 2 ? N(a[2]) : 0f); break;
                case "say": Print("-- " + string.Join(" ", a.Skip(1))); break;
                case "screen": Print("screen now: " + string.Join(" | ", ScreenTexts())); break;
                case "state": PrintState(a.Count > 1 ? World.Find(a[1]) : null); break;
                case "trace":
                    for (float end = Time.time + N(a[1]); Time.time < end - 0.001f;) { Wait(FrameTime); PrintState(); }
                    break;
                case "config": SetConfig(a[1], string.Join(" ", a.Skip(2))); break;
                case "gui":
                    switch (a[1].ToLowerInvariant())
                    {
                        case "click": GuiStandIn.Click(a[2]); break;
                        case "slider": GuiStandIn.SetSlider(int.Parse(a[2]), N(a[3])); break;
                        // A key press reaches both: OnGUI's KeyDown event and Input, in the same frame.
                        case "key": GuiStandIn.KeyDown(Key(a[2])); Input.Tap(Key(a[2])); break;
                    }
                    break;
                case "call": Call(a); break;
                case "file": WriteFile(a); break;
                case "board": PrintBoards(); break;
                case "language": GameItemsStandIn.SetGameLanguage(a[1]); break;
                case "cursor": Print("cursor: " + Cursor.lockState + (Cursor.visible ? " visible" : " hidden")); break;
                case "box":
                case "ramp":
                case "wall":
                    World.Box(Opt(a, "name", c), Vec(a, 1), Vec(a, 4),
                        Quaternion.Euler(N(Opt(a, "pitch", "0")), N(Opt(a, "yaw", "0")), N(Opt(a, "roll", "0"))),
                        Opt(a, "layer", "Terrain"));
                    break;
                case "rail":
                {
                    // rail x z top length yaw: a thin bar whose top is at the given height
                    float top = N(a[3]);
                    World.Box(Opt(a, "name", "Rail"), new Vector3(N(a[1]), top - 0.03f, N(a[2])), new Vector3(0.06f, 0.06f, N(a[4])),
                        Quaternion.Euler(0f, N(a[5]), 0f), Opt(a, "layer", "Default"));
                    break;
                }
                case "spawn": World.Teleport(World.Local, Vec(a, 1), a.Count > 4 ? N(a[4]) : (float?)null); break;
                default: Extra(c, a); break;
            }
        }

        private void SetConfig(string key, string value)
        {
            var cfg = (ConfigFile)PluginStatic("SkatePlugin", "Cfg");
            foreach (var kv in cfg)
            {
                if (kv.Key.Key != key && kv.Key.Section + "/" + kv.Key.Key != key) continue;
                kv.Value.SetSerializedValue(value);
                Print("config " + kv.Key.Section + "/" + kv.Key.Key + " = " + kv.Value.GetSerializedValue());
                return;
            }
            throw new ArgumentException("no config entry " + key);
        }

        public void PrintState(Player who = null)
        {
            var p = who ?? World.Local;
            var hip = p.refs.ragdoll.GetBodypart(BodypartType.Hip).rig;
            var sb = new StringBuilder("state" + (who != null ? " " + who.name : "") + ": pos " + V(hip.position) + " vel " + V(hip.linearVelocity)
                + " grounded " + p.data.isGrounded + " ragdoll " + p.Ragdoll() + " dead " + p.data.dead
                + " health " + F(p.data.health) + (p.data.isCrouching ? " crouching" : "")
                + " look " + F(p.data.playerLookValues.x) + " cam " + V(Camera.main.transform.position));
            var sc = p.GetComponent(PluginType("SkateController"));
            if (sc != null) sb.Append(" | SkateController:");
            if (sc != null)
                foreach (var prop in sc.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    var v = prop.GetValue(sc);
                    if (v is bool b && b) sb.Append(" " + prop.Name);
                    else if (v is float f && prop.Name == "Speed") sb.Append(" Speed " + F(f));
                }
            sb.Append(" aura " + PluginStatic("Progress", "Aura"));
            Print(sb.ToString());
        }
    }
}
