using System.Collections.Generic;

namespace CWSkate
{
    // The running trick chain. Every trick adds its points and raises the multiplier by one;
    // the chain ends after Window seconds with no new trick while nothing is under way, and
    // the controller then banks Value as aura.
    internal class Combo
    {
        /// <summary>
        /// Seconds of plain rolling after the last trick before the combo ends. Longer than the
        /// 0.7 s revert window after a landing, so a revert can still join the chain.
        /// </summary>
        public const float Window = 2f;

        /// <summary>Trick names in the order they were done.</summary>
        public readonly List<string> Names = new List<string>();

        /// <summary>Points of all tricks and bonuses, before the multiplier.</summary>
        public float Points { get; private set; }

        /// <summary>Seconds since the last trick or keep-alive.</summary>
        private float idle;

        public int Count => Names.Count;

        public bool Active => Names.Count > 0;

        /// <summary>One per trick in the chain, so three tricks give x3.</summary>
        public int Multiplier => System.Math.Max(1, Names.Count);

        /// <summary>
        /// What the combo is worth: points times the multiplier times AuraMultiplier, rounded.
        /// 100 + 250 + 200 over three tricks gives 550 x 3 = 1650 at AuraMultiplier 1.
        /// </summary>
        public long Value => (long)System.Math.Round((double)Points * Multiplier * SkatePlugin.AuraMultiplier.Value);

        public void Add(string name, float points)
        {
            Names.Add(name);
            Points += points;
            idle = 0f;
        }

        // Extra points that are not a trick of their own (air time, a bounce). They only join a
        // running combo and do not raise the multiplier.
        public void AddBonus(float points)
        {
            if (!Active) return;
            Points += points;
        }

        // Something is still going on: restart the window.
        public void KeepAlive()
        {
            idle = 0f;
        }

        /// <summary>
        /// Runs every frame. busy is true while a trick is under way (air, grind, manual ...),
        /// which holds the window open. Returns true once the combo has ended and must be
        /// committed; the caller clears it.
        /// </summary>
        public bool Tick(float dt, bool busy)
        {
            if (!Active) return false;
            if (busy)
            {
                idle = 0f;
                return false;
            }
            idle += dt;
            return idle >= Window;
        }

        public void Clear()
        {
            Names.Clear();
            Points = 0f;
            idle = 0f;
        }
    }
}
