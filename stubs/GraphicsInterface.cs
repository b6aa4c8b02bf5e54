// Stand-in of the host's Autodesk.AutoCAD.GraphicsInterface API: only what the plug-in uses.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>Anything that can be drawn.</summary>
    public abstract class Drawable : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public enum TransientDrawingMode
    {
        DirectShortTerm
    }

    /// <summary>Keeps the list of temporary graphics on screen, which are not in any drawing.</summary>
    public sealed class TransientManager
    {
        private readonly List<Drawable> _shown = new List<Drawable>();

        public static TransientManager CurrentTransientManager { get; } = new TransientManager();

        /// <summary>What is on screen now, in the order it was added.</summary>
        public IReadOnlyList<Drawable> Shown => _shown;

        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewports)
        {
            if (drawable == null || _shown.Contains(drawable) || drawable.IsDisposed)
            {
                return false;
            }
            _shown.Add(drawable);
            return true;
        }

        public bool EraseTransient(Drawable drawable, IntegerCollection viewports) => _shown.Remove(drawable);
    }
}
