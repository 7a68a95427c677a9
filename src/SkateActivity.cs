/*
 * Keeps the latest skate moment for each actor and kind of moment, so content providers can ask
 * whether that moment is still fresh. Local scores the local player's moment by trick text, low
 * health and the riding situation, clamps the power to 1..5, stores it and sends it to peers
 * through NetSync.SendActivity. Record writes into a shared static dictionary and replaces any
 * earlier entry for the same actor and kind. Recent reads that entry back only within a time
 * window.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace CWSkate
{
    /// <summary>Recent skateboarding activity used to highlight camera moments.</summary>
    internal static class SkateActivity
    {
        /// <summary>
        /// Seconds a moment counts as fresh in Recent; Humbled moments use 10 seconds instead.
        /// </summary>
        private const float Window = 2.2f;
        private struct Rec { public float time; public int combo; public string trick; public float power; }
        /// <summary>
        /// Entries are overwritten, never removed; Recent just ignores ones older than the window.
        /// </summary>
        private static readonly Dictionary<long, Rec> recent = new Dictionary<long, Rec>();

        /// <summary>
        /// Packs actor and kind into one key, e.g. actor 3 with kind byte 5 gives 3 * 64 + 5 = 197.
        /// </summary>
        private static long Key(int actor, SkateAct kind) { return actor * 64L + (byte)kind; }

        public static void Record(int actor, SkateAct kind, int combo, string trick, float power = 1f)
        {
            // Power is clamped here as well, so every caller's value ends up in 1..5, and the
            // trick text is filtered through Ascii.
            recent[Key(actor, kind)] = new Rec
            {
                time = Time.time, combo = combo, trick = Ascii(trick),
                power = Mathf.Clamp(power, 1f, 5f)
            };
        }

        /// <summary>Records the local player's own moment with combo/trick metadata.</summary>
        public static void Local(SkateAct kind, int combo = 0, string trick = "", float power = 1f)
        {
            Player player = Player.localPlayer;
            // Without a network owner there is no actor number to key the moment by, so nothing is
            // recorded or sent.
            if (player == null || player.refs.view == null || player.refs.view.Owner == null) return;
            power *= TrickBonus(kind, trick);
            // Multipliers stack: power 1 with "Double Kickflip" gives 1.5, and health 20 on a
            // living player raises it to 1.95 before the situation bonus and the clamp.
            if (player.data != null && !player.data.dead && player.data.health < 35f) power *= 1.3f;
            power *= SituationBonus(kind);
            power = Mathf.Clamp(power, 1f, 5f);
            Record(player.refs.view.Owner.ActorNumber, kind, combo, trick, power);
            // Stored locally first, then the same clamped values are sent to peers.
            NetSync.SendActivity(kind, combo, trick, power);   // let every peer feature us, too
        }

        /// <summary>Returns true when a moment of this kind was recorded very recently.</summary>
        public static bool Recent(int actor, SkateAct kind, out int combo, out string trick, out float power)
        {
            combo = 0; trick = ""; power = 1f;
            float window = kind == SkateAct.Humbled ? 10f : Window;
            // A missing or stale entry returns false with the defaults set above (combo 0, empty
            // trick, power 1).
            if (!recent.TryGetValue(Key(actor, kind), out Rec rec) || Time.time - rec.time > window)
                return false;
            combo = rec.combo;
            trick = rec.trick;
            power = rec.power;
            return true;
        }

        /// <summary>
        /// Only these kinds get SituationBonus; Bail, Escape, smacks and the other non-trick kinds
        /// always get 1.
        /// </summary>
        private static bool IsTrick(SkateAct k)
        {
            switch (k)
            {
                case SkateAct.Ollie: case SkateAct.Flip: case SkateAct.Grab: case SkateAct.Spin:
                case SkateAct.Grind: case SkateAct.Manual: case SkateAct.BigAir: case SkateAct.Combo:
                case SkateAct.Wallride: case SkateAct.Wallplant: case SkateAct.DropIn:
                case SkateAct.BoardThrow: case SkateAct.BoardDance: case SkateAct.HippieJump:
                case SkateAct.MonsterGrind: case SkateAct.Skitch: case SkateAct.Train:
                case SkateAct.RocketRide:
                    return true;
                default: return false;
            }
        }

        /// <summary>Situation scoring: an escape under pursuit, a worn-out board,
        /// or a trick above a monster is worth notably more content.</summary>
        private static float SituationBonus(SkateAct kind)
        {
            SkateController me = SkateController.Local;
            // Gives no bonus unless the local controller exists and is riding.
            if (me == null || !me.Riding || !IsTrick(kind)) return 1f;
            float b = 1f;
            // Fleeing while riding is worth 1.3, or 2 for a BoardDance.
            if (me.Escaping) b *= kind == SkateAct.BoardDance ? 2f : 1.3f;
            if (SkatePlugin.WearEnabled.Value && BoardWear.Local < 0.3f) b *= 1.2f;
            if (me.Airborne && MonsterBelow(me.HipPos)) b *= 1.5f;
            return b;
        }

        /// <summary>True when a live monster is just below us.</summary>
        private static bool MonsterBelow(Vector3 hip)
        {
            // A monster counts when it is within 2.5 m horizontally and its center is between 0.3
            // m and 6 m below the hip; a bot with no player still counts.
            foreach (Bot m in Monsters.Bots)
            {
                if (m == null) continue;
                Player mp = Monsters.PlayerOf(m);
                if (mp != null && mp.data != null && mp.data.dead) continue;
                Vector3 c = m.Center();
                Vector3 flat = c - hip; flat.y = 0f;
                if (flat.magnitude < 2.5f && c.y < hip.y - 0.3f && c.y > hip.y - 6f) return true;
            }
            return false;
        }

        /// <summary>Legendary tricks and difficult spin/flip multipliers.</summary>
        public static float TrickBonus(SkateAct kind, string trick)
        {
            if (string.IsNullOrEmpty(trick)) return 1f;
            float b = 1f;
            // Triple and Double exclude each other; the other words stack, e.g. "Triple Tre Flip"
            // gives 2.2 * 1.3 = 2.86.
            if (trick.Contains("Triple")) b *= 2.2f;
            else if (trick.Contains("Double")) b *= 1.5f;
            if (trick.Contains("Fakie")) b *= 1.15f;
            if (trick.Contains("Tre Flip") || trick.Contains("Impossible")) b *= 1.3f;
            if (trick.Contains("Boneless")) b *= 1.4f;
            if (trick.Contains("Nose Manual")) b *= 1.4f;
            if (trick.Contains("Boardslide")) b *= 1.3f;
            if (trick.Contains("Revert")) b *= 1.2f;
            if (trick.Contains("Melon")) b *= 1.1f;
            if (trick.Contains("Nosegrab") || trick.Contains("Tailgrab")) b *= 1.2f;
            if (trick.Contains("Stalefish") || trick.Contains("Crail")) b *= 1.25f;
            if (trick.Contains("Airwalk")) b *= 1.5f;
            if (trick.Contains("Superman")) b *= 1.7f;
            if (trick.Contains("Backflip") || trick.Contains("Frontflip")) b *= 1.8f;
            if (trick.Contains("Big Drop In")) b *= 1.3f;
            if (kind == SkateAct.Spin)
            {
                string digits = "";
                // Every digit in the text is joined, so "Fakie 720" parses as 720 and gives 1.7.
                // Text with no digits fails TryParse and gets no spin bonus.
                foreach (char ch in trick) if (ch >= '0' && ch <= '9') digits += ch;
                if (int.TryParse(digits, out int deg))
                {
                    // Kickturns only need 360 degrees, for a 1.3 bonus.
                    if (trick.StartsWith("Kickturn"))
                    {
                        if (deg >= 360) b *= 1.3f;
                    }
                    else
                        b *= deg >= 900 ? 2.2f : deg >= 720 ? 1.7f : deg >= 540 ? 1.3f : 1f;
                }
            }
            return b;
        }

        /// <summary>Keeps printable ASCII without the "|" separator, clamped to 40 chars.</summary>
        private static string Ascii(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            StringBuilder sb = new StringBuilder(s.Length);
            // Drops control characters, non-ASCII characters and the "|" used as the comment text
            // separator.
            foreach (char c in s) if (c >= 32 && c < 127 && c != '|') sb.Append(c);
            return sb.Length <= 40 ? sb.ToString() : sb.ToString(0, 40);
        }
    }
}
