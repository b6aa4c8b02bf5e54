using System;

namespace Sect_Prof_On_Plan.Core
{
    /// <summary>
    /// All ten user options. Construct through CreateDefault or FromRaw, or the
    /// public constructor - every instance holds only safe values, because the
    /// constructor applies the safe rules (layer name, usable ACI, one of the
    /// known identifiers).
    /// </summary>
    public sealed class UserSettings
    {
        #region Object Construction

        /// <summary>
        /// One instance from raw values, every value sanitised and normalised
        /// (layer name back to the default if unusable, colour back to its safe
        /// fallback, Mode/PointStyle/LineStyle back to a known identifier).
        /// </summary>
        /// <param name="pointLayer">The point layer name, as it arrived.</param>
        /// <param name="lineLayer">The line layer name, as it arrived.</param>
        /// <param name="pointColor">The visible point colour index candidate.</param>
        /// <param name="lineColor">The visible line colour index candidate.</param>
        /// <param name="tempPointColor">The temp-marker point colour index candidate.</param>
        /// <param name="tempLineColor">The temp-marker line colour index candidate.</param>
        /// <param name="tempPointStyle">The temp-marker point style, as it arrived.</param>
        /// <param name="tempLineStyle">The temp-marker line style, as it arrived.</param>
        /// <param name="mode">The output mode, as it arrived.</param>
        /// <param name="keepTempGraphics">The keep-temp flag, as arrived.</param>
        public UserSettings(string pointLayer, string lineLayer,
            int pointColor, int lineColor, int tempPointColor, int tempLineColor,
            string tempPointStyle, string tempLineStyle, string mode, bool keepTempGraphics)
        {
            // Each field falls back on its own, so one bad value never resets the others.
            PointLayer = PickMath.SanitizeLayerName(pointLayer, DefaultPointLayer);
            LineLayer = PickMath.SanitizeLayerName(lineLayer, DefaultLineLayer);
            // The int parameter is boxed and checked again here, so an out-of-range int from any
            // caller still ends as a usable ACI.
            PointColor = PickMath.SanitizeAci(pointColor, DefaultPointColor);
            LineColor = PickMath.SanitizeAci(lineColor, DefaultLineColor);
            TempPointColor = PickMath.SanitizeAci(tempPointColor, DefaultTempPointColor);
            TempLineColor = PickMath.SanitizeAci(tempLineColor, DefaultTempLineColor);
            TempPointStyle = PickMath.NormalizePointStyle(tempPointStyle);
            TempLineStyle = PickMath.NormalizeLineStyle(tempLineStyle);
            Mode = PickMath.NormalizeMode(mode);
            KeepTempGraphics = keepTempGraphics;
        }

        #endregion

        #region Constants and Data

        /// <summary>Registry value name of PointLayer.</summary>
        public const string KeyPointLayer = "PointLayer";

        /// <summary>Registry value name of LineLayer.</summary>
        public const string KeyLineLayer = "LineLayer";

        /// <summary>Registry value name of PointColor.</summary>
        public const string KeyPointColor = "PointColor";

        /// <summary>Registry value name of LineColor.</summary>
        public const string KeyLineColor = "LineColor";

        /// <summary>Registry value name of TempPointColor.</summary>
        public const string KeyTempPointColor = "TempPointColor";

        /// <summary>Registry value name of TempLineColor.</summary>
        public const string KeyTempLineColor = "TempLineColor";

        /// <summary>Registry value name of TempPointStyle.</summary>
        public const string KeyTempPointStyle = "TempPointStyle";

        /// <summary>Registry value name of TempLineStyle.</summary>
        public const string KeyTempLineStyle = "TempLineStyle";

        /// <summary>Registry value name of Mode.</summary>
        public const string KeyDefaultMode = "DefaultMode";

        /// <summary>Registry value name of KeepTempGraphics.</summary>
        public const string KeyKeepTempGraphics = "KeepTempGraphics";

        /// <summary>Default point layer.</summary>
        public const string DefaultPointLayer = "C-SCT-POINTS";

        /// <summary>Default line layer.</summary>
        public const string DefaultLineLayer = "C-SCT-LINE";

        /// <summary>Default visible point colour index (yellow).</summary>
        public const short DefaultPointColor = 2;

        /// <summary>Default visible line colour index (cyan).</summary>
        public const short DefaultLineColor = 4;

        /// <summary>Default temp-marker point colour index (red).</summary>
        public const short DefaultTempPointColor = 1;

        /// <summary>Default temp-marker line colour index (red).</summary>
        public const short DefaultTempLineColor = 1;

        /// <summary>Default temp-marker point style (Cross).</summary>
        public const string DefaultTempPointStyle = PickMath.PointStyleCross;

        /// <summary>Default temp-marker line style (Dashed).</summary>
        public const string DefaultTempLineStyle = PickMath.LineStyleDashed;

        /// <summary>Default output mode (CogoLine).</summary>
        public const string DefaultMode = PickMath.ModeCogoLine;

        /// <summary>Default keep-temp flag.</summary>
        public const bool DefaultKeepTempGraphics = true;

        #endregion

        #region Public Methods

        /// <summary>Factory defaults: all ten values, no I/O.</summary>
        public static UserSettings CreateDefault()
        {
            return new UserSettings(DefaultPointLayer, DefaultLineLayer,
                DefaultPointColor, DefaultLineColor,
                DefaultTempPointColor, DefaultTempLineColor,
                DefaultTempPointStyle, DefaultTempLineStyle,
                DefaultMode, DefaultKeepTempGraphics);
        }

        /// <summary>
        /// One instance from ten raw values, supplied as a name -> value lookup
        /// (registry subkey, test dictionary); every value goes through the same
        /// Sanitize/Normalize path as the public constructor. A missing name (the
        /// lookup returns null) is the safe default of that field; a lookup that
        /// throws is logged and backs off to the default too.
        /// </summary>
        /// <param name="read">Raw value lookup by registry value name.</param>
        public static UserSettings FromRaw(Func<string, object> read)
        {
            // Colours are sanitised here from object because registry values arrive as strings or
            // numbers; non-string layers, styles and modes become null and then their defaults.
            return new UserSettings(
                Read(KeyPointLayer, read) as string,
                Read(KeyLineLayer, read) as string,
                PickMath.SanitizeAci(Read(KeyPointColor, read), DefaultPointColor),
                PickMath.SanitizeAci(Read(KeyLineColor, read), DefaultLineColor),
                PickMath.SanitizeAci(Read(KeyTempPointColor, read), DefaultTempPointColor),
                PickMath.SanitizeAci(Read(KeyTempLineColor, read), DefaultTempLineColor),
                Read(KeyTempPointStyle, read) as string,
                Read(KeyTempLineStyle, read) as string,
                Read(KeyDefaultMode, read) as string,
                PickMath.SanitizeBool(Read(KeyKeepTempGraphics, read), DefaultKeepTempGraphics));
        }

        /// <summary>
        /// Swallowing a failing lookup here lets every other value still load.
        /// </summary>
        private static object Read(string key, Func<string, object> read)
        {
            try
            {
                return read(key);
            }
            catch (Exception ex)
            {
                Log.Write("Settings: reading value '" + key + "' failed - default used", ex);
                return null;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>Visible point layer.</summary>
        public string PointLayer { get; }

        /// <summary>Visible line layer.</summary>
        public string LineLayer { get; }

        /// <summary>Visible point colour index, ACI 1..255.</summary>
        public short PointColor { get; }

        /// <summary>Visible line colour index, ACI 1..255.</summary>
        public short LineColor { get; }

        /// <summary>Temp-marker point colour index, ACI 1..255.</summary>
        public short TempPointColor { get; }

        /// <summary>Temp-marker line colour index, ACI 1..255.</summary>
        public short TempLineColor { get; }

        /// <summary>Temp-marker point style - Cross, Circle or Node.</summary>
        public string TempPointStyle { get; }

        /// <summary>Temp-marker line style - Continuous or Dashed.</summary>
        public string TempLineStyle { get; }

        /// <summary>
        /// Output mode - CogoLine, PointLine, Cogo or Point; a missing
        /// DefaultMode or an unknown value falls back to CogoLine.
        /// </summary>
        public string Mode { get; }

        /// <summary>Keep temp graphics flag.</summary>
        public bool KeepTempGraphics { get; }

        /// <summary>Flag predicate: true if this mode writes COGO points.</summary>
        public bool HasCogo
        {
            get { return PickMath.ModeHasCogo(Mode); }
        }

        /// <summary>Flag predicate: true if this mode writes an AutoCAD point.</summary>
        public bool HasPoint
        {
            get { return PickMath.ModeHasPoint(Mode); }
        }

        /// <summary>Flag predicate: true if this mode writes a polyline.</summary>
        public bool HasLine
        {
            get { return PickMath.ModeHasLine(Mode); }
        }

        #endregion

        #region Public Methods

        /// <summary>Exact ten-value equality, including the KeepTempGraphics flag.</summary>
        /// <param name="other">The settings to compare against.</param>
        public bool SameAs(UserSettings other)
        {
            // Reference equality is not used; two separately built instances with equal values
            // count as the same.
            return other != null
                   && PointLayer == other.PointLayer
                   && LineLayer == other.LineLayer
                   && PointColor == other.PointColor
                   && LineColor == other.LineColor
                   && TempPointColor == other.TempPointColor
                   && TempLineColor == other.TempLineColor
                   && TempPointStyle == other.TempPointStyle
                   && TempLineStyle == other.TempLineStyle
                   && Mode == other.Mode
                   && KeepTempGraphics == other.KeepTempGraphics;
        }

        #endregion
    }
}
