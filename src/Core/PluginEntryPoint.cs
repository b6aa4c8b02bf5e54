using System;
using Autodesk.AutoCAD.Runtime;
using Sect_Prof_On_Plan.Services;

namespace Sect_Prof_On_Plan.Core
{
    /// <summary>
    /// Plugin entry: attaches the View2Plan ribbon when the plugin is loaded and
    /// detaches it again, together with any kept temporary graphics, on shutdown.
    /// </summary>
    public class PluginEntryPoint : IExtensionApplication
    {
        #region Constants and Data

        /// <summary>
        /// True only after the ribbon was attached successfully in Initialize;
        /// read in Terminate.
        /// </summary>
        private static bool _ribbonAttached;

        #endregion

        #region Public Methods

        /// <summary>Attaches the ribbon.</summary>
        public void Initialize()
        {
            try
            {
                StartRibbon();
                // The flag is set only after Attach returns, so Terminate never detaches a ribbon
                // that failed to attach.
                _ribbonAttached = true;
            }
            catch (Exception ex)
            {
                // A failing ribbon attach (e.g. a host without a ribbon) must not
                // stop the plugin: the commands still work, without a ribbon.
                Log.Write("Initialize: ribbon not available in this process - View2Plan runs without a ribbon", ex);
            }
        }

        /// <summary>
        /// Releases kept temporary graphics and, if it was attached, detaches the
        /// ribbon. A failure of either step is logged and never stops the shutdown.
        /// </summary>
        public void Terminate()
        {
            // The transient graphics must leave AutoCAD with the plugin,
            // independent of whether the ribbon detach below succeeds or throws.
            try
            {
                // Transients are released first and in their own try, so a ribbon failure cannot
                // leave them on screen.
                ReleaseTransients();
            }
            catch (Exception ex)
            {
                Log.Write("Terminate: releasing kept transients failed", ex);
            }
            // Without a successful attach there is nothing to detach, and Detach is not called.
            if (!_ribbonAttached)
            {
                return;
            }
            try
            {
                StopRibbon();
            }
            catch (Exception ex)
            {
                Log.Write("Terminate: ribbon detach failed", ex);
            }
        }

        #endregion

        #region Auxiliary Functions

        /// <summary>
        /// NoInlining keeps the ribbon types out of Initialize's own JIT compilation, so a host
        /// without ribbon assemblies fails inside the try instead of before it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void StartRibbon()
        {
            UI.View2PlanRibbon.Attach();
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void StopRibbon()
        {
            UI.View2PlanRibbon.Detach();
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ReleaseTransients()
        {
            TransientKeeper.ReleaseAll();
        }

        #endregion
    }
}
