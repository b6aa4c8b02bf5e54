/*
 * Code-behind for a WPF panel that edits two layer names, four index colours, two
 * temporary-graphics styles, a pick mode and a keep-temporary-graphics flag. ApplySettings pushes
 * a UserSettings object into the controls. TryCollectSettings reads the controls back after
 * validating both layer names, first by syntax and then through the attached IPanelHost. The
 * colours live in fields rather than in controls and change only through the host's colour dialog.
 * Save and both start buttons go through SaveFromUi, so a command is sent only after the current
 * settings were validated and saved. Without a host from Attach, cubes get no preview and saves
 * and starts do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.UI
{
    public partial class MainSettingsPanel : UserControl
    {
        /// <summary>
        /// These fields are the only store of the chosen colours; the buttons show them only as a
        /// background brush. They start at the defaults so they hold a value before ApplySettings
        /// runs.
        /// </summary>
        private short _ptColor = UserSettings.DefaultPointColor;
        private short _lnColor = UserSettings.DefaultLineColor;
        private short _tmpPtColor = UserSettings.DefaultTempPointColor;
        private short _tmpLnColor = UserSettings.DefaultTempLineColor;
        private IPanelHost _host;

        public MainSettingsPanel()
        {
            InitializeComponent();
        }

        public void Attach(IPanelHost host)
        {
            _host = host;
        }

        /// <summary>
        /// A null settings object falls back to the defaults. A mode matching none of the three
        /// named cases checks RbCogoLine. ClearStatus at the end hides any message left from
        /// earlier edits.
        /// </summary>
        public void ApplySettings(UserSettings settings)
        {
            if (settings == null)
            {
                settings = UserSettings.CreateDefault();
            }

            TxtPointLayer.Text = settings.PointLayer;
            TxtLineLayer.Text = settings.LineLayer;

            SelectComboItem(CmbTempPointStyle, settings.TempPointStyle, PickMath.PointStyleCross);
            SelectComboItem(CmbTempLineStyle, settings.TempLineStyle, PickMath.LineStyleDashed);

            _ptColor = settings.PointColor;
            _lnColor = settings.LineColor;
            _tmpPtColor = settings.TempPointColor;
            _tmpLnColor = settings.TempLineColor;
            UpdateCubeColor(BtnPointColor, _ptColor);
            UpdateCubeColor(BtnLineColor, _lnColor);
            UpdateCubeColor(BtnTempPointColor, _tmpPtColor);
            UpdateCubeColor(BtnTempLineColor, _tmpLnColor);

            switch (settings.Mode)
            {
                case PickMath.ModePointLine: RbPointLine.IsChecked = true; break;
                case PickMath.ModeCogo: RbCogo.IsChecked = true; break;
                case PickMath.ModePoint: RbPoint.IsChecked = true; break;
                default: RbCogoLine.IsChecked = true; break;
            }

            ChkKeepTemp.IsChecked = settings.KeepTempGraphics;

            ClearStatus();
        }

        /// <summary>
        /// Tries the value first, then the fallback. If neither matches, it selects the first item,
        /// so a combo that has items never stays without a selection.
        /// </summary>
        private static void SelectComboItem(ComboBox combo, string value, string fallback)
        {
            ComboBoxItem item = FindItem(combo, value) ?? FindItem(combo, fallback);
            if (item != null)
            {
                combo.SelectedItem = item;
            }
            else if (combo.Items.Count > 0)
            {
                combo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The comparison is ordinal and ignores case, so "Dashed" and "dashed" match. Items that
        /// are not ComboBoxItem are skipped, and the first match wins.
        /// </summary>
        private static ComboBoxItem FindItem(ComboBox combo, string value)
        {
            foreach (object candidate in combo.Items)
            {
                ComboBoxItem item = candidate as ComboBoxItem;
                if (item != null && string.Equals(item.Content as string, value, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the fallback when nothing is selected or when the selected item's Content is not
        /// a string.
        /// </summary>
        private static string SelectedText(ComboBox combo, string fallback)
        {
            ComboBoxItem item = combo.SelectedItem as ComboBoxItem;
            return item != null ? (item.Content as string ?? fallback) : fallback;
        }

        /// <summary>
        /// Returns null and sets problem when a layer name fails. The point layer is checked first,
        /// so only its problem is reported when both names are bad. The trimmed names are written
        /// back into the text boxes only after both pass, so a rejected entry stays as typed. The
        /// radio buttons are read in the same order ApplySettings sets them, and RbCogoLine is the
        /// result when none of the other three is checked.
        /// </summary>
        public UserSettings TryCollectSettings(out string problem)
        {
            string pt = (TxtPointLayer.Text ?? string.Empty).Trim();
            string ln = (TxtLineLayer.Text ?? string.Empty).Trim();

            problem = LayerProblem(pt, "Point layer") ?? LayerProblem(ln, "Line layer");
            if (problem != null)
            {
                return null;
            }

            TxtPointLayer.Text = pt;
            TxtLineLayer.Text = ln;

            string mode = RbPointLine.IsChecked == true ? PickMath.ModePointLine
                : RbCogo.IsChecked == true ? PickMath.ModeCogo
                : RbPoint.IsChecked == true ? PickMath.ModePoint
                : PickMath.ModeCogoLine;

            return new UserSettings(
                pt, ln, _ptColor, _lnColor, _tmpPtColor, _tmpLnColor,
                SelectedText(CmbTempPointStyle, PickMath.PointStyleCross),
                SelectedText(CmbTempLineStyle, PickMath.LineStyleDashed),
                mode,
                ChkKeepTemp.IsChecked == true);
        }

        /// <summary>
        /// The local syntax rule is checked first, and the host is asked only when that passes. If
        /// the host throws, the result is a problem message, so a name that cannot be checked is
        /// rejected rather than accepted. Without a host, syntax alone decides.
        /// </summary>
        private string LayerProblem(string name, string label)
        {
            string syntax = PickMath.LayerNameProblem(name);
            if (syntax != null)
            {
                return label + " name " + syntax + ".";
            }
            if (_host == null)
            {
                return null;
            }
            try
            {
                string problem = _host.GetLayerNameProblem(name);
                return problem == null ? null : label + " name: " + problem;
            }
            catch (System.Exception ex)
            {
                LogError("layer name validation", ex);
                return label + " name could not be checked.";
            }
        }

        /// <summary>
        /// The sender decides which field changes; any button other than the first three is taken
        /// as the temporary line colour. A cancelled dialog with no message leaves the status
        /// untouched, while a message from the host is shown as a problem. A picked value outside
        /// the usable range is dropped silently, and the field keeps its old colour.
        /// </summary>
        private void ColorCube_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn == null || _host == null)
                {
                    return;
                }

                bool isPoint = btn == BtnPointColor;
                bool isLine = btn == BtnLineColor;
                bool isTPoint = btn == BtnTempPointColor;
                short current = isPoint ? _ptColor : isLine ? _lnColor : isTPoint ? _tmpPtColor : _tmpLnColor;

                short picked;
                string dialogMessage;
                if (!_host.TryPickAci(current, out picked, out dialogMessage))
                {
                    if (dialogMessage != null)
                    {
                        ShowStatus(dialogMessage, true);
                    }
                    return;
                }
                if (!PickMath.IsUsableAci(picked))
                {
                    return;
                }

                if (isPoint) { _ptColor = picked; }
                else if (isLine) { _lnColor = picked; }
                else if (isTPoint) { _tmpPtColor = picked; }
                else { _tmpLnColor = picked; }

                UpdateCubeColor(btn, picked);
                ClearStatus();
            }
            catch (System.Exception ex)
            {
                LogError("colour cube", ex);
                ShowStatus("The colour could not be changed.", true);
            }
        }

        /// <summary>
        /// Leaves the background unchanged when there is no host or the index cannot be converted,
        /// so a cube can keep showing its previous colour.
        /// </summary>
        private void UpdateCubeColor(Button btn, short aci)
        {
            try
            {
                byte r, g, b;
                if (_host != null && _host.TryGetAciRgb(aci, out r, out g, out b))
                {
                    btn.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(r, g, b));
                }
            }
            catch (System.Exception ex)
            {
                LogError("colour cube preview", ex);
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SaveFromUi())
                {
                    ShowStatus("Settings saved", false);
                }
            }
            catch (System.Exception ex)
            {
                LogError("Save Settings", ex);
                ShowStatus("Settings could not be saved.", true);
            }
        }

        private void BtnSection_Click(object sender, RoutedEventArgs e)
        {
            StartFromUi("GR_S2PL");
        }

        private void BtnProfile_Click(object sender, RoutedEventArgs e)
        {
            StartFromUi("GR_P2PL");
        }

        /// <summary>
        /// Saving comes before the command is sent so the command reads what the panel shows. A
        /// failed save returns here with its status already displayed.
        /// </summary>
        private void StartFromUi(string command)
        {
            try
            {
                if (!SaveFromUi())
                {
                    return;
                }
                if (_host == null)
                {
                    return;
                }

                string problem = _host.StartCommand(command);
                if (problem != null)
                {
                    ShowStatus(problem, true);
                }
                else
                {
                    ClearStatus();
                }
            }
            catch (System.Exception ex)
            {
                LogError(command + " button", ex);
                ShowStatus("The command could not be started.", true);
            }
        }

        /// <summary>
        /// Reports its own problems in the status line and returns false; callers only add a status
        /// on success. A missing host returns false without showing any message.
        /// </summary>
        private bool SaveFromUi()
        {
            string problem;
            UserSettings settings = TryCollectSettings(out problem);
            if (settings == null)
            {
                ShowStatus(problem ?? "The settings are not valid.", true);
                return false;
            }
            if (_host == null)
            {
                return false;
            }
            if (!_host.SaveSettings(settings))
            {
                ShowStatus("Settings could not be saved (see %TEMP%\\View2Plan.log).", true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns empty whenever the status line is collapsed, even if the TextBlock still holds
        /// text.
        /// </summary>
        public string StatusText
        {
            get { return TxtStatus.Visibility == Visibility.Visible ? (TxtStatus.Text ?? string.Empty) : string.Empty; }
        }

        /// <summary>
        /// Problems use the TextPrimary resource in semibold, other messages use TextSecondary.
        /// SetResourceReference keeps the foreground in step with later changes to that resource.
        /// </summary>
        private void ShowStatus(string text, bool isProblem)
        {
            TxtStatus.Text = text;
            TxtStatus.SetResourceReference(TextBlock.ForegroundProperty,
                isProblem ? "TextPrimary" : "TextSecondary");
            TxtStatus.FontWeight = isProblem ? FontWeights.SemiBold : FontWeights.Normal;
            TxtStatus.Visibility = Visibility.Visible;
        }

        private void ClearStatus()
        {
            TxtStatus.Text = string.Empty;
            TxtStatus.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Forwards to the host's logger. If the host logger throws, this writes straight to Log
        /// with that failure's message, so the original exception is still recorded. Without a host
        /// nothing is logged.
        /// </summary>
        private void LogError(string context, System.Exception ex)
        {
            try
            {
                if (_host != null)
                {
                    _host.LogError("Settings panel: " + context, ex);
                }
            }
            catch (System.Exception logEx)
            {
                Log.Write("Settings panel: " + context + " (host logger failed: " + logEx.Message + ")", ex);
            }
        }
    }
}
