/*
 * Keeps board skins as SkinSets of grip and graphic materials. The local one loads lazily from
 * image files in a SkateSkins folder beside the plugin, a built-in one is generated from code art,
 * and other players' ones are rebuilt from bytes received over the network. LoadLocal also
 * re-encodes the chosen images into small JPGs kept for sending. Tick, called regularly, tracks
 * who is in the Photon room so each player gets the local skin once, and destroys the sets of
 * players who leave. Every set owns its textures and materials and frees them when it is replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using Photon.Pun;
using UnityEngine;

namespace CWSkate
{
    // Board skins. A skin is a set of materials: the grip tape on top and the graphic underneath.
    //
    // Local skins load from the plugin folder as PNG files, so anybody can make their own:
    //   SkateSkins/<name>.png        - the graphic
    //   SkateSkins/<name>_grip.png   - the grip tape
    // A missing skin falls back to default.png. Players with the mod see each other's skin.
    internal class SkinSet
    {
        public string Name;
        public Material Grip;
        public Material Graphic;
        public int Version;

        /// <summary>
        /// Every texture and material built for this set, so Destroy can release them together.
        /// </summary>
        private readonly List<UnityEngine.Object> owned = new();

        // Keep Unity textures/materials alive exactly as long as the set that uses them.
        public void Own(UnityEngine.Object o) { if (o != null) owned.Add(o); }

        public void Destroy()
        {
            // Clearing after destroying makes a second call do nothing.
            foreach (var o in owned) if (o != null) UnityEngine.Object.Destroy(o);
            owned.Clear();
        }
    }

    internal static class Skins
    {
        /// <summary>
        /// Has no materials, so code using it falls back to the stock art. Its Version stays 0,
        /// while every built set takes a higher number from versionCounter.
        /// </summary>
        public static readonly SkinSet Default = new() { Name = "default", Version = 0 };

        private static int versionCounter;

        private static SkinSet rideToHell;
        public static SkinSet RideToHell
        {
            get
            {
                // Built on first use and cached for the rest of the session; nothing here destroys
                // it.
                if (rideToHell != null) return rideToHell;
                var s = new SkinSet { Name = "ridetohell" };
                s.Version = ++versionCounter;
                var graphic = SkateArt.RideToHellGraphic(256, 1024);
                var grip = SkateArt.RideToHellGrip(192, 768);
                s.Graphic = MakeMat(s, graphic, 0.4f);
                s.Grip = MakeMat(s, grip, 0.05f);
                rideToHell = s;
                return s;
            }
        }

        // ---------- Files ----------
        public static string Folder
        {
            get
            {
                // The folder sits beside the plugin's DLL; if the assembly location is empty, the
                // BepInEx plugin folder is used instead.
                var dir = Path.GetDirectoryName(typeof(SkatePlugin).Assembly.Location);
                if (string.IsNullOrEmpty(dir)) dir = BepInEx.Paths.PluginPath;
                return Path.Combine(dir, "SkateSkins");
            }
        }

        public static void Init()
        {
            try
            {
                // CreateDirectory does nothing if the folder exists. An exception anywhere in this
                // block skips the rest of it and is only logged.
                Directory.CreateDirectory(Folder);
                var def = Path.Combine(Folder, "default.png");
                var defGrip = Path.Combine(Folder, "default_grip.png");
                // Defaults are generated only when missing, so a user's edited default.png is
                // never overwritten.
                if (!File.Exists(def)) WriteTex(def, SkateArt.GraphicTex(256, 1024));
                if (!File.Exists(defGrip)) WriteTex(defGrip, SkateArt.GripTex(192, 768));

                var readme = Path.Combine(Folder, "README.txt");
                if (!File.Exists(readme))
                    File.WriteAllText(readme,
@"Скины для доски CW Skate
========================

Каждый скин — это картинка PNG (или JPG):
  имя.png       — низ доски (рисунок, который видно во время флипов)
  имя_grip.png  — верх доски, шкурка (необязательно)

Как сделать свой:
  1. Скопируй default.png (и если хочешь default_grip.png) и переименуй, например в fire.png и fire_grip.png.
  2. Нарисуй что хочешь. Верх картинки = нос доски. Картинка растягивается на всю доску,
     лучше всего соотношение сторон 1:4 (например 256 x 1024). Углы картинки не видно — доска закруглённая.
  3. В игре нажми F8 -> вкладка «Скин» -> выбери свой. Кнопка «Обновить» подхватывает новые файлы без перезапуска.

Игроки с модом видят твой скин, даже если у них нет этого файла.
", Encoding.UTF8);
                var readmeEn = Path.Combine(Folder, "README_EN.txt");
                if (!File.Exists(readmeEn))
                    File.WriteAllText(readmeEn,
@"CW Skate board skins
====================

Every skin is a PNG (or JPG) picture:
  name.png       - the bottom of the board (the graphic you see during flips)
  name_grip.png  - the top of the board, the grip tape (optional)

Making your own:
  1. Copy default.png (and default_grip.png if you like) and rename them, e.g. fire.png and fire_grip.png.
  2. Draw whatever you want. The top of the picture = the nose of the board. The picture is stretched over
     the whole board, a 1:4 aspect ratio works best (e.g. 256 x 1024). The corners don't show - the board is rounded.
  3. In the game press F8 -> the Skin tab -> pick yours. The Refresh button picks up new files without a restart.

Players with the mod see your skin, even if they don't have the file.
", Encoding.UTF8);
                var readmeFr = Path.Combine(Folder, "README_FR.txt");
                if (!File.Exists(readmeFr))
                    File.WriteAllText(readmeFr,
@"Skins de planche CW Skate
=========================

Chaque skin est une image PNG (ou JPG) :
  nom.png       - le dessous de la planche (le graphisme qu'on voit pendant les flips)
  nom_grip.png  - le dessus de la planche, le grip (facultatif)

Faire le tien :
  1. Copie default.png (et default_grip.png si tu veux) et renomme-les, par exemple fire.png et fire_grip.png.
  2. Dessine ce que tu veux. Le haut de l'image = le nose de la planche. L'image est étirée sur
     toute la planche, un format 1:4 marche le mieux (par exemple 256 x 1024). Les coins ne se voient pas - la planche est arrondie.
  3. En jeu, appuie sur F8 -> l'onglet Skin -> choisis le tien. Le bouton Actualiser charge les nouveaux fichiers sans redémarrer.

Les joueurs qui ont le mod voient ton skin, même s'ils n'ont pas le fichier.
", Encoding.UTF8);
                var readmeZh = Path.Combine(Folder, "README_ZH.txt");
                if (!File.Exists(readmeZh))
                    File.WriteAllText(readmeZh,
@"CW Skate 滑板皮肤
=================

每个皮肤就是一张 PNG（或 JPG）图片：
  名字.png       - 滑板底面（翻板时能看到的图案）
  名字_grip.png  - 滑板正面，砂纸（可选）

自制皮肤：
  1. 复制 default.png（想要的话也复制 default_grip.png）并改名，比如 fire.png 和 fire_grip.png。
  2. 随便画。图片上方 = 板头。图片会拉伸铺满整块滑板，
     长宽比 1:4 效果最好（比如 256 x 1024）。四个角看不到 - 滑板是圆角的。
  3. 在游戏里按 F8 -> “皮肤”页 -> 选你的皮肤。“刷新”按钮不用重启就能读到新文件。

装了模组的玩家都能看到你的皮肤，就算他们没有这个文件。
", Encoding.UTF8);
            }
            catch (Exception e) { SkatePlugin.Log.LogWarning("Skin folder setup failed: " + e.Message); }

            // A new pick is loaded the next time the local skin is asked for.
            SkatePlugin.Skin.SettingChanged += (_, _) => localLoadedName = null;
        }

        private static void WriteTex(string path, Texture2D t)
        {
            File.WriteAllBytes(path, t.EncodeToPNG());
            // Only the encoded bytes are kept; the generated texture is freed right away.
            UnityEngine.Object.Destroy(t);
        }

        public static List<string> Available
        {
            // Built on first read and rebuilt only by Refresh, so new files appear only after
            // Refresh runs.
            get { if (available == null) Refresh(); return available; }
        }

        private static List<string> available;

        public static void Refresh()
        {
            available = new List<string>();
            try
            {
                foreach (var f in Directory.GetFiles(Folder))
                {
                    var ext = Path.GetExtension(f).ToLowerInvariant();
                    if (ext != ".png" && ext != ".jpg" && ext != ".jpeg") continue;
                    var n = Path.GetFileNameWithoutExtension(f);
                    // A grip image belongs to the skin with the same base name, so it is not
                    // listed as a skin of its own.
                    if (n.EndsWith("_grip", StringComparison.OrdinalIgnoreCase)) continue;
                    // fire.png and fire.jpg give a single entry, "fire".
                    if (!available.Contains(n)) available.Add(n);
                }
            }
            catch { }
            // If listing the folder failed, the list still ends up holding just "default".
            available.Sort(StringComparer.OrdinalIgnoreCase);
            available.Remove("default");
            // "default" always comes first, even when its file is missing, so the list is never
            // empty and Cycle's modulo has a nonzero count.
            available.Insert(0, "default");
            // Forces the next Local read to reload, which picks up edits to the current skin's
            // files.
            localLoadedName = null;
        }

        public static void Cycle(int dir)
        {
            var list = Available;
            int i = list.FindIndex(n => string.Equals(n, SkatePlugin.Skin.Value, StringComparison.OrdinalIgnoreCase));
            // Wraps both ways. With four skins, dir +1 from index 3 gives (3+1+4)%4 = 0, and dir
            // -1 from index 0 gives (0-1+4)%4 = 3. A current value that is not in the list has
            // index -1, so +1 lands on 0.
            i = (i + dir + list.Count) % list.Count;
            // When the value changes, the SettingChanged handler from Init clears localLoadedName,
            // so the next Local read loads the new pick.
            SkatePlugin.Skin.Value = list[i];
        }

        public static void OpenFolder()
        {
            // Backslashes become forward slashes to form a file URL, and any error opening it is
            // ignored.
            try { Application.OpenURL("file:///" + Folder.Replace('\\', '/')); } catch { }
        }

        private static SkinSet local;
        private static string localLoadedName;

        public static SkinSet Local
        {
            get
            {
                // Reloads when nothing is loaded yet or the configured name differs from the last
                // one loaded. A failed load still records the name, so it is not retried on every
                // read.
                if (local == null || localLoadedName != SkatePlugin.Skin.Value) LoadLocal();
                return local;
            }
        }

        // "name" with any of the image extensions. Returns null if missing.
        private static string FindFile(string name)
        {
            // Extensions are tried in this order, so fire.png wins over fire.jpg.
            foreach (var ext in new[] { ".png", ".jpg", ".jpeg" })
            {
                var p = Path.Combine(Folder, name + ext);
                if (File.Exists(p)) return p;
            }
            return null;
        }

        private static void LoadLocal()
        {
            string name = SkatePlugin.Skin.Value;
            // Recorded before loading, so the Local getter stops reloading even if this load
            // fails.
            localLoadedName = name;

            var old = local;
            // The new set takes the field before loading. The old one is destroyed only at the
            // end, after the new materials exist.
            local = new SkinSet { Name = name, Version = ++versionCounter };
            // Outgoing bytes start empty, so a skin that fails to load is sent as empty arrays.
            sendGraphic = sendGrip = new byte[0];
            try
            {
                string graphicFile = FindFile(name);
                string gripFile = FindFile(name + "_grip");
                // An unknown name falls back to both default files. A missing default skin does
                // not warn, and a graphic found without a grip file leaves Grip null.
                if (graphicFile == null && name != "default")
                {
                    SkatePlugin.Log.LogWarning($"Skin '{name}' not found in {Folder}");
                    graphicFile = FindFile("default");
                    gripFile = FindFile("default_grip");
                }

                if (graphicFile != null)
                {
                    var g = LoadTex(File.ReadAllBytes(graphicFile));
                    if (g != null)
                    {
                        local.Graphic = MakeMat(local, g, 0.35f);
                        // The graphic is sent at most 256x1024, and the grip below at most
                        // 128x512.
                        sendGraphic = Encode(g, 256, 1024);
                    }
                }
                if (gripFile != null)
                {
                    var gr = LoadTex(File.ReadAllBytes(gripFile));
                    if (gr != null)
                    {
                        local.Grip = MakeMat(local, gr, 0.05f);
                        sendGrip = Encode(gr, 128, 512);
                    }
                }
            }
            catch (Exception e)
            {
                SkatePlugin.Log.LogWarning($"Failed to load skin '{name}': {e.Message}");
            }
            old?.Destroy();
            // Every reload is offered to the whole room; BroadcastSkin returns early when not in
            // one.
            BroadcastSkin(null);
        }

        private static Texture2D LoadTex(byte[] data)
        {
            if (data == null || data.Length == 0) return null;
            // The 2x2 size is only a starting value: LoadImage resizes the texture to the decoded
            // PNG or JPG and returns false for data it cannot read. Mipmaps are on so trilinear
            // filtering has levels to blend.
            var t = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            if (!t.LoadImage(data))
            {
                UnityEngine.Object.Destroy(t);
                return null;
            }
            t.wrapMode = TextureWrapMode.Repeat;
            t.filterMode = FilterMode.Trilinear;
            t.anisoLevel = 4;
            return t;
        }

        private static Material MakeMat(SkinSet set, Texture2D t, float smooth)
        {
            // The set owns both the texture and the material, so its Destroy frees them together.
            var m = SkateArt.NewMat(Color.white, t, smooth, 0f);
            set.Own(t); set.Own(m);
            return m;
        }

        // Multiplayer: a skin is sent as compressed image files (a few KB each). The receiver
        // builds real materials from them.
        private static byte[] sendGraphic, sendGrip;

        private static readonly Dictionary<int, SkinSet> remote = new();
        private static readonly HashSet<int> knownActors = new();
        private static bool sentAfterJoin;
        private static float tickTimer;

        // Jpeg (quality 80), downscaled only if oversize.
        private static byte[] Encode(Texture2D src, int maxW, int maxH)
        {
            try
            {
                // Scale is the smaller of the two fits, capped at 1, so images are only ever
                // shrunk and keep their aspect ratio. For example, 512x2048 into 256x1024 gives
                // 0.5 and 256x1024, while 100x400 stays 100x400. Neither side goes below 8 pixels.
                float scale = Mathf.Min(1f, Mathf.Min((float)maxW / src.width, (float)maxH / src.height));
                int w = Mathf.Max(8, Mathf.RoundToInt(src.width * scale));
                int h = Mathf.Max(8, Mathf.RoundToInt(src.height * scale));
                var rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
                Graphics.Blit(src, rt); // GPU downscale
                // ReadPixels reads from the active render texture, so rt is made active here and
                // the previous one is restored after reading.
                var prev = RenderTexture.active; RenderTexture.active = rt;
                // RGB24 drops alpha, which JPG does not store anyway.
                var tex = new Texture2D(w, h, TextureFormat.RGB24, false);
                tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                tex.Apply();
                RenderTexture.active = prev; RenderTexture.ReleaseTemporary(rt);
                var bytes = tex.EncodeToJPG(80);
                UnityEngine.Object.Destroy(tex);
                return bytes;
            }
            catch (Exception e)
            {
                SkatePlugin.Log.LogWarning($"Skin encode failed: {e.Message}");
                // An empty array is what gets sent when encoding fails.
                return new byte[0];
            }
        }

        // Another player's skin, or the default one if they have sent none.
        public static SkinSet ForActor(int actor)
        {
            // Players who sent nothing, or whose set was dropped when they left, get Default.
            return remote.TryGetValue(actor, out var s) ? s : Default;
        }

        public static void OnRemoteSkin(int actor, byte[] graphic, byte[] grip)
        {
            // Our own skin echoed back is ignored, since the local set comes from files.
            if (PhotonNetwork.LocalPlayer != null && actor == PhotonNetwork.LocalPlayer.ActorNumber) return;

            var set = new SkinSet { Name = "remote", Version = ++versionCounter };
            // Empty or unreadable bytes make LoadTex return null, leaving that material null so
            // the stock art is used.
            var g = LoadTex(graphic);
            if (g != null) set.Graphic = MakeMat(set, g, 0.35f);
            var gr = LoadTex(grip);
            if (gr != null) set.Grip = MakeMat(set, gr, 0.05f);

            // The previous set for this actor is freed only after the new one is built.
            if (remote.TryGetValue(actor, out var old)) old.Destroy();
            remote[actor] = set;
        }

        private static void BroadcastSkin(int[] targets)
        {
            // Outside a room, or in offline mode, there is no one to send to.
            if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode) return;
            if (local == null)
            {
                // Loading the local skin broadcasts it.
                _ = Local;
                return;
            }
            NetSync.SendSkin(sendGraphic ?? new byte[0], sendGrip ?? new byte[0], targets);
        }

        public static void Tick() // runs its work once per second
        {
            // Unscaled time keeps the once-per-second pace even when the game's time scale is
            // slowed or zero.
            tickTimer -= Time.unscaledDeltaTime;
            if (tickTimer > 0f) return;
            tickTimer = 1f;
            try
            {
                // Leaving the room resets all sync state, so the next join counts as fresh and
                // everyone gets our skin again.
                if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
                {
                    knownActors.Clear();
                    sentAfterJoin = false;
                    foreach (var s in remote.Values) s.Destroy();
                    remote.Clear();
                    return;
                }

                var others = PhotonNetwork.PlayerListOthers;
                var joined = new List<int>();
                var present = new HashSet<int>();
                foreach (var p in others)
                {
                    present.Add(p.ActorNumber);
                    // HashSet.Add returns true only for actor numbers not seen before, which marks
                    // them as newly joined.
                    if (knownActors.Add(p.ActorNumber)) joined.Add(p.ActorNumber);
                }

                // Departed actors are collected first because knownActors cannot be changed while
                // it is being enumerated.
                var left = new List<int>();
                foreach (var a in knownActors)
                    if (!present.Contains(a)) left.Add(a);
                foreach (var a in left)
                {
                    knownActors.Remove(a);
                    if (remote.TryGetValue(a, out var s))
                    {
                        s.Destroy();
                        remote.Remove(a);
                    }
                }

                // Everyone gets our skin once after we join; newcomers get it when they arrive.
                if (!sentAfterJoin)
                {
                    sentAfterJoin = true;
                    // On the first tick in a room, everyone present gets one full send. If we are
                    // alone, nothing is sent but the flag is still set, so later arrivals get
                    // targeted sends through joined.
                    if (others.Length != 0) BroadcastSkin(null);
                }
                else if (joined.Count > 0)
                {
                    // Only the newcomers are targeted, since players already present were sent the
                    // skin earlier.
                    BroadcastSkin(joined.ToArray());
                }
            }
            catch (Exception e)
            {
                SkatePlugin.Log.LogWarning("Skin sync: " + e.Message);
            }
        }
    }
}
