using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static CWSkate.Tests.HostRun;

namespace CWSkate.Tests
{
    // Jobs 3, 4, 7 and 28: riding, air tricks, combo and aura, third person.
    public class RidingTests
    {
        private const string OnBoard = "give Skateboard\nwait 0.3\npress B\nhold W 2\nwait 2\n";
        // A fully charged ollie, 0.05 s into the air when the next line runs.
        private const string Ollie = "hold Space 0.5\nwait 0.55\n";

        private static string[] States(string output) => Lines(output, "state: ");

        // Job 3: B gets on, W pushes up to PushSpeed, D steers and the camera follows, S brakes,
        // H shows the controls, B gets off; HUD, first tip and sounds.
        [Fact]
        public void RideGetsOnPushesSteersBrakesAndGetsOff()
        {
            string output = Run("give Skateboard\nconfig PushSpeed 4\nwait 0.3\npress B\nhold W 3\nwait 3\nstate\n"
                + "hold D 1\nwait 1\nstate\npress H\nhold S 0.5\nwait 0.5\nstate\npress B\nwait 0.2\nstate\n");
            var s = States(output);
            Assert.Contains("screen: AURA 0", output);
            Assert.Contains("km/h", output);
            Assert.Contains("screen: ROLLING", output);
            Assert.Contains("screen: You're on the board! W - push, A / D - turn, S - brake", output);
            Assert.Contains("sound: PlayOneShot cwskate_push", output);
            Assert.Contains("sound: loop cwskate_roll audible", output);
            Assert.Contains("Riding", s[0]);
            Assert.InRange(Number(s[0], "Speed"), 3.6f, 4.0f);
            Assert.True(Number(s[1], "vel (") > 1f, s[1]);       // turned right, toward +x
            Assert.True(Number(s[1], "look") > 45f, s[1]);       // the camera followed the board
            Assert.Contains("screen: SKATE CONTROLS", output);
            Assert.True(Number(s[2], "Speed") < Number(s[1], "Speed") - 1.5f, s[2]);
            Assert.DoesNotContain("Riding", s[3]);
        }

        // Without a board B does nothing; in water it is refused with a popup, and going into water
        // while riding ends the ride without banking the running combo.
        [Fact]
        public void RefusedWithoutBoardAndInWater()
        {
            string output = Run("press B\nwait 0.2\nstate\ngive Skateboard\nwater 0.5\npress B\nwait 0.2\nstate\n"
                + "water 0\npress B\nhold W 2\nwait 2\n" + Ollie + "wait 1\nwater 0.5\nwait 2.5\nstate\n");
            var s = States(output);
            Assert.DoesNotContain("Riding", s[0]);
            Assert.DoesNotContain("Riding", s[1]);
            Assert.Contains("screen: THE BOARD DOESN'T FLOAT", output);
            Assert.Contains("screen: Ollie", output);
            Assert.DoesNotContain("Riding", s[2]);
            Assert.EndsWith("aura 0", s[2].Trim());
        }

        // Mouse steering rides where the player looks; a slope speeds the board up with no push.
        [Fact]
        public void MouseSteeringFollowsLookAndSlopeSpeedsUp()
        {
            string output = Run("give Skateboard\nconfig Steering Mouse\nbox 30 3 0 20 0.3 20 pitch=-12\n"
                + "spawn 30 4.9 8 180\nwait 0.3\npress B\nwait 1.5\nstate\nlook 135\nwait 1\nstate\n");
            var s = States(output);
            Assert.True(Number(s[0], "Speed") > 1.5f, s[0]);
            Assert.True(Number(s[1], "Speed") > Number(s[0], "Speed"), s[1]);
            Assert.True(Number(s[1], "vel (") > 0.5f, s[1]);     // turned toward the look, +x
        }

        // The first ride shows the seven tips once; finishing them is saved to the config.
        [Fact]
        public void TutorialTipsShowOnceAndAreSaved()
        {
            string dir = NewRunDir();
            string output = Run("give Skateboard\nwait 0.1\npress B\nwait 46\npress B\nwait 0.2\npress B\nwait 0.5\n", dir);
            Assert.Contains("screen: TIP 7 / 7", output);
            Assert.Single(Lines(output, "screen: TIP 1 / 7"));
            Assert.Contains("TutorialDone = true", File.ReadAllText(Path.Combine(dir, "BepInEx", "config", "com.zalvirix.cwskate.cfg")));
        }

        // Job 4: ollie, double kickflip, boneless, hippie jump, spin with a flip, grab into an
        // airwalk and a backflip (tucked) are scored on landing; pop and land sounds.
        [Fact]
        public void AirTricksScoreOnLanding()
        {
            string output = Run("give Skateboard\nspawn 0 0 -90 0\nwait 0.3\npress B\nhold W 2\nwait 2\n"
                + Ollie + "press F\nwait 0.1\npress F\nwait 1.2\n"
                + "hold LeftControl 0.3\nwait 0.1\npress Space\nwait 1.4\n"
                + "hold S 0.2\nwait 0.05\npress Space\nwait 1.2\n"
                + Ollie + "press G\nhold A 0.33\nwait 1.2\n"
                + Ollie + "hold LeftShift 0.4\nwait 0.2\npress Space\nwait 1\n"
                + Ollie + "hold S 0.1\npress Space\nwait 0.2\nstate\nwait 1.2\n");
            Assert.Contains("sound: PlayOneShot cwskate_pop", output);
            Assert.Contains("sound: PlayOneShot cwskate_land", output);
            string last = Lines(output, "+ Backflip").Last();
            foreach (var trick in new[] { "Boneless", "Hippie Jump", "BS 180 Heelflip", "Airwalk" })
                Assert.Contains(trick, last);
            Assert.Contains("screen: Double Kickflip", output);
            Assert.Contains("crouching", States(output)[0]);
            Assert.DoesNotContain("BAIL", output);
        }

        // An unfinished flip or salto, a sideways landing and a too hard landing each bail.
        [Fact]
        public void BadLandingsBail()
        {
            string air = OnBoard + Ollie;
            Assert.Contains("screen: DIDN'T FINISH THE FLIP", Run(air + "press C\nwait 0.1\npress C\nwait 1.3\n"));
            Assert.Contains("screen: DIDN'T FINISH THE FRONTFLIP", Run(air + "wait 0.55\nhold W 0.1\npress Space\nwait 1.3\n"));
            Assert.Contains("screen: LANDED SIDEWAYS", Run(air + "hold D 0.17\nwait 1.3\n"));
            string hard = Run("config MaxLandingSpeed 5\n" + air + "wait 1.3\n");
            Assert.Contains("screen: LEGS GAVE UP", hard);
            Assert.Contains("screen: BAIL! -100 AURA", hard);
            Assert.DoesNotContain("screen: Ollie", hard);
        }

        // Job 7: three tricks chain into one combo worth its points times three; it ends into
        // aura with a new best and a rank up, kept in cwskate_progress.txt, and a second run in
        // the same folder starts from it, even when the file is locked at first: it is read when
        // let go, and the next trick adds to it.
        [Fact]
        public void ComboEndsIntoAuraKeptForTheNextRun()
        {
            string dir = NewRunDir();
            string output = Run(OnBoard + Ollie + "press F\nwait 1.2\n" + Ollie + "press G\nwait 1.2\n"
                + Ollie + "press X\nwait 1.2\nscreen\nwait 2\nstate\n", dir);
            float points = float.Parse(Regex.Match(output, @"\| ([0-9,]+)  x3").Groups[1].Value.Replace(",", ""));
            long aura = long.Parse(Regex.Match(output, @"screen: \+([0-9,]+) AURA").Groups[1].Value.Replace(",", ""));
            Assert.InRange(aura, points * 3 - 2, points * 3 + 2);
            Assert.Contains("screen: Kickflip + Heelflip + Pop Shove-It", output);
            Assert.Contains("screen: NEW BEST COMBO!", output);
            Assert.Contains("screen: RANK UP: ROOKIE", output);
            Assert.EndsWith("aura " + aura, LastState(output).Trim());
            Assert.Contains("|" + aura + "|" + aura + "|", File.ReadAllText(Path.Combine(dir, "BepInEx", "config", "cwskate_progress.txt")));

            const string file = "file BepInEx/config/cwskate_progress.txt ";
            string second = Run(file + "lock\n" + OnBoard + file + "unlock\n" + Ollie + "press F\nwait 3\nstate\n", dir);
            long kickflip = long.Parse(Regex.Match(second, @"screen: \+([0-9,]+) AURA").Groups[1].Value.Replace(",", ""));
            Assert.EndsWith("aura " + (aura + kickflip), LastState(second).Trim());
        }

        // A hippie jump on flat ground banks as one trick (no Drop beside it), and AuraMultiplier 2
        // banks twice the combo's points.
        [Fact]
        public void HippieJumpBanksOneTrickTimesAuraMultiplier()
        {
            string output = Run("config AuraMultiplier 2\n" + OnBoard + "hold S 0.2\nwait 0.05\npress Space\nwait 4\n");
            Assert.Contains("screen: Hippie Jump\n", output.Replace("\r", ""));
            float points = float.Parse(Regex.Match(output, @"screen: ([0-9,]+)  x1").Groups[1].Value.Replace(",", ""));
            long aura = long.Parse(Regex.Match(output, @"screen: \+([0-9,]+) AURA").Groups[1].Value.Replace(",", ""));
            Assert.InRange(aura, points * 2 - 2, points * 2 + 2);
        }

        // Job 28: F5 moves the camera ThirdPersonDistance behind and ThirdPersonHeight up, and back.
        [Fact]
        public void ThirdPersonMovesCameraBehindAndBack()
        {
            string output = Run("config ThirdPersonDistance 4\nconfig ThirdPersonHeight 1\nwait 0.1\nstate\n"
                + "press F5\nwait 0.1\nstate\npress F5\nwait 0.1\nstate\n");
            var cam = States(output).Select(l => Regex.Match(l, @"cam \((.*?)\)").Groups[1].Value.Split(", ")
                .Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToArray();
            Assert.Equal(cam[0][1] + 1f, cam[1][1], 2);
            Assert.Equal(cam[0][2] - 4f, cam[1][2], 2);
            Assert.Equal(cam[0], cam[2]);
            Assert.Contains("Third person view", output);
        }
    }
}
