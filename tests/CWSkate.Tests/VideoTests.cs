using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CWSkate.Tests
{
    // Jobs 18-20: filmed skate moments as content, viewer comments, sponsor deals.
    public class VideoTests
    {
        // Rolling on the board while the camera films for a moment: a Cruise moment, one comment.
        private const string Ride = "nick Alice\ngive Skateboard\nwait 0.1\npress B\nhold W 1\n";
        private const string Clip = "record start\nwait 0.2\nrecord stop\n";

        private static string[] Comments(string output) =>
            HostRun.Lines(output, "comment: Comment: ").Select(l => l.Substring(l.IndexOf("Comment: ") + 9).Trim()).ToArray();

        // Job 18: an ollie and a double kickflip filmed: the flip is worth 45 x 1.5 (Double) x 1.5 (filming) x 2
        // (ContentMultiplier).
        [Fact]
        public void FilmedTricksBecomeSkateContentWithBonuses()
        {
            string output = HostRun.Run("config ContentMultiplier 2\n" + Ride + "record start\nwait 1\nhold Space 0.3\n" +
                "wait 0.35\npress F\nwait 0.1\npress F\nwait 0.5\nrecord stop\n");
            Assert.Contains("Skate_Cruise: 45 views", output);
            Assert.Contains("Skate_Ollie: 75 views", output);
            Assert.Contains("Skate_Flip: 202 views", output);
        }

        // A chasing monster in view credits the rider's escape even when the rider is not filmed; with
        // SkateContent off neither the rider nor the chase gives skate content.
        [Fact]
        public void FilmedChaserCreditsEscapeUnlessSkateContentOff()
        {
            const string chase = "give Skateboard\nwait 0.1\npress B\nhold W 4\nwait 1\nmonster Zombe 6 0 20 chase=4\n";
            string on = HostRun.Run(chase + "record start self=off\nwait 1\nrecord stop\n");
            Assert.Single(HostRun.Lines(on, "  Skate_"));
            Assert.Single(HostRun.Lines(on, "  Skate_Escape: "));
            string off = HostRun.Run("config SkateContent false\n" + chase + "record start\nwait 1\nrecord stop\n");
            Assert.Contains("  Monster_Zombe: ", off);
            Assert.DoesNotContain("Skate_", off);
        }

        // Job 19: the four comment files are made beside the plug-in; a moment gets a Russian comment; an
        // edited file gives the next comment, with the player's name.
        [Fact]
        public void SkateMomentsGetCommentsFromEditableFiles()
        {
            string dir = HostRun.NewRunDir();
            string output = HostRun.Run("config CommentsLanguage Russian\n" + Ride + Clip +
                "file BepInEx/plugins/SkateComments_ru.txt bytes \"[cruise]\\n<playername> катит по правке\"\n" + Clip, dir);
            foreach (var l in new[] { "ru", "en", "fr", "zh" })
                Assert.True(File.Exists(Path.Combine(dir, "BepInEx", "plugins", "SkateComments_" + l + ".txt")), l);
            var comments = Comments(output);
            Assert.Equal(2, comments.Length);
            Assert.Matches(@"\p{IsCyrillic}", comments[0]);
            Assert.Equal("Alice катит по правке", comments[1]);
        }

        // Each comment follows the CommentsLanguage at the time: Auto (the game's English), then French, then Chinese.
        [Fact]
        public void CommentsFollowTheCommentsLanguage()
        {
            string dir = HostRun.NewRunDir();
            var comments = Comments(HostRun.Run(Ride + Clip + "config CommentsLanguage French\n" + Clip +
                "config CommentsLanguage Chinese\n" + Clip, dir));
            var langs = new[] { "en", "fr", "zh" };
            Assert.Equal(3, comments.Length);
            for (int i = 0; i < 3; i++)
            {
                var lines = File.ReadAllLines(Path.Combine(dir, "BepInEx", "plugins", "SkateComments_" + langs[i] + ".txt"))
                    .Select(l => l.Trim().Replace("<playername>", "Alice"));
                Assert.Contains(comments[i], lines);
            }
        }

        // An older comment file without some sections gets them appended, and keeps the user's lines.
        [Fact]
        public void MissingCommentSectionsAreAppended()
        {
            string dir = HostRun.NewRunDir();
            string file = Path.Combine(dir, "BepInEx", "plugins", "SkateComments_en.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "[ollie]\nmy own ollie line");
            HostRun.Run("wait 0.1\n", dir);
            string text = File.ReadAllText(file);
            Assert.StartsWith("[ollie]\nmy own ollie line\n[cruise]\n", text);
            Assert.Contains("\n[kaboom]\n", text);
            Assert.Single(Regex.Matches(text, @"\[ollie\]"));
        }

        // Job 20: the skate deals are offered with the plug-in's texts and gifts; an uploaded video's two tricks
        // raise the Ride to Hell deal's progress.
        [Fact]
        public void UploadedTricksRaiseSkateDealProgress()
        {
            string output = HostRun.Run("wait 0.1\ndeals\ndeal offer \"Boom Rockets\"\ndeal offer \"Ride to Hell\"\n" +
                "press B\nrecord start\nhold W 1\nwait 1\nhold Space 0.3\nwait 0.35\npress F\nwait 0.7\nrecord stop\nupload\n");
            Assert.Contains("Deals: Ride to Hell, Grind Kings, Monster Wheels, Bail Insurance Co., Boom Rockets;", output);
            Assert.Contains("Deal email from deals@ridetohell.sk: \"WANNA RIDE FOR US?\"", output);
            Assert.Contains("Film 3 skate tricks on our Ride to Hell pro board.", output);
            Assert.DoesNotContain("No translation found", output);
            foreach (var gift in new[] { "Rocket Booster", "Rocket Fuel", "Ride to Hell Board" })
                Assert.Contains("Inventory: " + gift + " went into slot", output);
            Assert.Contains("Deal Ride to Hell: 2/3 (ACTIVE)", output);
        }

        // A filmed bail reaches the insurance deal's amount: the deal completes.
        [Fact]
        public void DealReachingItsAmountCompletes()
        {
            string output = HostRun.Run("wait 0.1\ndeal offer \"Bail Insurance Co.\"\ngive Skateboard\nwall 0 1 5 6 2 0.5\n" +
                "press B\nrecord start\nhold W 2\nwait 2\nrecord stop\nupload\ndeals\n");
            Assert.Contains("Inventory: Insurance Policy went into slot", output);
            Assert.Contains("Deal Bail Insurance Co.: 1/1", output);
            Assert.Contains("Deal Bail Insurance Co. completed: Great bails!", output);
        }
    }
}
