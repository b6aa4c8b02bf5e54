using System;
using System.Globalization;
using Microsoft.Win32;

namespace Sect_Prof_On_Plan.Core
{
    /// <summary>
    /// HKCU\Software\MiteRio\View2Plan is the single source of the user
    /// settings; the first save creates it. A missing or damaged value backs off
    /// to its default per field and never stops a start.
    /// </summary>
    public static class SettingsManager
    {
        #region Constants and Data

        private const string RegPath = @"Software\MiteRio\View2Plan";

        #endregion

        #region Public Methods

        /// <summary>
        /// Current effective settings. A missing key yields the defaults; a key
        /// that cannot be read at all yields the defaults and a log line.
        /// </summary>
        public static UserSettings Load()
        {
            try
            {
                // OpenSubKey opens read-only and returns null when the key is missing, which is
                // not an error.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath))
                {
                    if (key == null)
                    {
                        return UserSettings.CreateDefault();
                    }
                    // The lambda only runs inside the using block while the key is still open.
                    return UserSettings.FromRaw(name => key.GetValue(name));
                }
            }
            catch (Exception ex)
            {
                Log.Write("Settings: loading from HKCU\\" + RegPath + " failed - defaults used", ex);
                return UserSettings.CreateDefault();
            }
        }

        /// <summary>
        /// Writes all ten values as strings - the key is created on the first save.
        /// A failure is logged and returns false. True if the key was written.
        /// </summary>
        /// <param name="settings">The (already normalised) settings to save.</param>
        public static bool Save(UserSettings settings)
        {
            if (settings == null)
            {
                return false;
            }
            try
            {
                // CreateSubKey opens the key for writing and creates it when it is missing.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
                {
                    if (key == null)
                    {
                        Log.Write("Settings: HKCU\\" + RegPath + " could not be created - settings not saved");
                        return false;
                    }
                    SetString(key, UserSettings.KeyPointLayer, settings.PointLayer);
                    SetString(key, UserSettings.KeyLineLayer, settings.LineLayer);
                    SetString(key, UserSettings.KeyPointColor,
                        settings.PointColor.ToString(CultureInfo.InvariantCulture));
                    SetString(key, UserSettings.KeyLineColor,
                        settings.LineColor.ToString(CultureInfo.InvariantCulture));
                    SetString(key, UserSettings.KeyTempPointColor,
                        settings.TempPointColor.ToString(CultureInfo.InvariantCulture));
                    SetString(key, UserSettings.KeyTempLineColor,
                        settings.TempLineColor.ToString(CultureInfo.InvariantCulture));
                    SetString(key, UserSettings.KeyTempPointStyle, settings.TempPointStyle);
                    SetString(key, UserSettings.KeyTempLineStyle, settings.TempLineStyle);
                    SetString(key, UserSettings.KeyDefaultMode, settings.Mode);
                    SetString(key, UserSettings.KeyKeepTempGraphics,
                        settings.KeepTempGraphics ? "True" : "False");
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write("Settings: saving to HKCU\\" + RegPath + " failed", ex);
                return false;
            }
        }

        #endregion

        #region Auxiliary Functions

        private static void SetString(RegistryKey key, string name, string value)
        {
            // Every value is stored as REG_SZ; null becomes an empty string, which loads back as
            // the default for layers and modes.
            key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
        }

        #endregion
    }
}
