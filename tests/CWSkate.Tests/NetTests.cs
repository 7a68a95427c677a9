using System.IO;
using Xunit;

namespace CWSkate.Tests
{
    public class NetTests
    {
        private const string Ride = "give Skateboard\nwait 0.5\npress B\nhold W 1\nwait 1\npress Space\nwait 0.1\npress F\nwait 0.5\n";
        private const string RoomWithBob = "room Lobby\npeer 2 Bob 3 0 3\n";

        // Job 25, sending: riding in a room with a peer writes the board properties and raises
        // the skin, push and flip events about the local player's view (1001).
        [Fact]
        public void RidingInRoomSendsStateAndTrickEvents()
        {
            string output = HostRun.Run(RoomWithBob + Ride);
            foreach (var sent in new[] { "{cwskate=2}", "{cwskate_upg=0}", "{cwskate_glow=0}", "{cwskate_aura=0}",
                         "RaiseEvent 182 to Others: [byte[", "RaiseEvent 195 to Others: [1001, 0.47]", "RaiseEvent 177 to Others: [1001, 1, 1]" })
                Assert.Contains(sent, output);
        }

        // Offline the same ride (a kickflip is done) sends nothing at all.
        [Fact]
        public void OfflineSendsNothing()
        {
            string output = HostRun.Run(Ride + "wait 0.5\n");
            Assert.Contains("screen: Kickflip", output);
            Assert.DoesNotContain("net>", output);
        }

        // Job 25, receiving: a peer's state puts a board under their feet, on their back or
        // nowhere; their events act on it; their rank shows above their head.
        [Fact]
        public void PeerStateAndEventsDriveTheirBoard()
        {
            string output = HostRun.Run(RoomWithBob + "peerprop 2 cwskate 2\npeerprop 2 cwskate_aura l:5000\nwait 0.6\nremote 2\n"
                + "peerevent 2 177 i:1002 b:1 b:1\npeerevent 2 191 i:1002 bool:true bool:false\npeerevent 2 192 i:1002 bool:true\n"
                + "peerevent 2 187 i:1002 i:1 i:1 f:600\npeerevent 2 190 i:1002 i:1001 bool:true bool:false\npeerevent 2 195 i:1002 f:0.3\n"
                + "peerevent 2 182 file:BepInEx/plugins/SkateSkins/default_grip.png file:BepInEx/plugins/SkateSkins/default.png\nwait 0.05\nremote 2\n"
                + "peerevent 2 178 i:1002 bool:false\nwait 0.05\nremote 2\n"
                + "peerevent 2 188 i:1002 v:3,0.1,3 q:0,0,0,1 v:0,0,1 f:1\nwait 0.05\nremote 2\nobjects CWSkate_BrokenHalf\n"
                + "peerprop 2 cwskate 1\nwait 1\nremote 2\npeerprop 2 cwskate 0\nwait 0.6\nremote 2\n");
            var remote = HostRun.Lines(output, "remote 'Bob':");
            Assert.Contains("board under feet", remote[0]);
            Assert.Matches("skin #[0-9]+ flip=Kickflip .*pushDur=0.30 skitchTo=Rig_Hip .*saltoDir=1 .*remoteGrinding=True remoteRocket=True .*sparks on", remote[1]);
            Assert.Contains("board flying", remote[2]);
            Assert.Contains("board none", remote[3]);
            Assert.Contains("objects CWSkate_BrokenHalf: 2", output);
            Assert.Contains("board on back", remote[4]);
            Assert.Contains("board none", remote[5]);
            Assert.Contains("screen: Skater", output);
            Assert.Contains("screen: 5,000 aura", output);
            Assert.DoesNotContain("bones aren't a chain", output);
        }

        // A peer's swing event plays the swing of the board in their hands, and nothing without one.
        [Fact]
        public void PeerSwingPlaysOnlyWithTheBoardInHand()
        {
            string output = HostRun.Run(RoomWithBob + "wait 0.6\npeerevent 2 183 i:1002\nwait 0.1\nstate\n"
                + "peerhold 2 Skateboard\nwait 0.1\npeerevent 2 183 i:1002\nwait 0.1\n");
            Assert.Single(HostRun.Lines(output, "cwskate_whoosh"));
            Assert.True(output.IndexOf("cwskate_whoosh") > output.IndexOf("state: "));
        }

        // An event about a view its sender doesn't own is dropped: Carol's flip of Bob's board
        // does nothing, Bob's own does.
        [Fact]
        public void EventAboutAnotherPlayersViewIsIgnored()
        {
            string output = HostRun.Run(RoomWithBob + "peer 3 Carol -3 0 3\npeerprop 2 cwskate 2\nwait 0.6\n"
                + "peerevent 3 177 i:1002 b:1 b:1\nwait 0.05\nremote 2\npeerevent 2 177 i:1002 b:1 b:1\nwait 0.05\nremote 2\n");
            var remote = HostRun.Lines(output, "remote 'Bob':");
            Assert.DoesNotContain("flip=", remote[0]);
            Assert.Contains("flip=Kickflip", remote[1]);
        }

        // Rank tags need ShowRanksAboveHeads and a peer who shares an aura (Carol shares none).
        [Fact]
        public void RankTagsFollowTheSwitchAndTheSharedAura()
        {
            string output = HostRun.Run(RoomWithBob + "peer 3 Carol -3 0 3\nconfig ShowRanksAboveHeads false\n"
                + "peerprop 2 cwskate_aura l:5000\nwait 0.2\nscreen\nconfig ShowRanksAboveHeads true\nwait 0.2\nscreen\n");
            var screens = HostRun.Lines(output, "screen now:");
            Assert.EndsWith("screen now:", screens[0].Trim());
            Assert.EndsWith("screen now: Skater | 5,000 aura", screens[1].Trim());
        }

        // A guest's aura is kept under the save id the host publishes in the room.
        [Fact]
        public void HostSaveIdInRoomScopesTheAura()
        {
            string dir = HostRun.NewRunDir();
            Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "cwskate_progress.txt"), "global|0|0|0|0||\nsave:abc123|0|0|5000|0||\n");
            string output = HostRun.Run("room Lobby master=no\npeer 2 Host 3 0 3\nwait 0.1\nstate\n"
                + "roomprop cwskate_save s:abc123\nwait 0.1\nstate\n", dir);
            var states = HostRun.Lines(output, "state: ");
            Assert.EndsWith("aura 0", states[0].Trim());
            Assert.EndsWith("aura 5000", states[1].Trim());
        }
    }
}
