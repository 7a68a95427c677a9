using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;
using static CWSkate.Tests.HostRun;

namespace CWSkate.Tests
{
    // Jobs 9 and 10: monsters (grind, bonk, escape), skitch and train.
    public class MonsterTests
    {
        private const string OnBoard = "give Skateboard\nspawn 0 0 -60 0\nwait 0.1\npress B\n";
        // Pushing up to speed, then a full ollie that comes down on the back of a monster standing at z -49.3.
        private const string OllieOntoMonster = OnBoard + "monster Mon 0 0 -49.3\nhold W 2\nwait 1.5\nhold Space 0.5\nwait 1\nstate\n";

        // Job 9: an ollie onto a monster's back grinds it and jump jumps off (scored); riding into a
        // monster bonks it; a chasing monster out-ridden is an escape, with the chase HUD.
        [Fact]
        public void MonsterGrindBonkAndEscape()
        {
            string output = Run(OllieOntoMonster + "wait 1\nhold Space 0.3\nwait 1.5\nstate\nmonster Big 0 0 -36\nhold W 2\nwait 2\n");
            var s = Lines(output, "state: ");
            Assert.Contains("screen: MONSTER GRIND!", output);
            Assert.Contains("MonsterGrinding", s[0]);
            Assert.Contains("screen: Ollie + Monster Grind + Ollie", output);
            Assert.True(Number(s[1], "pos (0.00,") < 1.3f, s[1]);   // landed on the ground beyond it
            Assert.Contains("screen: MONSTER BONK!", output);
            Assert.Contains("screen: +500 AURA", output);

            string chase = Run("config ShowChaseHUD true\nconfig PushSpeed 8\n" + OnBoard
                + "monster Mon 0 0 -66 chase=2.5\nhold W 7\nwait 7\n");
            Assert.Contains("screen: IT'S CHASING YOU - RIDE!", chase);
            Assert.Contains("screen: ESCAPE 2.0s  - lose it for the bonus!", chase);
            Assert.Contains("screen: ESCAPE!   [H] controls", chase);
            Assert.Contains("screen: ESCAPED! +300 AURA", chase);
        }

        // With MonsterGrinds off the same ollie bonks the monster instead of riding it.
        [Fact]
        public void MonsterGrindsOffBonksInstead()
        {
            string output = Run("config MonsterGrinds false\n" + OllieOntoMonster);
            Assert.DoesNotContain("MONSTER GRIND", output);
            Assert.Contains("screen: MONSTER BONK!", output);
        }

        // Without the chase HUD and with EscapeAura 0 an escape still counts but shows no chase lines and pays nothing.
        [Fact]
        public void EscapeWithoutChaseHudOrAura()
        {
            string output = Run("config EscapeAura 0\nconfig PushSpeed 8\n" + OnBoard
                + "monster Mon 0 0 -66 chase=2.5\nhold W 7\nwait 7\nstate\n");
            Assert.Contains("screen: ESCAPED!", output);
            Assert.DoesNotContain("CHASING YOU", output);
            Assert.DoesNotContain("screen: ESCAPE ", output);
            Assert.EndsWith("aura 0", LastState(output).Trim());
        }

        // Job 10: F next to a monster running past tows the rider along (Monster Skitch); Y behind a
        // walking player holds their shoulders and rides in a Skate Train (in a room, where the
        // placed leader still walks and reads no keys).
        [Fact]
        public void SkitchAndTrainTowTheRider()
        {
            string skitch = Run(OnBoard + "player Lead 0 0 -56\nwalk Lead 4\nmonster Mon 1.2 0 -59.5 chase=4 target=Lead\n"
                + "hold F 2\nwait 2\nstate\nwait 2.1\n");
            Assert.Contains("screen: MONSTER SKITCH!", skitch);
            Assert.Contains("SkitchingMonster", LastState(skitch));
            Assert.InRange(Number(LastState(skitch), "Speed"), 3.8f, 4.2f);
            Assert.Contains("screen: Monster Skitch", skitch);
            Assert.Matches(@"screen: \+[0-9,]+ AURA", skitch);

            string train = Run("room Lobby\n" + OnBoard + "player Lead 0 0 -58.5\nwait 0.3\nwalk Lead 4\nhold Y 2\nwait 2\nstate\n"
                + "objects Rig_Hand_L\nobjects Rig_Shoulder_L\nwait 2.1\n");
            Assert.Contains("Training", LastState(train));
            Assert.InRange(Number(LastState(train), "Speed"), 3.8f, 4.2f);
            // The rider's hand reaches up to the height of the leader's shoulder (the second of each pair).
            float hand = Y(train, "objects Rig_Hand_L", 0), shoulder = Y(train, "objects Rig_Shoulder_L", 1);
            Assert.InRange(hand, shoulder - 0.05f, shoulder + 0.15f);
            Assert.Contains("screen: Skate Train", train);
        }

        // F with nobody near: on the ground a refusal, in the air still a kickflip.
        [Fact]
        public void SkitchKeyAloneRefusesOnGroundAndKickflipsInAir()
        {
            string output = Run(OnBoard + "hold W 2\nwait 2\npress F\nwait 0.1\nhold Space 0.5\nwait 0.55\npress F\nwait 1.2\n");
            Assert.Single(Lines(output, "screen: NOBODY CLOSE ENOUGH TO GRAB"));
            Assert.Contains("screen: Kickflip", output);
            Assert.DoesNotContain("SKITCH", output);
        }

        // The height of the n-th object in an "objects" line.
        private static float Y(string output, string line, int n) =>
            float.Parse(Regex.Matches(Lines(output, line)[0], @"\(-?[0-9.]+, (-?[0-9.]+),")[n].Groups[1].Value, CultureInfo.InvariantCulture);
    }
}
