using System;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.UI
{
    /// <summary>
    /// Narrow contract for host-owned colour and layer state, so the control
    /// keeps no AutoCAD dependency and each presentational rule remains testable.
    /// </summary>
    public interface IPanelHost
    {
        /// <summary>AutoCAD's RGB colour for an ACI, if available.</summary>
        /// <param name="aci">The colour index to resolve.</param>
        /// <param name="r">The red channel.</param>
        /// <param name="g">The green channel.</param>
        /// <param name="b">The blue channel.</param>
        bool TryGetAciRgb(short aci, out byte r, out byte g, out byte b);

        /// <summary>Runs AutoCAD's ACI picker and returns its normalised value.</summary>
        /// <param name="current">The colour index shown before the picker opens.</param>
        /// <param name="picked">The value returned by AutoCAD.</param>
        /// <param name="message">A concise technical outcome when picking fails.</param>
        bool TryPickAci(short current, out short picked, out string message);

        /// <summary>A concise layer-use problem, or null when the name is acceptable.</summary>
        /// <param name="name">The candidate layer name.</param>
        string GetLayerNameProblem(string name);

        /// <summary>Commits complete settings.</summary>
        /// <param name="settings">The complete candidate state.</param>
        bool SaveSettings(UserSettings settings);

        /// <summary>Starts a View2Plan command through the host.</summary>
        /// <param name="commandName">The command name.</param>
        string StartCommand(string commandName);

        /// <summary>Writes one technical log entry for a host failure.</summary>
        /// <param name="context">The failing action context.</param>
        /// <param name="ex">The host exception.</param>
        void LogError(string context, Exception ex);
    }
}
