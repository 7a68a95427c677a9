/*
 * Harmony prefixes stop a riding player from starting emotes listed in a config setting. IsBlocked
 * parses the comma- or semicolon-separated list only when the setting text changes, trimming and
 * lowercasing each entry. An emote is blocked when an entry equals its animation name or appears
 * anywhere in the combined animation, item name and display name. Riding asks the local skate
 * controller about the local player and the synced network state about anyone else. Both prefixes
 * let the original method run if anything throws.
 */
using HarmonyLib;
using UnityEngine;
using Zorro.Core;
using Zorro.Settings;

namespace CWSkate
{
    // На доске нельзя запускать эмоции из списка в конфиге (имя анимации,
    // имя предмета или displayName). Блок стоит и на клавише, и на DoEmote.
    internal static class EmoteBlock
    {
        /// <summary>
        /// This parsed list matches cachedSetting and is rebuilt only when the config text differs.
        /// </summary>
        private static string[] blocked = System.Array.Empty<string>();
        private static string cachedSetting;
        /// <summary>
        /// Starting at -10 lets the first popup show immediately.
        /// </summary>
        private static float lastPopup = -10f;

        public static bool IsBlocked(Item emote)
        {
            if (emote == null) return false;
            var setting = SkatePlugin.BlockedEmotes.Value ?? "";
            if (setting != cachedSetting)
            {
                cachedSetting = setting;
                blocked = setting.Split(new[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < blocked.Length; i++) blocked[i] = blocked[i].Trim().ToLowerInvariant();
            }
            string anim = emote.emoteInfo?.animationName ?? "";
            // This is a substring match: an entry "dance" blocks any emote whose animation, item
            // name or display name contains "dance".
            string line = (anim + "|" + emote.name + "|" + emote.displayName).ToLowerInvariant();
            foreach (var b in blocked)
            {
                // Entries made only of spaces become empty after trimming and are skipped here.
                if (b.Length == 0) continue;
                if ((anim.ToLowerInvariant() == b) || line.Contains(b)) return true;
            }
            return false;
        }

        private static bool Riding(Player p)
        {
            if (p == null) return false;
            if (p.IsLocal) return SkateController.Local != null && SkateController.Local.player == p && SkateController.Local.Riding;
            return NetSync.GetState(p) == NetSync.StateRiding;
        }

        // клавиша эмоции на доске: заблокированную не запускаем и показываем подсказку
        [HarmonyPatch(typeof(PlayerEmotes), "Update")]
        private static class Patch_EmoteKey
        {
            private static bool Prefix(PlayerEmotes __instance)
            {
                try
                {
                    var p = __instance.GetComponent<Player>();
                    // The original runs unless the local player is pressing the emote key, is not
                    // already emoting (emoteTime is 0 or less) and is riding.
                    if (p == null || !p.IsLocal || !p.input.emoteIsPressed
                        || p.data.emoteTime > 0f || !Riding(p)) return true;
                    if (!p.TryGetInventory(out var inventory) || !IsBlocked(inventory.emote)) return true;
                    // The popup shows at most once every 2 seconds while the key is held.
                    if (Time.time - lastPopup > 2f)
                    {
                        lastPopup = Time.time;
                        SkateHUD.Popup(Lang.T("НА ДОСКЕ ТАК НЕЛЬЗЯ", "CAN'T DO THAT ON A BOARD"),
                            new Color(1f, 0.7f, 0.4f), 1.6f, true);
                    }
                    // Returning false skips the whole of PlayerEmotes.Update for this frame.
                    return false;
                }
                catch { return true; }
            }
        }

        [HarmonyPatch(typeof(PlayerEmotes), "DoEmote")]
        private static class Patch_DoEmote
        {
            private static bool Prefix(PlayerEmotes __instance, Item emote)
            {
                // This also blocks emotes started by other paths, including for remote players
                // that the network state reports as riding.
                try { return !Riding(__instance.GetComponent<Player>()) || !IsBlocked(emote); }
                catch { return true; }
            }
        }
    }
}
