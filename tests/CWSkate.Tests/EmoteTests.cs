using Xunit;

namespace CWSkate.Tests
{
    public class EmoteTests
    {
        // Job 26: on the board the emote key refuses a blocked emote with a popup (push-ups are
        // equipped first and blocked by default); an allowed one plays and scores a Board Dance.
        [Fact]
        public void BlockedEmoteRefusedOnBoardAllowedOneIsBoardDance()
        {
            string output = HostRun.Run("give Skateboard\nwait 0.3\npress B\nwait 0.3\npress T\nwait 0.3\n"
                + "config BlockedEmotes Emote_PushUp\nemote equip Emote_HalfBackflip\npress T\nwait 1.8\n");
            Assert.Contains("screen: CAN'T DO THAT ON A BOARD", output);
            Assert.DoesNotContain("Emote: Emote_PushUp", output);
            Assert.Contains("Emote: Emote_HalfBackflip", output);
            Assert.Contains("screen: Board Dance", output);
        }

        // The list is read from the config, matches an animation name in any case and skips blank
        // entries; an emote started other than by the key is refused while riding, not on foot.
        [Fact]
        public void BlockListAppliesOnlyWhileRiding()
        {
            string output = HostRun.Run("config BlockedEmotes \", halfbackflip\"\ngive Skateboard\nemote Emote_HalfBackflip\nwait 1.6\n"
                + "press B\nwait 0.3\nemote Emote_HalfBackflip\nwait 0.2\nemote Emote_PushUp\nwait 0.1\n");
            Assert.Single(HostRun.Lines(output, "Emote: Emote_HalfBackflip"));
            Assert.Contains("Emote: Emote_PushUp", output);
            Assert.DoesNotContain("CAN'T DO THAT", output);
        }
    }
}
