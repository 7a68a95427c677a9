using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static CWSkate.Tests.HostRun;

namespace CWSkate.Tests
{
    // Jobs 5 and 27: rails, walls and ground tricks; the trampoline and outside forces.
    public class RailTests
    {
        // Rolling at 6 m/s toward +z, at z -1.2 when the next line runs.
        internal const string Go = "give Skateboard\nconfig PushStrength 6\nconfig PushSpeed 6\nspawn 0 0 -5 0\nwait 0.1\npress B\nhold W 0.7\nwait 0.8\n";
        // A full ollie, released at once; the rider comes down 0.7 s after the next line.
        private const string Ollie = "hold Space 0.5\nwait 0.55\n";

        private static string[] States(string output) => Lines(output, "state: ");
        internal static float[] Pos(string state) => Regex.Match(state, @"pos \((.*?)\)").Groups[1].Value.Split(", ")
            .Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();

        // Job 5: a powerslide, an ollie onto a rail grinds a 50-50 with sparks, slowed by
        // GrindFriction, and jump pops off; a revert right after landing, manual, nose manual and
        // kickturn join the combo. An ollie over a ledge at 60° boardslides, at an angled wall it
        // wallrides, crouched into a wall it wallplants; an 80 kg crate is ridden on and a 4 kg
        // carton is slid off.
        [Fact]
        public void RailsWallsAndGroundTricks()
        {
            string rail = Run("config GrindFriction 2\nrail 0 6.2 0.4 4.8 0\n" + Go + "hold S 0.2\nwait 0.1\nstate\nwait 0.1\n"
                + Ollie + "wait 0.75\nstate\nobjects CWSkate_GrindSparkEmitter\nwait 0.4\nstate\npress Space\nwait 0.05\nstate\n"
                + "objects CWSkate_GrindSparkEmitter\nwait 0.8\nhold LeftShift 0.1\nwait 0.2\nhold LeftControl 0.7\nwait 0.8\n"
                + "hold LeftControl 0.7\nhold W 0.7\nwait 0.8\nhold S 1\nwait 1\nhold LeftControl 0.8\nhold D 0.8\nwait 0.9\n");
            var s = States(rail);
            var sparks = Lines(rail, "objects CWSkate_GrindSparkEmitter");
            Assert.Contains("Sliding", s[0]);
            Assert.Contains("screen: POWERSLIDE", rail);
            Assert.Contains("Grinding", s[1]);
            Assert.Contains("screen: 50-50 GRIND", rail);
            Assert.True(Number(sparks[0], "rate") > 20f, sparks[0]);
            Assert.InRange(Number(s[1], "Speed") - Number(s[2], "Speed"), 0.7f, 0.9f);   // 2 m/s² for 0.4 s
            Assert.Contains("Airborne", s[3]);
            Assert.Equal(0f, Number(sparks[1], "rate"));
            Assert.Contains("screen: Ollie + 50-50 Grind\n", rail);
            Assert.Contains("+ Revert + Manual + Nose Manual + Kickturn 180", rail);

            string slide = Run("box 0 0.3 6.3 0.2 0.2 10 yaw=60 layer=Default\n" + Go + Ollie + "wait 1\npress Space\nwait 0.1\n");
            Assert.Contains("screen: BOARDSLIDE", slide);
            Assert.Contains("screen: Ollie + Boardslide\n", slide);   // scored when it ends
            string wall = Run("wall 0.8 1.5 7.8 0.3 3 8 yaw=-20\n" + Go + Ollie + "wait 0.8\nstate\nwait 0.2\npress Space\nwait 0.1\n");
            Assert.Contains("Wallriding", LastState(wall));
            Assert.Contains("screen: Ollie + Wallride", wall);
            Assert.Contains("screen: Wallplant", Run("wall 0 1.5 5.8 6 3 0.3\n" + Go + Ollie + "hold LeftControl 0.6\nwait 0.6\n"));
            string crate = Run("prop Crate 0 0.225 6.8 1.6 0.45 5 mass=80\n" + Go + Ollie + "wait 1.1\nstate\n");
            Assert.InRange(Pos(LastState(crate))[1], 1.3f, 1.5f);   // hips above the 0.45 m top
            Assert.Contains("Riding", LastState(crate));
            string carton = Run("prop Carton 0 0.225 6.8 1.6 0.45 5 mass=4\n" + Go + Ollie + "wait 1.1\nstate\n");
            Assert.InRange(Pos(LastState(carton))[1], 1f, 1.2f);    // slid off onto the floor
        }

        // Job 29: procedural sounds for push, roll, pop, land, grind, bail and boom; the wheel
        // trails emit while rolling, sparks fly on the rail and the aura halo, hidden at first,
        // shows at the rider once a trick is under way.
        [Fact]
        public void SoundsAndEffectsFollowTheRide()
        {
            string output = Run("rail 0 6.2 0.4 4.8 0\nconfig TripSpeed 1.5\nbox 0 0.1 14 4 0.2 0.3\n" + Go
                + "objects CWSkate_WheelTrail\nobjects CWSkate_AuraHalo\n" + Ollie + "wait 0.75\nobjects CWSkate_GrindSparkEmitter\n"
                + "objects CWSkate_AuraHalo\nwait 0.4\npress Space\nwait 1.5\npickup 3 50 20 Rocket Fuel\nwait 4\n");
            foreach (var sound in new[] { "push", "roll audible", "pop", "land", "grind audible", "bail", "boom" })
                Assert.Contains("cwskate_" + sound, output);
            Assert.Equal(4, Regex.Matches(Lines(output, "objects CWSkate_WheelTrail")[0], "emitting").Count);
            Assert.True(Number(Lines(output, "objects CWSkate_GrindSparkEmitter")[0], "rate") > 20f);
            var halo = Lines(output, "objects CWSkate_AuraHalo");
            Assert.EndsWith("(0.00, 0.00, 0.00) hidden", halo[0].Trim());
            Assert.Contains("CWSkate_AuraHalo(0.00, 1.7", halo[1]);   // at the rider's torso
            Assert.DoesNotContain("hidden", halo[1]);
        }

        // Job 27: an ollie on the trampoline pops Boost (1.8) times higher and AutoBounce bounces
        // on landing; a shot in the air knocks the rider off. A black hole pulls the rider and past
        // PullOffStrength pulls them off.
        [Fact]
        public void TrampolineBoostsAndOutsideForcesKnockOff()
        {
            string tramp = Run("give Skateboard\nconfig AutoBounce true\ntrampoline 0 0.05 4\nwait 0.1\npress B\nhold W 0.3\nwait 1.5\n"
                + "hold S 0.5\nwait 0.5\n" + Ollie + "state\nwait 1.55\nshot 5 0 0 10\nwait 0.1\n");
            Assert.True(Number(States(tramp)[0], "vel (0.00,") > 13f, States(tramp)[0]);   // a plain ollie pops at 8.5
            Assert.Equal(2, Lines(tramp, "sound trampoline_jump").Length);
            Assert.Contains("screen: Ollie + BIG AIR", tramp);
            Assert.DoesNotContain("cwskate_land", tramp);
            Assert.Contains("screen: KNOCKED OFF THE BOARD", tramp);

            string hole = Run("give Skateboard\nconfig PullOffStrength 3\nblackhole 10 1 0 2\nwait 0.1\npress B\nwait 0.2\nstate\nwait 0.5\n");
            Assert.True(Number(States(hole)[0], "vel (") > 0.1f, States(hole)[0]);
            Assert.Contains("screen: PULLED OFF THE BOARD", hole);
        }

        // With ExternalForces off neither the black hole nor a shot moves the rider off the board.
        [Fact]
        public void ExternalForcesOffIgnoresPullAndShot()
        {
            string output = Run("give Skateboard\nconfig ExternalForces false\nconfig PullOffStrength 3\nblackhole 10 1 0 2\n"
                + "wait 0.1\npress B\nwait 0.5\nshot 5 0 0 10\nwait 0.5\nstate\n");
            Assert.Contains("Riding", LastState(output));
            Assert.DoesNotContain("Bail:", output);
            Assert.Contains("takes 5.0 damage", output);
        }
    }
}
