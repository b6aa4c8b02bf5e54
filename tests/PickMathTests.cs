/*
 * Calls PickMath's static helpers directly with inline values, so no drawing is needed. The
 * helpers normalise mode and style names, and turn raw registry values into colour indexes, flags
 * and layer names with fallbacks. Others size and dash the temporary markers and recognise
 * commands.
 */
using System.Linq;
using Sect_Prof_On_Plan.Core;
using Xunit;

namespace Sect_Prof_On_Plan.Tests
{
    public class PickMathTests
    {
        [Theory]
        [InlineData(" cogo ", "Cogo", true, false, false)]
        [InlineData("PointLine", "PointLine", false, true, true)]
        [InlineData("point", "Point", false, true, false)]
        [InlineData("unknown", "CogoLine", true, false, true)]
        [InlineData(null, "CogoLine", true, false, true)]
        public void ModesNormaliseAndSayWhatTheyWrite(string mode, string normal, bool cogo, bool point, bool line)
        {
            // Modes are matched trimmed and without regard to case; anything unknown, null
            // included, becomes CogoLine, which writes CogoPoints and a line.
            Assert.Equal(normal, PickMath.NormalizeMode(mode));
            Assert.Equal(cogo, PickMath.ModeHasCogo(mode));
            Assert.Equal(point, PickMath.ModeHasPoint(mode));
            Assert.Equal(line, PickMath.ModeHasLine(mode));
        }

        [Fact]
        public void StylesNormaliseAndAPolylineNeedsALineModeAndTwoPoints()
        {
            Assert.Equal("Node", PickMath.NormalizePointStyle("node"));
            // An unrecognised point style such as Square falls back to Cross, and a null line
            // style falls back to Dashed.
            Assert.Equal("Cross", PickMath.NormalizePointStyle("Square"));
            Assert.Equal("Continuous", PickMath.NormalizeLineStyle("CONTINUOUS"));
            Assert.Equal("Dashed", PickMath.NormalizeLineStyle(null));
            // A polyline needs both a mode with a line part and at least two points.
            Assert.False(PickMath.ShouldCreatePolyline("CogoLine", 1));
            Assert.True(PickMath.ShouldCreatePolyline("CogoLine", 2));
            Assert.False(PickMath.ShouldCreatePolyline("Cogo", 2));
        }

        /// <summary>
        /// Valid indexes run from 1 to 255, and strings are trimmed but must be whole numbers, so
        /// 3.0 is refused. 1099511627777 is 2^40 + 1, which cut to 32 bits would read as 1, so it
        /// falls back only because the whole value is range-checked. A null value with fallback 0
        /// gives 7, since the unusable fallback is itself replaced.
        /// </summary>
        [Theory]
        [InlineData(" 12 ", 2, 12)]
        [InlineData(5, 2, 5)]
        [InlineData(9L, 2, 9)]
        [InlineData((short)0, 2, 2)]
        [InlineData(256, 2, 2)]
        [InlineData(1099511627777L, 2, 2)]
        [InlineData("3.0", 2, 2)]
        [InlineData(new byte[] { 1 }, 2, 2)]
        [InlineData(null, 0, 7)]
        public void ColourIndexesFromTheRegistryFallBackWhenUnusable(object raw, short fallback, short expected)
        {
            Assert.Equal(expected, PickMath.SanitizeAci(raw, fallback));
        }

        /// <summary>
        /// Strings are trimmed, YES reads as true, and a numeric string is true when it is not
        /// zero. Ints, longs, shorts and bools are read, but a byte falls back to the default just
        /// as null does.
        /// </summary>
        [Theory]
        [InlineData(" YES ", false, true)]
        [InlineData("0", true, false)]
        [InlineData("2", true, true)]
        [InlineData(1, false, true)]
        [InlineData(0L, true, false)]
        [InlineData((short)1, false, true)]
        [InlineData(false, true, false)]
        [InlineData((byte)1, false, false)]
        [InlineData(null, true, true)]
        public void FlagsFromTheRegistryFallBackWhenUnknown(object raw, bool fallback, bool expected)
        {
            Assert.Equal(expected, PickMath.SanitizeBool(raw, fallback));
        }

        /// <summary>
        /// The name is trimmed before it is checked, and SanitizeLayerName returns the trimmed name
        /// when there is no problem and the fallback otherwise.
        /// </summary>
        [Theory]
        [InlineData("  ", "is empty")]
        [InlineData("a\tb", "contains a control character")]
        [InlineData("a|b", "contains the character | which layer names cannot use")]
        [InlineData(" C-SCT ", null)]
        public void LayerNamesAreCheckedTrimmed(string name, string problem)
        {
            Assert.Equal(problem, PickMath.LayerNameProblem(name));
            Assert.Equal(problem == null ? "C-SCT" : "fallback", PickMath.SanitizeLayerName(name, "fallback"));
        }

        [Fact]
        public void ALayerNameOver255CharactersIsRefused()
        {
            Assert.Equal("is longer than 255 characters", PickMath.LayerNameProblem(new string('a', 256)));
        }

        /// <summary>
        /// A view size of 100 gives 1.2, while zero, text or null give the floor of 0.5, so markers
        /// always stay visible.
        /// </summary>
        [Theory]
        [InlineData(100.0, 1.2)]
        [InlineData(0.0, 0.5)]
        [InlineData("wide", 0.5)]
        [InlineData(null, 0.5)]
        public void MarkerSizeFollowsViewSizeAndNeverVanishes(object viewSize, double expected)
        {
            Assert.Equal(expected, PickMath.MarkerSize(viewSize), 9);
        }

        /// <summary>
        /// With a marker size of 1 the dash is 2 and the gap 1, so 0 to 10 gives dashes 0–2, 3–5
        /// and 6–8, plus a last dash clipped to 9–10.
        /// </summary>
        [Fact]
        public void DashesRunTwoToOneAndTheLastIsClipped()
        {
            var dashes = PickMath.DashSegments(new P3(0, 0, 0), new P3(10, 0, 0), 1.0);

            Assert.Equal(new[] { 0.0, 2, 3, 5, 6, 8, 9, 10 }, dashes.SelectMany(d => new[] { d.Start.X, d.End.X }).Select(x => System.Math.Round(x, 9)));
        }

        /// <summary>
        /// At 900 units the dash count is capped, so dash and gap are both stretched by 1.5: the
        /// first dash ends at 3 and the next starts at 4.5.
        /// </summary>
        [Fact]
        public void ALongLineIsStretchedOverTheMostDashes()
        {
            var dashes = PickMath.DashSegments(new P3(0, 0, 0), new P3(900, 0, 0), 1.0);

            Assert.Equal(PickMath.MaxDashes, dashes.Count);
            Assert.Equal(3.0, dashes[0].End.X, 9);
            Assert.Equal(4.5, dashes[1].Start.X, 9);
        }

        [Fact]
        public void DegenerateLinesGiveNoDashesAndNoMarkerGivesOneSolidLine()
        {
            Assert.Empty(PickMath.DashSegments(new P3(1, 1, 1), new P3(1, 1, 1), 1.0));
            Assert.Empty(PickMath.DashSegments(new P3(0, 0, 0), new P3(double.NaN, 0, 0), 1.0));
            // A marker size of 0 gives no dashing, just one segment over the whole line.
            Assert.Equal(5.0, Assert.Single(PickMath.DashSegments(new P3(0, 0, 0), new P3(5, 0, 0), 0.0)).End.X);
        }

        /// <summary>
        /// Leading underscore, dot and hyphen prefixes are ignored, and so is letter case.
        /// </summary>
        [Theory]
        [InlineData("_.REGEN", true)]
        [InlineData("-redraw", true)]
        [InlineData("LINE", false)]
        [InlineData(null, false)]
        public void RedrawRegenAndSaveClearTransients(string command, bool clears)
        {
            Assert.Equal(clears, PickMath.IsTransientClearingCommand(command));
        }

        [Fact]
        public void ACommandIsSentAfterTwoEscapes()
        {
            // The name is trimmed, gets two escape characters and an underscore in front, and ends
            // with a space to submit it.
            Assert.Equal("\u001B\u001B_GR_S2PL ", PickMath.CancelPrefixedCommand(" GR_S2PL "));
        }
    }
}
