using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CWSkate.Tests
{
    // The settings menu (F8), languages, the Dev tab, the records screen (Tab) and skins, each
    // through the host.
    public class MenuTests
    {
        private static string Cfg(string runDir) =>
            File.ReadAllText(Path.Combine(runDir, "BepInEx", "config", "com.zalvirix.cwskate.cfg"));

        private static string LastScreen(string output) => HostRun.Lines(output, "screen now: ").Last();

        // Job 21: F8 opens the tabs; a toggle, a slider, a choice, a reset (↺) and a key rebind;
        // while open the game takes no input and the cursor is free; closing saves the .cfg.
        [Fact]
        public void SettingsMenuEditsSavesOnCloseAndBlocksTheGame()
        {
            string dir = HostRun.NewRunDir();
            string output = HostRun.Run(@"give Skateboard
press F8
wait 0.1
cursor
gui click Riding
wait 0.1
gui click OFF
gui slider 1 12
gui click Keyboard
gui click ON
wait 0.1
screen
gui click ↺
gui click Keys
wait 0.1
gui click B
wait 0.1
gui key N
hold W 0.5
wait 0.5
state
screen
press F8
wait 0.5
cursor
press N
wait 0.2
state
", dir);
            Assert.Contains("cursor: None visible", output);
            Assert.Contains("| Steering | Mouse | ↺ |", HostRun.Lines(output, "screen now: ")[0]);
            Assert.DoesNotContain("Developer", output);
            string open = HostRun.Lines(output, "state: ")[0];
            Assert.DoesNotContain("Riding", open);
            Assert.Contains("pos (0.00, 1.00, 0.00)", open);
            Assert.Contains("| ToggleSkateboard | N |", LastScreen(output));
            Assert.Contains("cursor: Locked hidden", output);
            Assert.Contains("Riding", HostRun.LastState(output));
            string cfg = Cfg(dir);
            Assert.Contains("ToggleSkateboard = N", cfg);
            Assert.Contains("GoofyStance = true", cfg);
            Assert.Contains("PushSpeed = 12", cfg);
            Assert.Contains("Steering = Keyboard", cfg);
            Assert.Contains("CameraFollowsBoard = false", cfg);
        }

        // Wide slider ranges snap to whole numbers, narrow ones to 0.01.
        [Fact]
        public void SliderValuesAreRounded()
        {
            string output = HostRun.Run(@"press F8
wait 0.1
gui click Riding
wait 0.1
gui slider 7 123.6
gui slider 6 0.4567
wait 0.1
screen
");
            string screen = LastScreen(output);
            Assert.Contains("#7 124 [30..400]", screen);
            Assert.Contains("#6 0.46 [0..2]", screen);
        }

        // Escape while a key is being rebound cancels the rebind and keeps the menu open; the
        // next Escape closes it.
        [Fact]
        public void EscapeCancelsRebindBeforeClosingTheMenu()
        {
            string output = HostRun.Run(@"press F8
wait 0.1
gui click B
wait 0.1
gui key Escape
wait 0.1
screen
gui key Escape
wait 0.1
screen
");
            var screens = HostRun.Lines(output, "screen now: ");
            Assert.Contains("SETTINGS | Keys", screens[0]);
            Assert.Contains("| ToggleSkateboard | B |", screens[0]);
            Assert.DoesNotContain("SETTINGS", screens[1]);
        }

        // Reset tab resets that tab only; Reset all needs a second click within 3 s.
        [Fact]
        public void ResetTabAndResetAllNeedingTwoClicks()
        {
            string output = HostRun.Run(@"config PushSpeed 12
config ToggleSkateboard N
press F8
wait 0.1
gui click Riding
wait 0.1
gui click ""Reset tab""
wait 0.1
screen
gui click Keys
wait 0.1
gui click ""Reset all""
wait 3.2
gui click ""Reset all""
wait 0.1
screen
gui click ""Really reset everything?""
wait 0.1
screen
");
            var screens = HostRun.Lines(output, "screen now: ");
            Assert.Contains("#1 8.5 [3..20]", screens[0]);
            Assert.Contains("| ToggleSkateboard | N |", screens[1]);
            Assert.Contains("Really reset everything?", screens[1]);
            Assert.Contains("| ToggleSkateboard | B |", screens[2]);
            Assert.DoesNotContain("gui: click", output);
        }

        // Job 22: the menu, the HUD, popups, item names and the .cfg descriptions follow the
        // language; Auto follows the game's language.
        [Fact]
        public void LanguageChangesMenuHudItemsAndConfig()
        {
            string dir = HostRun.NewRunDir();
            string output = HostRun.Run(@"config Language English
give Skateboard
wait 0.1
press B
wait 0.1
config Language Russian
hold Space 0.3
wait 3
inventory
press F8
wait 0.1
press F8
config Language French
wait 0.1
press F8
wait 0.1
press F8
config Language Chinese
wait 1
inventory
config Language Auto
language fr
wait 1.1
", dir);
            Assert.Contains("screen: ROLLING   [H] controls   [F8] settings", output);
            Assert.Contains("screen: ЕДЕШЬ   [H] управление   [F8] настройки", output);
            Assert.Contains(" АУРЫ", output);
            Assert.Contains("1: Скейтборд |", output);
            Assert.Contains("screen: CW SKATE — НАСТРОЙКИ", output);
            Assert.Contains("screen: CW SKATE — PARAMÈTRES", output);
            Assert.Contains("screen: 滑行中   [H] 操作   [F8] 设置", output);
            Assert.Contains("1: 滑板 |", output);
            string auto = output.Substring(output.IndexOf("Language = Auto"));
            Assert.Contains("screen: EN ROUTE   [H] commandes   [F8] paramètres", auto);
            Assert.Contains("## Monter sur la planche / en descendre", Cfg(dir));
        }

        // An untranslated text shows in English, with one warning per language.
        [Fact]
        public void UntranslatedTextFallsBackToEnglishWarningOnce()
        {
            string output = HostRun.Run(@"config Language French
call Lang.T ""Нет такого"" ""No such text""
call Lang.T ""Нет такого"" ""No such text""
config Language Chinese
call Lang.T ""Нет такого"" ""No such text""
");
            Assert.Equal(3, HostRun.Lines(output, "call Lang.T = No such text").Length);
            Assert.Single(HostRun.Lines(output, "No Fr text for: \"No such text\""));
            Assert.Single(HostRun.Lines(output, "No Zh text for: \"No such text\""));
        }

        // Job 23: the Dev tab gives items, starts and completes a deal, sets aura, wear and fuel,
        // clears parts and shows the tips again; the debug box shows the results;
        // InfiniteRocketFuel keeps the fuel.
        [Fact]
        public void DevTabToolsAndSwitches()
        {
            string output = HostRun.Run(@"config DevTools true
config ShowDebugInfo true
give Skateboard
give Rocket Booster
wait 0.1
select 1
wait 0.1
press Mouse0
wait 0.1
press B
hold LeftAlt 1
wait 1.1
screen
config InfiniteRocketFuel true
hold LeftAlt 1
wait 1.1
screen
press F8
wait 0.1
gui click Developer
wait 0.1
gui click Skateboard
gui click ""Ride to Hell board""
gui click ""Insurance policy""
gui click ""Soft Wheels""
gui click ""Ride to Hell""
wait 0.1
gui click ""Complete the current deal""
gui click ""+10,000 aura""
gui click ""Nearly broken (10%)""
gui click ""Fill the rocket""
wait 0.1
screen
gui click ""AURA GOD now""
gui click ""Remove all parts""
gui click ""Show the tips again""
wait 0.1
screen
gui click ""Aura = 0""
wait 0.1
screen
");
            var screens = HostRun.Lines(output, "screen now: ");
            Assert.Contains("CW SKATE DEBUG", screens[0]);
            Assert.Contains("board 100%  parts 8 (ROCKET BOOSTER)  fuel 96", screens[0]);
            Assert.Contains("board 100%  parts 8 (ROCKET BOOSTER)  fuel 96", screens[1]);
            Assert.Contains("Pickup: Skateboard lies at", output);
            Assert.Contains("Pickup: Ride to Hell Board lies at", output);
            Assert.Contains("Pickup: Insurance Policy lies at", output);
            Assert.Contains("Pickup: Soft Wheels lies at", output);
            Assert.Contains("screen: Deal started: Ride to Hell", output);
            Assert.Contains("Deal Ride to Hell completed", output);
            Assert.Contains("aura 10,000  Skater", screens[2]);
            Assert.Contains("board 10%  parts 8 (ROCKET BOOSTER)  fuel 100", screens[2]);
            Assert.Contains("aura 1,500,000  AURA GOD", screens[3]);
            Assert.Contains("board 10%  parts 0 ()", screens[3]);
            Assert.Contains("The tips show up when you get on the board", screens[3]);
            Assert.Contains("aura 0  NPC", screens[4]);
        }

        // With DevTools off there is no Dev tab and a dev switch does nothing: SuperJump's ollie
        // is the plain one until DevTools is turned on (the tab then appears in the open menu).
        [Fact]
        public void DevSwitchesNeedDevTools()
        {
            string output = HostRun.Run(@"config SuperJump true
give Skateboard
wait 0.1
press B
wait 0.2
hold Space 0.5
trace 1.2
say on
press F8
wait 0.1
config DevTools true
wait 0.1
press F8
wait 0.1
hold Space 0.5
trace 1.2
");
            float Apex(string part) => HostRun.Lines(part, "state: ")
                .Max(l => float.Parse(Regex.Match(l, @"pos \([^,]+, (-?[0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture));
            int on = output.IndexOf("-- on");
            string off = output.Substring(0, on), after = output.Substring(on);
            Assert.DoesNotContain("screen: Developer", off);
            Assert.Contains("screen: Developer", after);
            Assert.True(Apex(after) > Apex(off) + 1f, "apex off " + Apex(off) + ", on " + Apex(after));
        }

        // Job 8: holding Tab shows aura and rank, the scope, the best combos and the stats; the
        // aura reset in the Aura tab (two clicks) clears them.
        [Fact]
        public void RecordsScreenAndAuraReset()
        {
            string output = HostRun.Run(@"give Skateboard
wait 0.1
press B
hold Space 0.3
wait 0.5
press F
wait 3
hold Tab 0.2
wait 0.2
screen
config AuraPerSaveFile false
hold Tab 0.2
wait 0.2
screen
config AuraPerSaveFile true
press F8
wait 0.1
gui click Aura
wait 0.1
gui click ""Reset aura (current save)""
wait 0.1
screen
gui click ""Sure? Press again""
wait 0.1
press F8
hold Tab 0.2
wait 0.2
screen
");
            var screens = HostRun.Lines(output, "screen now: ");
            Assert.Contains("| RECORDS | this save file | AURA 143   NPC | BEST COMBOS | 1.  143 | Kickflip | STATS | Combos landed   1 |", screens[0]);
            Assert.Contains("| Flips   1 |", screens[0]);
            Assert.Contains("| RECORDS | all saves | AURA 0   NPC | BEST COMBOS | Nothing yet. Land some tricks! |", screens[1]);
            Assert.Contains("Aura: 143   Best combo: 143", screens[2]);
            Assert.Contains("| RECORDS | this save file | AURA 0   NPC | BEST COMBOS | Nothing yet. Land some tricks! | STATS | Combos landed   0 |", screens[3]);
        }

        // Job 24: the skins folder is made with the defaults and READMEs; a picture added to it is
        // found by Refresh, picked in the Skin tab and put on the ridden board.
        [Fact]
        public void SkinAddedToFolderIsPickedAndShownOnBoard()
        {
            string dir = HostRun.NewRunDir();
            string output = HostRun.Run(@"give Skateboard
wait 0.1
press B
wait 0.1
press F8
wait 0.1
gui click Skin
wait 0.1
screen
file BepInEx/plugins/SkateSkins/fire.png png 32 128 1 0 0
file BepInEx/plugins/SkateSkins/fire_grip.png png 16 64 0 0 1
gui click Refresh
wait 0.1
screen
gui click ▶
wait 0.1
press F8
wait 0.1
board
", dir);
            string folder = Path.Combine(dir, "BepInEx", "plugins", "SkateSkins");
            foreach (var f in new[] { "default.png", "default_grip.png", "README.txt", "README_EN.txt", "README_FR.txt", "README_ZH.txt" })
                Assert.True(File.Exists(Path.Combine(folder, f)), f);
            var screens = HostRun.Lines(output, "screen now: ");
            Assert.Contains("| Skins found: 1.", screens[0]);
            Assert.Contains("| Skins found: 2.", screens[1]);
            Assert.Contains("screen: fire", output);
            Assert.Contains("board CWSkate_Board: grip 16x64 (0.00, 0.00, 1.00), graphic 32x128 (1.00, 0.00, 0.00)", output);
            Assert.Contains("Skin = fire", Cfg(dir));
        }

        // A picture that does not decode is picked without harm: the board keeps riding with the
        // built-in art and nothing fails.
        [Fact]
        public void BrokenSkinIsRefused()
        {
            string output = HostRun.Run(@"give Skateboard
wait 0.1
press B
wait 0.1
file BepInEx/plugins/SkateSkins/broken.png bytes not a picture
press F8
wait 0.1
gui click Skin
wait 0.1
gui click ▶
wait 0.1
press F8
wait 0.1
board
state
");
            Assert.Contains("screen: broken", output);
            Assert.Contains("board CWSkate_Board: grip 96x384 (0.13, 0.13, 0.14), graphic 128x512 (0.20, 0.30, 0.45)", output);
            Assert.DoesNotContain("[Error", output);
            Assert.Contains("Riding", HostRun.LastState(output));
        }
    }
}
