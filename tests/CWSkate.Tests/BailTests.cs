using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static CWSkate.Tests.HostRun;

namespace CWSkate.Tests
{
    // Jobs 6 and 13: crashes and bails, board wear and snap.
    public class BailTests
    {
        // Rolling at 6 m/s toward +z into a 20 cm kerb at z 1.8; it trips from TripSpeed x 3.6 up.
        private const string Kerb = "config TripSpeed 1.5\nbox 0 0.1 1.8 4 0.2 0.3\n" + RailTests.Go;

        private static string[] States(string output) => Lines(output, "state: ");
        private static string[] Inventory(string output) => Lines(output, "| 2: ").Select(l => l.Substring(l.IndexOf("] ") + 2)).ToArray();

        // Job 6: the kerb trips: popup, BailDamage, BailPenalty; the rider lies for BailTime, gets up
        // and picks the board lying there up with E. A tall wall with a gap under it slams.
        [Fact]
        public void KerbTripsRiderGetsUpAndPicksTheBoardUp()
        {
            string output = Run("config BailTime 3\n" + Kerb + "wait 0.6\nstate\nwait 2.4\nstate\nwait 1\nstate\nspawn 0 0 2.5 180\npress E\nwait 0.1\ninventory\n");
            var s = States(output);
            Assert.Contains("screen: BAIL! -100 AURA", output);
            Assert.Contains("takes 7.3 damage", output);   // BailDamage 10 x 5.9 m/s / 8
            Assert.Contains("ragdoll True", s[0]);
            Assert.EndsWith("aura -100", s[0].Trim());
            Assert.Contains("grounded True ragdoll True", s[1]);   // lying on the ground
            Assert.Contains("grounded True ragdoll False", s[2]);
            Assert.Contains("Pickup: Skateboard lies at", output);
            Assert.Contains("Picked up Skateboard into slot 1", output);

            string wall = Run("wall 0 1.9 4 6 3 0.3\n" + RailTests.Go + "wait 0.8\n");
            Assert.Contains("screen: SLAMMED INTO A WALL", wall);
        }

        // On Easy the kerb is stepped over; with Bails off the board stops at it and nobody falls.
        [Fact]
        public void EasyStepsOverAndBailsOffDoesNotFall()
        {
            string easy = Run("config Difficulty Easy\n" + Kerb + "wait 1\nstate\n");
            Assert.DoesNotContain("Bail:", easy);
            Assert.True(RailTests.Pos(LastState(easy))[2] > 3f, LastState(easy));
            string off = Run("config Bails false\n" + Kerb + "wait 1\nstate\n");
            Assert.DoesNotContain("Bail:", off);
            Assert.Contains("Riding", LastState(off));
            Assert.Contains("health 100.00", LastState(off));
        }

        // Job 13: a bail wears the board to about half; with PickUpAfterBail off the board comes
        // back under the rider, and a second bail wears it past both warnings to under 20%; a hard
        // landing then snaps it into two halves that leave the inventory, counted in boards_broken.
        [Fact]
        public void WearFromBailAndHardLandingSnapsTheBoard()
        {
            string output = Run("config WearRate 5\nconfig PickUpAfterBail false\nconfig BailTime 1\nconfig GetUpCooldown 0\n"
                + "config MaxLandingSpeed 10\nbox 0 0.1 9 4 0.2 0.3\n" + Kerb + "wait 2.2\nhold W 2\nwait 3\nscreen\ninventory\n"
                + "hold Space 0.5\nwait 1.4\nobjects CWSkate_BrokenHalf\ninventory\ncall Progress.Stat boards_broken\n");
            Assert.Contains("screen: YOUR BOARD IS CRACKING", output);
            Assert.Contains("screen: THE BOARD IS ABOUT TO SNAP!", output);
            Assert.InRange(int.Parse(Regex.Match(output, @"\| BOARD (\d+)% \|").Groups[1].Value), 1, 19);
            Assert.StartsWith("1: Skateboard |", Inventory(output)[0]);
            Assert.Empty(Lines(output, "Pickup: "));
            Assert.Contains("screen: YOUR BOARD SNAPPED IN HALF!", output);
            Assert.Contains("objects CWSkate_BrokenHalf: 2", output);
            Assert.StartsWith("1: - |", Inventory(output)[1]);
            Assert.Contains("call Progress.Stat = 1", output);
        }

        // UnbreakableBoard (with DevTools) keeps a board made nearly broken in the Dev tab whole
        // through a bail.
        [Fact]
        public void UnbreakableBoardDoesNotSnap()
        {
            string output = Run("config DevTools true\nconfig UnbreakableBoard true\nconfig WearRate 5\nconfig PickUpAfterBail false\n"
                + Kerb + "press F8\nwait 0.1\ngui click Dev\nwait 0.1\ngui click \"Nearly broken (10%)\"\nwait 0.1\npress F8\n"
                + "wait 0.6\ninventory\nobjects CWSkate_BrokenHalf\ncall BoardWear.Local\n");
            Assert.Contains("Bail:", output);
            Assert.Contains("1: Skateboard |", output);
            Assert.Contains("objects CWSkate_BrokenHalf: 0", output);
            Assert.Contains("call BoardWear.Local = 0.1", output);
        }
    }
}
