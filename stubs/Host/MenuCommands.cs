// Stand-in for the host program: scenario commands for the menu side (plug-in values, files in the run folder,
// the game's language, the cursor, what the boards show).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public partial class Runner
    {
        // call Type.Member [args]: a static member of the plug-in (CWSkate.Type) read, or a static method run; prints the value.
        private void Call(List<string> a)
        {
            int dot = a[1].LastIndexOf('.');
            var t = PluginType(a[1].Substring(0, dot)) ?? throw new ArgumentException("no plug-in type " + a[1].Substring(0, dot));
            string name = a[1].Substring(dot + 1);
            var args = a.Skip(2).ToArray();
            const BindingFlags any = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            object value;
            var m = t.GetMethods(any).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
            if (m != null)
                value = m.Invoke(null, m.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray());
            else if (args.Length == 0 && t.GetProperty(name, any) is PropertyInfo pi)
                value = pi.GetValue(null);
            else if (args.Length == 0 && t.GetField(name, any) is FieldInfo fi)
                value = fi.GetValue(null);
            else throw new ArgumentException("no static " + a[1] + " with " + args.Length + " arguments");
            Print("call " + a[1] + " = " + (value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value));
        }

        private static object Convert(string s, Type type) =>
            type.IsEnum ? Enum.Parse(type, s, true) : System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);

        // Files held open with no sharing, as another program holding them does.
        private readonly Dictionary<string, FileStream> locked = new Dictionary<string, FileStream>();

        // file <path in the run folder> png <w> <h> <r> <g> <b> | bytes <text>: a picture of one colour, or raw
        // bytes (\n for a new line); lock | unlock: held open so that no one can read or write it, or let go.
        private void WriteFile(List<string> a)
        {
            string path = Path.Combine(runDir, a[1]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (a[2] == "lock" || a[2] == "unlock")
            {
                if (a[2] == "lock") locked[a[1]] = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                else locked[a[1]].Dispose();
                Print("file " + a[2] + "ed: " + a[1]);
                return;
            }
            if (a[2] == "png")
            {
                var tex = new Texture2D((int)N(a[3]), (int)N(a[4]));
                var c = new Color(N(a[5]), N(a[6]), N(a[7]), 1f);
                tex.SetPixels(Enumerable.Repeat(c, tex.width * tex.height).ToArray());
                File.WriteAllBytes(path, tex.EncodeToPNG());
            }
            else File.WriteAllText(path, string.Join(" ", a.Skip(3)).Replace("\\n", "\n"));
            Print("file put: " + a[1]);
        }

        // board: every board deck in the scene and the pictures on it (grip, graphic): size and centre colour.
        private void PrintBoards()
        {
            foreach (var r in UnityEngine.Object.FindObjectsOfType<MeshRenderer>())
            {
                var mats = r.sharedMaterials;
                if (r.gameObject.name != "Deck" || mats.Length < 2) continue;
                string Pic(Material m)
                {
                    var tex = m != null ? m.mainTexture as Texture2D : null;
                    if (tex == null) return "none";
                    var c = tex.GetPixel(tex.width / 2, tex.height / 2);
                    return tex.width + "x" + tex.height + " (" + F(c.r) + ", " + F(c.g) + ", " + F(c.b) + ")";
                }
                var board = r.transform.parent.parent;
                Print("board " + (board.root != board ? board.root.name + "/" : "") + board.name
                    + ": grip " + Pic(mats[0]) + ", graphic " + Pic(mats[1]));
            }
        }
    }
}
