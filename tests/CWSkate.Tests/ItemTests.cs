using Xunit;

namespace CWSkate.Tests
{
    public class ItemTests
    {
        // Job 2: the board is sold at 400, held it stands upright with its collider on it, and its
        // name shows in each language.
        [Fact]
        public void ShopSellsBoardThatIsHeldUprightAndNamedInEachLanguage()
        {
            string output = HostRun.Run(@"money 1000
shop
buy Skateboard
select 0
wait 0.1
held
config Language Russian
inventory
config Language Chinese
inventory
");
            Assert.Contains("Items: Skateboard $400", output);
            Assert.Contains("Shop: bought Skateboard for $400 ($600 left)", output);
            Assert.Contains("held: Skateboard model size (0.21, 0.80, 0.08) collider size (0.22, 0.80, 0.12) centres apart 0.01", output);
            Assert.Contains("1: Скейтборд [held] |", output);
            Assert.Contains("1: 滑板 [held] |", output);
        }

        // One board per player: a second one neither goes into the inventory nor can be picked up.
        [Fact]
        public void SecondBoardIsRefused()
        {
            string output = HostRun.Run(@"give Skateboard
buy Skateboard
press E
wait 0.1
inventory
");
            Assert.Contains("Skateboard (bought) did not go into the inventory: it drops at your feet", output);
            Assert.Contains("Can't pick up Skateboard", output);
            Assert.Contains("1: Skateboard | 2: - |", output);
        }

        // Job 14: a click with a part in hand puts it on the board; speed wheels turn slower
        // (150°/s x 0.7 standing x 0.8 for 0.5 s = 42°, 52° without) and push faster (top 3.6 m/s
        // instead of 3); soft wheels swap them out and the old set drops; the rocket shows on the board.
        [Fact]
        public void PartsInstallOnTheBoardAndChangeIt()
        {
            string output = HostRun.Run(@"config DevTools true
config ShowDebugInfo true
config PushSpeed 3
config PushStrength 6
shop
give Skateboard
give Speed Wheels
select 1
wait 0.1
press Mouse0
wait 0.1
select -1
press B
wait 0.2
hold D 0.5
wait 0.5
screen
hold W 1.5
wait 1.5
state
press B
give Soft Wheels
give Rocket Booster
select 1
wait 0.1
press Mouse0
wait 0.1
select 2
wait 0.1
press Mouse0
wait 0.1
select 0
wait 0.6
held
");
            Assert.Contains("Tool: Speed Wheels $35", output);
            Assert.Contains("Tool: Soft Wheels $25", output);
            Assert.Contains("Tool: Maple Deck $45", output);
            Assert.Contains("Tool: Rocket Booster $120", output);
            Assert.Contains("Tool: Rocket Fuel $10", output);
            Assert.Contains("screen: SPEED WHEELS INSTALLED", output);
            Assert.Contains("heading 42 ", output);
            Assert.True(HostRun.Number(HostRun.LastState(output), "Speed") > 3.2f, HostRun.LastState(output));
            Assert.Contains("Pickup: Speed Wheels lies at", output);
            Assert.Contains("screen: the old speed wheels dropped at your feet", output);
            Assert.Contains("Board part installed: Rocket Booster (board now SOFT WHEELS + ROCKET BOOSTER)", output);
            Assert.Matches(@"held: Skateboard model size \([0-9.]+, 0\.93,", output);
        }

        // A part is refused with no board, when it is already on the board, and fuel without a rocket.
        [Fact]
        public void PartsAreRefusedWithoutBoardTwiceOrFuelWithoutRocket()
        {
            string output = HostRun.Run(@"give Speed Wheels
select 0
wait 0.1
press Mouse0
wait 0.1
give Skateboard
give Speed Wheels
give Rocket Fuel
press Mouse0
wait 0.1
select 2
wait 0.1
press Mouse0
wait 0.1
select 3
wait 0.1
press Mouse0
wait 0.1
inventory
");
            Assert.Contains("screen: YOU NEED A BOARD IN YOUR INVENTORY", output);
            Assert.Contains("screen: SPEED WHEELS INSTALLED", output);
            Assert.Contains("screen: ALREADY ON YOUR BOARD", output);
            Assert.Contains("screen: PUT A ROCKET ON YOUR BOARD FIRST", output);
            Assert.Contains("1: - | 2: Skateboard | 3: Speed Wheels | 4: Rocket Fuel [held]", output);
        }
    }
}
