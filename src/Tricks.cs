using UnityEngine;

namespace CWSkate
{
    // Names, points, timing and board rotation of flips, spins and grabs. The names are what the
    // HUD, the records, the content bonuses (SkateActivity.TrickBonus) and the comment sections
    // read, so they stay English and keep these exact spellings.
    internal static class Tricks
    {
        /// <summary>
        /// Seconds for one rotation at FlipSpeed 1. A plain ollie stays up about 0.6 s, so a
        /// single flip fits in it and a double needs a charged pop.
        /// </summary>
        public static float FlipDuration(Flip f)
        {
            switch (f)
            {
                case Flip.Kickflip: return 0.4f;
                case Flip.Heelflip: return 0.4f;
                case Flip.ShoveIt: return 0.35f;
                case Flip.TreFlip: return 0.5f;
                case Flip.Impossible: return 0.5f;
                case Flip.HalfCab: return 0.45f;
                default: return 0.4f;
            }
        }

        // "Kickflip", "Double Kickflip", "Triple Kickflip".
        public static string FlipName(Flip f, int count)
        {
            string name;
            switch (f)
            {
                case Flip.Kickflip: name = "Kickflip"; break;
                case Flip.Heelflip: name = "Heelflip"; break;
                case Flip.ShoveIt: name = "Pop Shove-It"; break;
                case Flip.TreFlip: name = "Tre Flip"; break;
                case Flip.Impossible: name = "Impossible"; break;
                case Flip.HalfCab: name = "Half Cab"; break;
                default: return "";
            }
            return (count == 2 ? "Double " : count >= 3 ? "Triple " : "") + name;
        }

        /// <summary>
        /// Points of a flip, times 2.4 for a double and 4 for a triple, as for saltos. A double
        /// kickflip gives 240.
        /// </summary>
        public static float FlipPoints(Flip f, int count)
        {
            float pts;
            switch (f)
            {
                case Flip.Kickflip: pts = 100f; break;
                case Flip.Heelflip: pts = 110f; break;
                case Flip.ShoveIt: pts = 80f; break;
                case Flip.TreFlip: pts = 220f; break;
                case Flip.Impossible: pts = 200f; break;
                case Flip.HalfCab: pts = 120f; break;
                default: return 0f;
            }
            return pts * (count == 2 ? 2.4f : count >= 3 ? 4f : 1f);
        }

        /// <summary>
        /// Spin points grow faster than the angle: 180 gives 100, 360 gives 300, 540 gives 600,
        /// 720 gives 1000. Under 180 gives nothing.
        /// </summary>
        public static float SpinPoints(int degrees)
        {
            int halves = Mathf.Abs(degrees) / 180;
            return 50f * halves * (halves + 1);
        }

        public static string GrabName(Grab g)
        {
            switch (g)
            {
                case Grab.Indy: return "Indy";
                case Grab.Melon: return "Melon";
                case Grab.Nosegrab: return "Nosegrab";
                case Grab.Tailgrab: return "Tailgrab";
                case Grab.Crail: return "Crail";
                case Grab.Stalefish: return "Stalefish";
                case Grab.Superman: return "Superman";
                case Grab.Airwalk: return "Airwalk";
                case Grab.Method: return "Method";
                default: return "";
            }
        }

        /// <summary>
        /// A grab pays its base once and the base again per second held, up to 4 s. An Indy held
        /// for 0.5 s gives 120.
        /// </summary>
        public static float GrabPoints(Grab g, float seconds)
        {
            float pts;
            switch (g)
            {
                case Grab.Indy: pts = 80f; break;
                case Grab.Melon: pts = 90f; break;
                case Grab.Nosegrab: pts = 100f; break;
                case Grab.Tailgrab: pts = 100f; break;
                case Grab.Crail: pts = 120f; break;
                case Grab.Stalefish: pts = 120f; break;
                case Grab.Method: pts = 130f; break;
                case Grab.Airwalk: pts = 160f; break;
                case Grab.Superman: pts = 200f; break;
                default: return 0f;
            }
            return pts * (1f + Mathf.Clamp(seconds, 0f, 4f));
        }

        /// <summary>
        /// The board's local rotation for a flip `turns` rotations in (0 to the flip count; past 1
        /// it simply keeps turning). In deck space z runs to the nose, y up and x across.
        /// </summary>
        public static Quaternion FlipRotation(Flip f, float turns)
        {
            switch (f)
            {
                // Kickflip and heelflip roll around the long axis, in opposite directions.
                case Flip.Kickflip: return Quaternion.AngleAxis(-360f * turns, Vector3.forward);
                case Flip.Heelflip: return Quaternion.AngleAxis(360f * turns, Vector3.forward);
                // Shove-it: the board turns 180 under the feet.
                case Flip.ShoveIt: return Quaternion.AngleAxis(180f * turns, Vector3.up);
                // Tre flip: a kickflip roll inside a 360 shove.
                case Flip.TreFlip:
                    return Quaternion.AngleAxis(360f * turns, Vector3.up)
                        * Quaternion.AngleAxis(-360f * turns, Vector3.forward);
                // Impossible wraps end over end around the short axis, nose up first.
                case Flip.Impossible: return Quaternion.AngleAxis(-360f * turns, Vector3.right);
                // Half cab: a fakie 180, turning the other way to the shove-it.
                case Flip.HalfCab: return Quaternion.AngleAxis(-180f * turns, Vector3.up);
                default: return Quaternion.identity;
            }
        }

        /// <summary>
        /// A small tilt of the board for the grab pose (negative x lifts the nose). It is blended
        /// in from identity by the callers.
        /// </summary>
        public static Quaternion GrabRotation(Grab g)
        {
            switch (g)
            {
                case Grab.Indy: return Quaternion.Euler(-6f, 0f, 8f);
                case Grab.Melon: return Quaternion.Euler(-6f, 0f, -8f);
                case Grab.Nosegrab: return Quaternion.Euler(-18f, 0f, 0f);
                case Grab.Tailgrab: return Quaternion.Euler(18f, 0f, 0f);
                case Grab.Crail: return Quaternion.Euler(-14f, 0f, 6f);
                case Grab.Stalefish: return Quaternion.Euler(6f, 0f, -10f);
                case Grab.Method: return Quaternion.Euler(-10f, 0f, -22f);
                case Grab.Airwalk: return Quaternion.Euler(-25f, 0f, 15f);
                case Grab.Superman: return Quaternion.Euler(-12f, 0f, 0f);
                default: return Quaternion.identity;
            }
        }
    }
}
