using Xunit;

namespace CWSkate.Tests
{
    public class CombatTests
    {
        private const string Board = "give Skateboard\nselect 0\nwait 0.2\n";

        // Job 15: a click swings the held board; a monster in reach is knocked down for aura, once
        // per 5 s per monster; a click during the 2 s swing cooldown does nothing; the stat counts.
        [Fact]
        public void SwingKnocksMonsterDownForAuraOncePerFiveSeconds()
        {
            string output = HostRun.Run("monster Bob 0 0 1.3 yaw=180 chase=2\n" + Board + @"press Mouse0
wait 0.5
state Bob
press Mouse0
wait 1.7
press Mouse0
wait 0.5
hold Tab 0.1
wait 0.1
");
            Assert.Equal(2, HostRun.Lines(output, "sound: PlayClipAtPoint cwskate_whoosh").Length);
            Assert.Equal(2, HostRun.Lines(output, "Board hit: monster Bob").Length);
            Assert.Contains("ragdoll True", HostRun.Lines(output, "state Bob:")[0]);
            Assert.Single(HostRun.Lines(output, "screen: MONSTER SMACKED! +1000 AURA"));
            Assert.Contains("Monsters smacked   2", output);
        }

        // HitPlayers off spares a player in reach; on, the swing hits and damages them.
        [Fact]
        public void PlayersAreHitOnlyWithHitPlayers()
        {
            string output = HostRun.Run("config HitPlayers false\nplayer Ann 0 0 1.3 yaw=180\n" + Board + @"press Mouse0
wait 0.5
config HitPlayers true
wait 1.6
press Mouse0
wait 0.5
");
            Assert.Equal(2, HostRun.Lines(output, "cwskate_whoosh").Length);
            Assert.Single(HostRun.Lines(output, "Board hit: player Ann"));
            Assert.True(output.IndexOf("Board hit: player Ann") > output.IndexOf("HitPlayers = true"));
            Assert.Contains("Ann takes 1.0 damage, health 99.0", output);
        }

        // At AURA GOD (the Dev tab's button) the smack launches the monster, it taunts, the player
        // dances; dying near it afterwards humbles: aura to 0.
        [Fact]
        public void GodSmackLaunchesTauntsDancesAndDeathNearItHumbles()
        {
            string output = HostRun.Run(@"config DevTools true
monster Bob 0 0 1.3 yaw=180
wall 0 2 4.5 6 4 2
press F8
wait 0.1
gui click Dev
wait 0.1
gui click ""AURA GOD now""
wait 0.1
press F8
" + Board + @"press Mouse0
wait 1
damage 150
wait 0.1
state
");
            Assert.Contains("RPCA_TakeDamageAndAddForceAndFall to All on view 1002: [0.00, (0.00, 14.00, 28.00), 6.00]", output);
            Assert.Contains("screen: AURA GOD SMACK!!!", output);
            Assert.Contains("screen: L", output);
            Assert.Contains("screen: Mogged", output);
            Assert.Contains("Emote: Emote_Dance", output);
            Assert.Contains("Humbled by Bob: lost 1501000 aura", output);
            Assert.Contains("screen: HUMBLED", output);
            Assert.EndsWith("aura 0", HostRun.LastState(output).Trim());
        }

        // Job 16: smacking a lying fuel can blows it up: the player is hurt and pushed, a monster
        // pushed, and the other can nearby goes off after it.
        [Fact]
        public void SmackedFuelCanExplodesAndChains()
        {
            string output = HostRun.Run(@"monster Bob 2 0 2
pickup 0 0.1 1.2 Rocket Fuel
pickup 1.5 0.1 3.5 Rocket Fuel
" + Board + @"press Mouse0
wait 0.7
pickups
");
            Assert.Contains("Boom at (0.00, -0.00, 1.20) (power 1.0)", output);
            Assert.Contains("Player takes 38.8 damage, health 61.2", output);
            Assert.Contains("RPCA_TakeDamageAndAddForceAndFall to All on view 1002: [0.00, (11.32, 4.65, 4.53), 2.58]", output);
            Assert.Contains("Boom at (1.50, -0.00, 3.50) (power 1.0)", output);
            Assert.Contains("no pickups", output);
        }

        // ExplosiveFuel off: the smacked can just lies there.
        [Fact]
        public void FuelDoesNotExplodeWithExplosiveFuelOff()
        {
            string output = HostRun.Run("config ExplosiveFuel false\npickup 0 0.1 1.2 Rocket Fuel\n" + Board + "press Mouse0\nwait 0.5\npickups\n");
            Assert.Contains("cwskate_whoosh", output);
            Assert.DoesNotContain("Boom at", output);
            Assert.Contains("Rocket Fuel at (0.00, 0.00, 1.20)", output);
        }

        // A can that lands hard next to a filming player explodes, and the camera keeps it as a moment.
        [Fact]
        public void CloseExplosionIsFilmed()
        {
            string output = HostRun.Run("give Camera\nselect 0\nwait 0.1\npress Mouse0\npickup 0 50 2.5 Rocket Fuel\nwait 3.4\npress Mouse0\nwait 0.1\n");
            Assert.Contains("Boom at (0.00, 0.00, 2.50)", output);
            Assert.Contains("  Skate_Kaboom: ", output);
        }

        // Job 17: the policy turns a killing hit into 30 health, is spent, and 15 s of invulnerability
        // count down on the HUD while damage is ignored.
        [Fact]
        public void PolicySavesFromDeathAndGivesInvulnerability()
        {
            string output = HostRun.Run("give Insurance Policy\ndamage 150\nwait 0.1\nstate\ninventory\ndamage 50\nwait 1\nscreen\nstate\n");
            Assert.Contains("Insurance policy used: death cancelled, invulnerable for 15 s", output);
            Assert.Contains("1: - | 2: - |", output);
            Assert.Contains("screen: INVULNERABLE  15s", output);
            Assert.Contains("INVULNERABLE  14s", HostRun.Lines(output, "screen now:")[0]);
            Assert.DoesNotContain("takes 50.0 damage", output);
            Assert.Contains("dead False health 30.00", HostRun.LastState(output));
        }
    }
}
