using Xunit;
using static CWSkate.Tests.HostRun;

namespace CWSkate.Tests
{
    // Jobs 11 and 12: the rocket, throwing the board.
    public class RocketThrowTests
    {
        // The board with the rocket booster installed (a full tank), on the ground at z -90.
        private const string Rocket = "give Skateboard\ngive Rocket Booster\nselect 1\nwait 0.1\npress Mouse0\nwait 0.1\nselect -1\n"
            + "spawn 0 0 -90 0\nwait 0.1\npress B\n";
        // Into a thick wall at z -20 with the rocket lit.
        private const string LitCrash = "wall 0 1.5 -20 6 3 2\n" + Rocket + "hold LeftAlt 2\nwait 2\nstate\nscreen\nwait 0.1\nhold LeftAlt 2\nwait 2\n";

        // Job 11: LeftAlt burns fuel (5 per second) and speeds far past MaxSpeed; letting go scores
        // a Rocket Ride; crashing with it lit blows the rocket up.
        [Fact]
        public void RocketBurnsFuelSpeedsUpAndBlowsUpInACrash()
        {
            string output = Run("config MaxSpeed 10\n" + LitCrash);
            Assert.Contains("screen: ROCKET FUEL 100%", output);
            Assert.True(Number(LastState(output), "Speed") > 20f, LastState(output));
            Assert.Contains("RocketOn", LastState(output));
            Assert.Contains("ROCKET FUEL 91%", Lines(output, "screen now:")[0]);
            Assert.Contains("screen: Rocket Ride", output);
            Assert.Contains("screen: THE ROCKET BLEW UP!", output);
            Assert.Contains("Boom at", output);
        }

        // The same crash with RocketCanExplode off keeps the rocket.
        [Fact]
        public void RocketCanExplodeOffKeepsTheRocket()
        {
            string output = Run("config RocketCanExplode false\nconfig MaxSpeed 10\n" + LitCrash);
            Assert.Contains("screen: BAIL!", output);
            Assert.DoesNotContain("BLEW UP", output);
            Assert.DoesNotContain("Boom at", output);
        }

        // An empty tank does nothing but say so; with the dev switch InfiniteRocketFuel the tank stays full.
        [Fact]
        public void RocketNeedsFuelUnlessInfinite()
        {
            string empty = Run(Rocket + "itemdata 0 IntRangeEntry maxValue 0\nwait 1.5\nhold LeftAlt 1\nwait 1\nstate\n");
            Assert.Contains("screen: OUT OF FUEL - BUY A CANISTER", empty);
            Assert.DoesNotContain("RocketOn", LastState(empty));
            Assert.True(Number(LastState(empty), "Speed") < 0.1f, LastState(empty));

            string infinite = Run("config DevTools true\nconfig InfiniteRocketFuel true\n" + Rocket + "hold LeftAlt 1\nwait 1\nstate\nscreen\n");
            Assert.Contains("RocketOn", LastState(infinite));
            Assert.Contains("ROCKET FUEL 100%", Lines(infinite, "screen now:")[0]);
        }

        // Job 12: G off the board throws it ahead; running after it catches it on the roll and rides on.
        [Fact]
        public void ThrownBoardIsCaughtByRunningOntoIt()
        {
            string output = Run("give Skateboard\nspawn 0 0 -60 0\nwait 0.2\npress G\nwait 0.3\nhold LeftShift 2\nhold W 2\nwait 2\nstate\nwait 2.1\n");
            Assert.Contains("sound: PlayOneShot cwskate_whoosh", output);
            Assert.Contains("screen: Board Throw", output);
            Assert.Contains("Riding", LastState(output));
            Assert.Contains("screen: +80 AURA", output);
            Assert.DoesNotContain("Pickup: Skateboard", output);
        }

        // Left alone the thrown board stops and lies as a pickup; E picks it up again.
        [Fact]
        public void ThrownBoardLeftAloneBecomesAPickup()
        {
            string output = Run("give Skateboard\nspawn 0 0 -60 0\nwait 0.2\npress G\nwait 4.5\ninventory\nhold W 4\nwait 4\npress E\nwait 0.1\ninventory\n");
            Assert.Contains("Pickup: Skateboard lies at", output);
            Assert.Contains("] 1: - | 2: - |", output);
            Assert.Contains("Picked up Skateboard into slot 1", output);
            Assert.Contains("] 1: Skateboard |", output);
        }
    }
}
