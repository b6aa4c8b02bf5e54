// Stand-in of the host's ribbon API (Autodesk.Windows): only what the plug-in uses. The ribbon is
// an object tree whose collections raise CollectionChanged; nothing is drawn. A host without a
// ribbon leaves ComponentManager.Ribbon null.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>The host's ribbon; null where the host has none.</summary>
        public static RibbonControl Ribbon { get; set; }

        /// <summary>Never raised here: this stand-in has no ribbon to initialize.</summary>
        public static event EventHandler<RibbonItemEventArgs> ItemInitialized { add { } remove { } }
    }

    public sealed class RibbonItemEventArgs : EventArgs
    {
    }

    public sealed class RibbonControl
    {
        public RibbonTabCollection Tabs { get; } = new RibbonTabCollection();
    }

    public sealed class RibbonTabCollection : ObservableCollection<RibbonTab>
    {
    }

    public sealed class RibbonPanelCollection : ObservableCollection<RibbonPanel>
    {
    }

    public sealed class RibbonItemCollection : ObservableCollection<RibbonItem>
    {
    }

    public sealed class RibbonTab
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Name { get; set; }

        public bool IsVisible { get; set; } = true;

        public RibbonPanelCollection Panels { get; } = new RibbonPanelCollection();
    }

    public sealed class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public sealed class RibbonPanelSource
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public enum RibbonItemSize
    {
        Standard,
        Large
    }

    public class RibbonItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Text { get; set; }

        public bool ShowText { get; set; }

        public bool ShowImage { get; set; }

        public RibbonItemSize Size { get; set; }

        public object ToolTip { get; set; }

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }
    }

    public sealed class RibbonButton : RibbonItem
    {
        public Orientation Orientation { get; set; }

        public ICommand CommandHandler { get; set; }
    }

    /// <summary>Items in rows, a RibbonRowBreak between rows.</summary>
    public sealed class RibbonRowPanel : RibbonItem
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public sealed class RibbonRowBreak : RibbonItem
    {
    }

    public sealed class RibbonToolTip
    {
        public string Title { get; set; }

        public object Content { get; set; }

        public string Command { get; set; }

        public bool IsHelpEnabled { get; set; }

        public Uri HelpSource { get; set; }
    }
}
