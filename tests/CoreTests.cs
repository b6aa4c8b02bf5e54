/*
 * Unit checks of core helpers that need no drawing: reading settings from a raw name lookup,
 * ranking and scoring ribbon tabs, building help links, restarting an oversized log, and limiting
 * how deep an exception chain is described.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sect_Prof_On_Plan.Core;
using Xunit;

namespace Sect_Prof_On_Plan.Tests
{
    public class UserSettingsTests
    {
        [Fact]
        public void OneBadValueFallsBackAlone()
        {
            // Only the point colour is bad here: the string "300" must give DefaultPointColor. The
            // int 6 for the line colour and the strings for layer and mode must be kept, so values
            // of either type are read and one failure does not reset the others.
            var raw = new Dictionary<string, object>
            {
                { UserSettings.KeyPointLayer, "P" }, { UserSettings.KeyPointColor, "300" },
                { UserSettings.KeyLineColor, 6 }, { UserSettings.KeyDefaultMode, "Point" },
            };

            UserSettings settings = UserSettings.FromRaw(name => raw.TryGetValue(name, out object value) ? value : null);

            Assert.Equal("P", settings.PointLayer);
            Assert.Equal(UserSettings.DefaultPointColor, settings.PointColor);
            Assert.Equal(6, settings.LineColor);
            Assert.Equal("Point", settings.Mode);
        }

        [Fact]
        public void AThrowingLookupGivesTheDefaultOfThatValue()
        {
            // The lookup throws IOException for the line layer alone. FromRaw must therefore
            // recover value by value: the point layer still reads "P" while the line layer gets
            // its default.
            UserSettings settings = UserSettings.FromRaw(name => name == UserSettings.KeyLineLayer
                ? throw new IOException("unreadable")
                : name == UserSettings.KeyPointLayer ? "P" : null);

            Assert.Equal("P", settings.PointLayer);
            Assert.Equal(UserSettings.DefaultLineLayer, settings.LineLayer);
        }
    }

    public class RibbonPlacementTests
    {
        /// <summary>
        /// Expected ranks run from 1 to 4 for the add-ins forms, from the Civil add-ins id down to
        /// a title match, and 0 for an ordinary tab. The padded lowercase title " add-ins " must
        /// still rank 4, so the title match tolerates the spaces and the case.
        /// </summary>
        [Theory]
        [InlineData("ID_Civil3DAddins", null, null, 1)]
        [InlineData("acad.RBN_00012112", null, null, 2)]
        [InlineData("my_addinstab", null, null, 3)]
        [InlineData("X", " add-ins ", null, 4)]
        [InlineData("HOME", "Home", "Home", 0)]
        public void AddinsTabsRankInOrder(string id, string title, string name, int rank)
        {
            Assert.Equal(rank, RibbonPlacement.AddinsTabRank(id, title, name));
        }

        [Fact]
        public void AVisibleTabBeatsAHiddenOneOfAnyRank()
        {
            // A lower score is the better tab. A visible tab of rank 4 must score below a hidden
            // tab of rank 1, so visibility outweighs rank, and among visible tabs rank 1 scores
            // below rank 2.
            Assert.True(RibbonPlacement.AddinsTabScore(4, true) < RibbonPlacement.AddinsTabScore(1, false));
            Assert.True(RibbonPlacement.AddinsTabScore(1, true) < RibbonPlacement.AddinsTabScore(2, true));
        }

        [Fact]
        public void HelpUriAddsTheAnchorAndRefusesABadPath()
        {
            // A local path becomes a file URI with the anchor as its fragment, and a null anchor
            // adds no fragment. A blank or relative path must give null rather than throw.
            Assert.Equal("file:///tmp/help.html#GR_S2PL", RibbonPlacement.HelpUri("/tmp/help.html", "GR_S2PL").AbsoluteUri);
            Assert.Equal("file:///tmp/help.html", RibbonPlacement.HelpUri("/tmp/help.html", null).AbsoluteUri);
            Assert.Null(RibbonPlacement.HelpUri(" ", "about"));
            Assert.Null(RibbonPlacement.HelpUri("not a path", "about"));
        }
    }

    public class LogTests
    {
        [Fact]
        public void ALogOverOneMegabyteStartsAgain()
        {
            string path = Path.GetTempFileName();
            // Points Log at a temp file. The finally block clears the override and deletes the
            // file, so later tests do not write to a deleted path.
            Log.PathOverride = path;
            try
            {
                // 1024 * 1024 + 1 = 1,048,577 characters of 'x' put the file one byte over a
                // megabyte. The next Write must then start the file afresh, leaving no 'x' and
                // only the new line.
                File.WriteAllText(path, new string('x', 1024 * 1024 + 1));
                Log.Write("after the reset");

                string text = File.ReadAllText(path);
                Assert.DoesNotContain("x", text);
                Assert.Contains("after the reset", text);
            }
            finally
            {
                Log.PathOverride = null;
                File.Delete(path);
            }
        }

        [Fact]
        public void DescribeStopsAtFiveLevels()
        {
            // Builds seven nested exceptions, level 1 outermost and level 7 innermost. Describe is
            // expected to show levels 1 to 5: five messages joined by four " ---> " separators,
            // which the split count checks.
            Exception ex = new Exception("level 7");
            for (int level = 6; level >= 1; level--)
            {
                ex = new Exception("level " + level, ex);
            }

            string text = Log.Describe(ex);

            Assert.Contains("level 5", text);
            Assert.DoesNotContain("level 6", text);
            Assert.Equal(4, text.Split(new[] { " ---> " }, StringSplitOptions.None).Length - 1);
        }
    }
}
