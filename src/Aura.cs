using UnityEngine;

namespace CWSkate
{
    // The aura rank ladder. Rank names stay English in every language; the top rank is AURA GOD.
    internal static class Aura
    {
        /// <summary>
        /// Aura needed for each rank, lowest first. Negative aura (bail penalties at 0) stays at
        /// the first rank.
        /// </summary>
        private static readonly long[] Thresholds =
        {
            0, 1_000, 5_000, 15_000, 40_000, 100_000, 200_000, 400_000, 800_000, 1_500_000
        };

        private static readonly string[] Names =
        {
            "NPC", "Rookie", "Skater", "Shredder", "Local Legend", "Pro", "Sigma", "Aura Farmer", "Aura Lord", "AURA GOD"
        };

        private static readonly Color[] Colors =
        {
            new Color(0.7f, 0.7f, 0.7f),    // NPC: grey
            new Color(1f, 1f, 1f),          // Rookie: white
            new Color(0.45f, 1f, 0.45f),    // Skater: green
            new Color(0.3f, 0.95f, 1f),     // Shredder: cyan
            new Color(0.35f, 0.6f, 1f),     // Local Legend: blue
            new Color(0.7f, 0.45f, 1f),     // Pro: purple
            new Color(1f, 0.45f, 0.85f),    // Sigma: pink
            new Color(1f, 0.55f, 0.2f),     // Aura Farmer: orange
            new Color(1f, 0.85f, 0.25f),    // Aura Lord: gold
            new Color(1f, 1f, 1f)           // AURA GOD: rainbow, see RankColor
        };

        public static int RankIndex(long aura)
        {
            int i = Thresholds.Length - 1;
            while (i > 0 && aura < Thresholds[i]) i--;
            return i;
        }

        public static string RankName(long aura) => Names[RankIndex(aura)];

        /// <summary>
        /// The rank's colour. AURA GOD cycles through the rainbow (one lap in about 3 s), which
        /// is what every reader shows: HUD, tags, halo and wheel trails.
        /// </summary>
        public static Color RankColor(long aura)
        {
            if (IsMaxRank(aura)) return Color.HSVToRGB(Time.time * 0.33f % 1f, 0.6f, 1f);
            return Colors[RankIndex(aura)];
        }

        /// <summary>Glow strength of the rank, 0 at the first rank up to 1 at AURA GOD.</summary>
        public static float RankGlow(long aura) => RankIndex(aura) / (float)(Thresholds.Length - 1);

        /// <summary>Aura needed for the next rank; 0 at the top rank.</summary>
        public static long NextThreshold(long aura)
        {
            int i = RankIndex(aura);
            return i + 1 < Thresholds.Length ? Thresholds[i + 1] : 0L;
        }

        public static bool IsMaxRank(long aura) => aura >= Thresholds[Thresholds.Length - 1];
    }
}
