// Stand-in of the host's Autodesk.AutoCAD.Windows API: only what the plug-in uses. Nothing is shown;
// the colour dialog asks for an index colour on the console.
using System;
using Size = System.Drawing.Size;
using System.Globalization;
using Autodesk.AutoCAD.Colors;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>A host window.</summary>
    public class Window : IDisposable
    {
        public bool Visible { get; set; }

        public Size MinimumSize { get; set; }

        public void Dispose()
        {
        }
    }

    [Flags]
    public enum PaletteSetStyles
    {
        ShowPropertiesMenu = 1,
        ShowAutoHideButton = 2,
        ShowCloseButton = 4
    }

    /// <summary>A dockable window holding named palettes.</summary>
    public sealed class PaletteSet : Window
    {
        public PaletteSet(string name, Guid id)
        {
        }

        public PaletteSetStyles Style { get; set; }

        public void AddVisual(string name, System.Windows.UIElement visual)
        {
            if (visual == null)
            {
                throw new ArgumentNullException(nameof(visual));
            }
        }
    }

    /// <summary>The colour picker: reads an index colour from standard input.</summary>
    public sealed class ColorDialog
    {
        public enum ColorTabs
        {
            ACITab = 1
        }

        public Color Color { get; set; }

        public bool IncludeByBlockByLayer { get; set; } = true;

        public void SetDialogTabs(ColorTabs tabs)
        {
        }

        public DialogResult ShowDialog()
        {
            Console.Out.Write("\nIndex color <" + (Color == null ? 7 : Color.ColorIndex) + ">: ");
            string line = Console.In.ReadLine()?.Trim();
            int lowest = IncludeByBlockByLayer ? 0 : 1;
            int highest = IncludeByBlockByLayer ? 256 : 255;
            if (string.IsNullOrEmpty(line)
                || !short.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out short index)
                || index < lowest || index > highest)
            {
                return DialogResult.Cancel;
            }
            Color = Color.FromColorIndex(ColorMethod.ByAci, index);
            return DialogResult.OK;
        }
    }
}
