using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sect_Prof_On_Plan.Core
{
    /// <summary>A 3D point, AutoCAD-free - tests can construct it without AutoCAD.</summary>
    public readonly struct P3
    {
        #region Object Construction

        /// <summary>Makes a new instance with the given coordinates.</summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <param name="z">The Z coordinate.</param>
        public P3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        #endregion

        #region Public Properties

        /// <summary>The X coordinate.</summary>
        public double X { get; }

        /// <summary>The Y coordinate.</summary>
        public double Y { get; }

        /// <summary>The Z coordinate.</summary>
        public double Z { get; }

        #endregion
    }

    /// <summary>One dash of the dashed output - one LINE entity.</summary>
    public readonly struct Segment3
    {
        #region Object Construction

        /// <summary>Makes a new instance from its two end points.</summary>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        public Segment3(P3 start, P3 end)
        {
            Start = start;
            End = end;
        }

        #endregion

        #region Public Properties

        /// <summary>The start point.</summary>
        public P3 Start { get; }

        /// <summary>The end point.</summary>
        public P3 End { get; }

        #endregion
    }

    /// <summary>
    /// AutoCAD-free pick mathematics and options normalisation - what is testable
    /// lives here, so the tests do not need AutoCAD.
    /// </summary>
    public static class PickMath
    {
        #region Constants and Data

        /// <summary>The Mode value - polyline and a COGO point.</summary>
        public const string ModeCogoLine = "CogoLine";

        /// <summary>The Mode value - polyline and an AutoCAD point.</summary>
        public const string ModePointLine = "PointLine";

        /// <summary>The Mode value - a COGO point only.</summary>
        public const string ModeCogo = "Cogo";

        /// <summary>The Mode value - a point only.</summary>
        public const string ModePoint = "Point";

        /// <summary>The PointStyle value - a cross of two lines through P.</summary>
        public const string PointStyleCross = "Cross";

        /// <summary>The PointStyle value - a circle around P.</summary>
        public const string PointStyleCircle = "Circle";

        /// <summary>The PointStyle value - an AutoCAD point node at P.</summary>
        public const string PointStyleNode = "Node";

        /// <summary>The LineStyle value - a single continuous polyline.</summary>
        public const string LineStyleContinuous = "Continuous";

        /// <summary>The LineStyle value - dash entities on the polyline layer.</summary>
        public const string LineStyleDashed = "Dashed";

        /// <summary>The temporary-marker size as a fraction of VIEWSIZE.</summary>
        public const double MarkerFraction = 0.012;

        /// <summary>The temporary-marker size when VIEWSIZE cannot be read - it is never 0.</summary>
        public const double FallbackMarkerSize = 0.5;

        /// <summary>The dash length, in marker lengths - accent 2:1.</summary>
        public const double DashFactor = 2.0;

        /// <summary>The gap length, in marker lengths - accent 2:1.</summary>
        public const double GapFactor = 1.0;

        /// <summary>The most dash entities one output polyline can place - bounds the DB.</summary>
        public const int MaxDashes = 200;

        /// <summary>The longest AutoCAD layer name.</summary>
        public const int MaxLayerNameLength = 255;

        /// <summary>The characters AutoCAD layer names may not use.</summary>
        public const string IllegalLayerChars = "<>/\\\":;?*|,=`";

        #endregion

        #region Public Methods

        /// <summary>
        /// Normalised Mode identifier - known values back, everything else
        /// CogoLine.
        /// </summary>
        /// <param name="mode">The Mode value, as it arrived.</param>
        public static string NormalizeMode(string mode)
        {
            // The first argument is the fallback; the following ones are the accepted names, so an
            // unknown or null mode becomes CogoLine.
            return MatchOrDefault(mode, ModeCogoLine,
                ModeCogoLine, ModePointLine, ModeCogo, ModePoint);
        }

        /// <summary>True if the mode writes COGO points (CogoLine, Cogo).</summary>
        /// <param name="mode">The Mode value.</param>
        public static bool ModeHasCogo(string mode)
        {
            // Normalising first makes a mixed-case or padded mode such as " cogo " count as Cogo.
            string m = NormalizeMode(mode);
            return m == ModeCogoLine || m == ModeCogo;
        }

        /// <summary>True if the mode writes an AutoCAD point (PointLine, Point).</summary>
        /// <param name="mode">The Mode value.</param>
        public static bool ModeHasPoint(string mode)
        {
            string m = NormalizeMode(mode);
            return m == ModePointLine || m == ModePoint;
        }

        /// <summary>True if the mode writes a polyline (CogoLine, PointLine).</summary>
        /// <param name="mode">The Mode value.</param>
        public static bool ModeHasLine(string mode)
        {
            string m = NormalizeMode(mode);
            return m == ModeCogoLine || m == ModePointLine;
        }

        /// <summary>
        /// A polyline is only meaningful from two points; a chain-building pass
        /// stopped after the first point creates none.
        /// </summary>
        /// <param name="mode">The Mode value.</param>
        /// <param name="pointCount">The accepted point count.</param>
        public static bool ShouldCreatePolyline(string mode, int pointCount)
        {
            // A single accepted point gives no polyline even in a line mode; zero or negative
            // counts also give none.
            return ModeHasLine(mode) && pointCount >= 2;
        }

        /// <summary>
        /// Normalised PointStyle identifier - known values back, everything else Cross.
        /// </summary>
        /// <param name="style">The PointStyle value, as it arrived.</param>
        public static string NormalizePointStyle(string style)
        {
            return MatchOrDefault(style, PointStyleCross,
                PointStyleCross, PointStyleCircle, PointStyleNode);
        }

        /// <summary>Normalised LineStyle identifier - known values back, everything else Dashed.</summary>
        /// <param name="style">The LineStyle value, as it arrived.</param>
        public static string NormalizeLineStyle(string style)
        {
            return MatchOrDefault(style, LineStyleDashed,
                LineStyleContinuous, LineStyleDashed);
        }

        /// <summary>
        /// A colour index AutoCAD can actually use on a layer: 1 to 255
        /// (0 ByBlock and 256 ByLayer are not accepted).
        /// </summary>
        /// <param name="aci">The colour index candidate.</param>
        public static bool IsUsableAci(int aci)
        {
            return aci >= 1 && aci <= 255;
        }

        /// <summary>Usable colour index back; otherwise the safe fallback, normalised too.</summary>
        /// <param name="raw">The value, however it arrived (null, int, short, long, byte, string).</param>
        /// <param name="fallback">The safe default, used when raw is not usable.</param>
        public static short SanitizeAci(object raw, short fallback)
        {
            // The fallback is checked as well, so a caller passing 0 or 256 still gets 7 rather
            // than an unusable colour.
            short safe = IsUsableAci(fallback) ? fallback : (short)7;
            try
            {
                if (raw == null)
                {
                    return safe;
                }
                long value;
                if (raw is short)
                {
                    value = (short)raw;
                }
                else if (raw is int)
                {
                    value = (int)raw;
                }
                else if (raw is long)
                {
                    value = (long)raw;
                }
                else if (raw is byte)
                {
                    value = (byte)raw;
                }
                else if (raw is string s)
                {
                    // Strings are parsed with invariant culture and integer style only; "3.0" or
                    // "0x05" fall back to the default.
                    if (!long.TryParse(s.Trim(), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out value))
                    {
                        return safe;
                    }
                }
                else
                {
                    return safe;
                }
                // The long is clamped into int range before the check so a value such as 2^40
                // cannot wrap into 1..255 when narrowed; the short cast only runs after the check
                // passes.
                return IsUsableAci((int)Math.Max(Math.Min(value, int.MaxValue), int.MinValue))
                    ? (short)value : safe;
            }
            catch (Exception ex)
            {
                Log.Write("Settings: colour value could not be read - default used", ex);
                return safe;
            }
        }

        /// <summary>
        /// A registry boolean back. true/false/yes/no as a string, 1/0 as a string
        /// or a number and a bool are accepted, everything else is the fallback.
        /// </summary>
        /// <param name="raw">The value, however it arrived.</param>
        /// <param name="fallback">The safe default.</param>
        public static bool SanitizeBool(object raw, bool fallback)
        {
            if (raw == null)
            {
                return fallback;
            }
            if (raw is bool boolean)
            {
                return boolean;
            }
            if (raw is int integer)
            {
                return integer != 0;
            }
            if (raw is long wide)
            {
                return wide != 0L;
            }
            if (raw is short small)
            {
                return small != 0;
            }
            if (raw is string text)
            {
                // Text is trimmed and compared case-insensitively, so " YES " is true; any other
                // text such as "2" returns the fallback.
                string value = text.Trim();
                if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase)
                    || value == "1")
                {
                    return true;
                }
                if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(value, "no", StringComparison.OrdinalIgnoreCase)
                    || value == "0")
                {
                    return false;
                }
                return fallback;
            }
            // Types not listed above, such as byte or double, give the fallback even when
            // non-zero.
            return fallback;
        }

        /// <summary>
        /// Layer name problem, or null when the name is an acceptable new layer name.
        /// </summary>
        /// <param name="name">The candidate layer name (null, empty and padded are handled).</param>
        public static string LayerNameProblem(string name)
        {
            // Null and whitespace-only both end up as "is empty"; the length limit applies to the
            // trimmed name.
            string value = (name ?? string.Empty).Trim();
            if (value.Length == 0)
            {
                return "is empty";
            }
            if (value.Length > MaxLayerNameLength)
            {
                return "is longer than "
                    + MaxLayerNameLength.ToString(CultureInfo.InvariantCulture) + " characters";
            }
            foreach (char c in value)
            {
                if (char.IsControl(c))
                {
                    return "contains a control character";
                }
                if (IllegalLayerChars.IndexOf(c) >= 0)
                {
                    // Only the first offending character is reported.
                    return "contains the character " + c + " which layer names cannot use";
                }
            }
            return null;
        }

        /// <summary>
        /// Usable layer name (trimmed) back; otherwise the safe fallback.
        /// </summary>
        /// <param name="raw">The value, however it arrived.</param>
        /// <param name="fallback">The safe default.</param>
        public static string SanitizeLayerName(object raw, string fallback)
        {
            // Only a string is accepted; any other type, including null, returns the fallback
            // unchanged.
            if (!(raw is string text))
            {
                return fallback;
            }
            string value = text.Trim();
            // The fallback is returned as given and is not itself checked.
            return LayerNameProblem(value) == null ? value : fallback;
        }

        /// <summary>
        /// True if all supplied values are neither NaN nor infinite - a bad
        /// coordinate must never reach an entity.
        /// </summary>
        /// <param name="values">The coordinate values of one pick.</param>
        public static bool AllFinite(params double[] values)
        {
            // A null array counts as not finite, so callers cannot pass an unchecked coordinate
            // set.
            if (values == null)
            {
                return false;
            }
            foreach (double value in values)
            {
                if (double.IsNaN(value) || double.IsInfinity(value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The temporary-marker size for a VIEWSIZE value: 1.2 % of the drawing
        /// view height. A view height that cannot be read never gives 0 - the
        /// fallback size is used instead.
        /// </summary>
        /// <param name="viewSize">VIEWSIZE as read (number or its string form); may be null.</param>
        public static double MarkerSize(object viewSize)
        {
            try
            {
                if (viewSize == null)
                {
                    return FallbackMarkerSize;
                }
                // Example: a VIEWSIZE of 100 gives 100 * 0.012 = 1.2 drawing units.
                double height = Convert.ToDouble(viewSize, CultureInfo.InvariantCulture)
                    * MarkerFraction;
                // Zero, negative, NaN or infinite heights give the fallback, so the marker is
                // never invisible.
                return AllFinite(height) && height > 0.0 ? height : FallbackMarkerSize;
            }
            catch (Exception ex)
            {
                Log.Write("VIEWSIZE value could not be converted - fallback marker size used", ex);
                return FallbackMarkerSize;
            }
        }

        /// <summary>
        /// Visible segments of a dashed line (dash 2:1, AutoCAD-free so the
        /// tests do not need AutoCAD). Degenerate cases return an empty list:
        /// coincident end points (zero length) or non-finite coordinates. A marker
        /// that is 0 or not finite is not an error - the whole line is returned as
        /// one segment. Below the limit each dash and gap has the exact length;
        /// above it the pattern is stretched over MaxDashes segments.
        /// </summary>
        /// <param name="a">The start point.</param>
        /// <param name="b">The end point.</param>
        /// <param name="marker">The marker size (dash = marker * 2, gap = marker * 1).</param>
        public static List<Segment3> DashSegments(P3 a, P3 b, double marker)
        {
            var segments = new List<Segment3>();
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            double dz = b.Z - a.Z;
            double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            // Non-finite coordinates or a zero-length line give no segments, so no LINE entity is
            // created from them.
            if (!AllFinite(length, a.X, a.Y, a.Z, b.X, b.Y, b.Z) || length <= 0.0)
            {
                return segments;
            }
            // A zero, negative or non-finite marker gives the whole line as one solid segment.
            if (!AllFinite(marker) || marker <= 0.0)
            {
                segments.Add(new Segment3(a, b));
                return segments;
            }
            // Example: marker 1 gives dash 2, gap 1, step 3, so a 10-unit line gives dashes at
            // 0-2, 3-5, 6-8 and 9-10.
            double dash = marker * DashFactor;
            double gap = marker * GapFactor;
            double step = dash + gap;
            // Example: length 900 with step 3 needs 300 steps; factor 1.5 stretches dash to 3 and
            // step to 4.5, giving exactly 200 dashes.
            if (length / step > MaxDashes)
            {
                double factor = length / (MaxDashes * step);
                dash *= factor;
                step *= factor;
            }
            // The tolerance stops rounding error from adding a near-zero final dash at the line's
            // end.
            double epsilon = length * 1e-9; // rounding remainder dropping
            // The loop bound keeps the dash count at or below MaxDashes even when stretching
            // leaves a remainder.
            for (int i = 0; i < MaxDashes; i++)
            {
                double from = i * step;
                if (from >= length - epsilon)
                {
                    break;
                }
                // The last dash is clipped to the end point, so it may be shorter than the others.
                double to = Math.Min(from + dash, length);
                segments.Add(new Segment3(
                    Lerp(a, dx, dy, dz, from / length),
                    Lerp(a, dx, dy, dz, to / length)));
            }
            return segments;
        }

        private static P3 Lerp(P3 a, double dx, double dy, double dz, double t)
        {
            return new P3(a.X + dx * t, a.Y + dy * t, a.Z + dz * t);
        }

        /// <summary>
        /// A command-string fragment that cancels a pending command with two
        /// Escape characters and then runs the named command, followed by a space.
        /// </summary>
        /// <param name="commandName">The command to run after the cancel (e.g. "ZOOM").</param>
        public static string CancelPrefixedCommand(string commandName)
        {
            // Two Escape characters cancel a pending command and any nested prompt; the leading
            // underscore requests the English command name, and the trailing space submits it.
            return "\u001B\u001B_" + (commandName ?? string.Empty).Trim() + " ";
        }

        /// <summary>
        /// True for an AutoCAD command that redraws, regenerates or saves the
        /// drawing and so clears temporary graphics. Leading '_', '.' and '-'
        /// prefixes are ignored.
        /// </summary>
        /// <param name="globalCommandName">The command as AutoCAD reports its GlobalName.</param>
        public static bool IsTransientClearingCommand(string globalCommandName)
        {
            if (globalCommandName == null)
            {
                return false;
            }
            // Prefixes are stripped in any order and number, so "_.REGEN" and "-REDRAW" both
            // match.
            string command = globalCommandName.Trim()
                .TrimStart('_', '.', '-');
            return string.Equals(command, "REGEN", StringComparison.OrdinalIgnoreCase)
                || string.Equals(command, "REGENALL", StringComparison.OrdinalIgnoreCase)
                || string.Equals(command, "REDRAW", StringComparison.OrdinalIgnoreCase)
                || string.Equals(command, "REDRAWALL", StringComparison.OrdinalIgnoreCase)
                || string.Equals(command, "QSAVE", StringComparison.OrdinalIgnoreCase)
                || string.Equals(command, "SAVE", StringComparison.OrdinalIgnoreCase)
                || string.Equals(command, "SAVEAS", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Auxiliary Functions

        private static string MatchOrDefault(string value, string fallback, params string[] known)
        {
            if (value == null)
            {
                return fallback;
            }
            string trimmed = value.Trim();
            foreach (string name in known)
            {
                // The canonical spelling from the known list is returned, not the caller's casing.
                if (string.Equals(trimmed, name, StringComparison.OrdinalIgnoreCase))
                {
                    return name;
                }
            }
            return fallback;
        }

        #endregion
    }
}
