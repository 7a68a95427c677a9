/*
 * Links the game's bot list to the Player objects that carry the bots, and back, and measures the
 * distance to the nearest monster. Lookups in both directions are cached in dictionaries that are
 * simply emptied once they pass 128 entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CWSkate
{
    // Finds Bot/Player objects through the game's BotHandler list.
    internal static class Monsters
    {
        private static readonly List<Bot> none = new List<Bot>();
        private static readonly Dictionary<Bot, Player> owner = new Dictionary<Bot, Player>();
        private static readonly Dictionary<Player, Bot> botOf = new Dictionary<Player, Bot>();

        public static List<Bot> Bots
        {
            // Returns a shared empty list when the handler or its list is missing, so callers can
            // loop without null checks.
            get { return (BotHandler.instance != null && BotHandler.instance.bots != null) ? BotHandler.instance.bots : none; }
        }

        public static Player PlayerOf(Bot bot)
        {
            if (bot == null) return null;
            Player p;
            // A cached null is not reused; the component search runs again.
            if (owner.TryGetValue(bot, out p) && p != null) return p;
            p = bot.GetComponentInParent<Player>();
            // Falls back to searching down from the root object when no Player sits above the bot.
            if (p == null) p = bot.transform.root.GetComponentInChildren<Player>();
            if (owner.Count > 128) owner.Clear();
            owner[bot] = p;
            return p;
        }

        public static Bot BotOf(Player monster)
        {
            if (monster == null) return null;
            Bot b;
            if (botOf.TryGetValue(monster, out b) && b != null) return b;
            b = monster.GetComponentInChildren<Bot>();
            if (b == null) b = monster.transform.root.GetComponentInChildren<Bot>();
            if (botOf.Count > 128) botOf.Clear();
            botOf[monster] = b;
            return b;
        }

        // Distance from a point to the nearest living monster (maxvalue if none).
        public static float Nearest(Vector3 pos)
        {
            float best = float.MaxValue;
            foreach (Bot bot in Bots)
            {
                if (bot == null) continue;
                Player p = PlayerOf(bot);
                // Skips only bots whose Player is known to be dead; a bot with no Player found
                // still counts.
                if (p != null && p.data != null && p.data.dead) continue;
                float d = Vector3.Distance(bot.Center(), pos);
                if (d < best) best = d;
            }
            // Stays float.MaxValue when no bot qualifies.
            return best;
        }
    }
}
