using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Sect_Prof_On_Plan.UI
{
    /// <summary>
    /// Adds a "Plan Projection" panel with buttons that start the palette, Section → Plan,
    /// Profile → Plan and Help & About.
    ///
    /// The panel is placed on the ribbon's Add-ins tab when one is found. The Add-ins tab is never
    /// created. When no Add-ins tab shows up after a few idle retries, the panel is placed on an own
    /// "View2Plan" fallback tab instead.
    ///
    /// Placement runs on Idle and is re-triggered by workspace switches (WSCURRENT) and by changes of
    /// the ribbon's tab collection and of the panel collection of the tab holding the panel.
    /// </summary>
    internal static class View2PlanRibbon
    {
        private static void LogFailure(string context, Exception ex)
        {
            // Only the first failure is logged, so an event handler that keeps failing cannot
            // flood the log; every later failure is swallowed without a trace.
            if (_failureLogged) return;
            _failureLogged = true;
            Core.Log.Write(context + " (first ribbon failure this session; later ones are not logged)", ex);
        }


        private const string FallbackTabTitle = "View2Plan";
        private const string PanelTitle  = "Plan Projection";
        // Id of the row container of the stacked small buttons.
        private const string RowPanelId  = "GALTERIO_VIEW2PLAN_ROWS";

        private static bool _attached;
        private static bool _idleRebuildPending;

        // Resolved once: bin\..\Resources\help.html next to the loaded DLL. Not found when NETLOADed
        // from bin\ itself - tooltips then have no F1, Help & About does nothing (logged once).
        private static string _helpFile;
        private static bool _helpFileResolved;

        private static bool _announced; // command-line hint printed once
        private static bool _failureLogged; // first caught ribbon failure per session
        private static bool _fallbackLogged; // tab list of the fallback-path diagnostic
        private static int _addinsAttempts; // idle retries looking for the Add-ins tab

        // CollectionChanged watch: the ribbon's tab collection and the panel collection of the tab
        // holding our panel. Re-pointed after every rebuild, so it holds at most one subscription
        // per collection, on the current objects.
        private static RibbonTabCollection _watchedTabs;
        private static RibbonTab _watchedTab;
        private static bool _watchDisabled;

        // Set by the collection callbacks (which only schedule an idle rebuild, they never place
        // anything); resets the retry budget on the next placement pass.
        private static bool _ribbonChanged;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Attach()
        {
            try
            {
                if (_attached) return;
                _attached = true;

                ScheduleIdleRebuild("startup-idle");

                // The ribbon may not exist yet: wait for it to be initialized.
                if (ComponentManager.Ribbon == null)
                    ComponentManager.ItemInitialized += OnItemInitialized;

                // WSCURRENT fires on every workspace switch - the panel is placed again afterwards.
                Application.SystemVariableChanged += OnSystemVariableChanged;
            }
            catch (Exception ex) { LogFailure("Ribbon.Attach failed", ex); }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Detach()
        {
            try
            {
                ComponentManager.ItemInitialized -= OnItemInitialized;
                Application.SystemVariableChanged -= OnSystemVariableChanged;
                Application.Idle -= OnIdleRebuild;
                _idleRebuildPending = false;
                _attached = false;
                UnwatchAll();

                var ribbon = ComponentManager.Ribbon;
                if (ribbon != null)
                {
                    RemoveOurPanels(ribbon);
                    RemoveFallbackTabs(ribbon);
                }
            }
            catch (Exception ex) { LogFailure("Ribbon.Detach failed", ex); }
        }


        // ---- placement ----

        /// <summary>Registers exactly one Idle handler and lets it rebuild once - first
        /// scheduler of the pending flag wins, the handler clears it before rebuilding.</summary>
        private static void ScheduleIdleRebuild(string source)
        {
            try
            {
                // While a pass is pending, later triggers are ignored and only the first source
                // name is kept for the log.
                if (_idleRebuildPending) return;
                _idleRebuildPending = true;
                _pendingIdleSource = source;
                Application.Idle += OnIdleRebuild;
            }
            catch (Exception ex) { LogFailure("Ribbon.ScheduleIdleRebuild('" + source + "') failed", ex); }
        }

        private static void OnItemInitialized(object sender, RibbonItemEventArgs e)
        {
            try
            {
                // ItemInitialized can fire for items before the ribbon exists; the handler stays
                // subscribed until the ribbon can be read.
                if (ComponentManager.Ribbon == null) return;
                ComponentManager.ItemInitialized -= OnItemInitialized;
                ScheduleIdleRebuild("item-initialized");
            }
            catch (Exception ex) { LogFailure("Ribbon.OnItemInitialized failed", ex); }
        }

        private static void OnSystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
        {
            try
            {
                if (!string.Equals(e.Name, "WSCURRENT", StringComparison.OrdinalIgnoreCase)) return;

                // A new workspace activation gets its own retry budget.
                _addinsAttempts = 0;
                ScheduleIdleRebuild("workspace-switch");
            }
            catch (Exception ex) { LogFailure("Ribbon.OnSystemVariableChanged failed", ex); }
        }

        private static void OnIdleRebuild(object sender, EventArgs e)
        {
            try
            {
                // The handler unregisters itself and clears the pending flag before the rebuild,
                // so anything the rebuild schedules registers a fresh handler instead of being
                // dropped.
                Application.Idle -= OnIdleRebuild;
                _idleRebuildPending = false;
                EnsureRibbon(_pendingIdleSource);
            }
            catch (Exception ex) { LogFailure("Ribbon.OnIdleRebuild failed", ex); }
        }

        /// <summary>Panel on Add-ins if the tab exists, otherwise the own fallback; afterwards the
        /// collection watch is re-pointed.</summary>
        private static void EnsureRibbon(string buildPath)
        {
            try
            {
                var ribbon = ComponentManager.Ribbon;
                if (ribbon == null) return;

                // One-shot flag: cleared before the work, so a rebuild triggered by this very pass
                // schedules a fresh pass.
                bool ribbonChanged = _ribbonChanged;
                // Cleared before Place runs, so collection events raised by Place itself set the
                // flag again for the pass they schedule.
                _ribbonChanged = false;
                try
                {
                    Place(ribbon, ribbonChanged);
                }
                finally
                {
                    // The watch is re-pointed even when Place throws, so the subscriptions follow
                    // whatever the ribbon holds after a partial change.
                    UpdateWatch(ribbon);
                }
            }
            catch (Exception ex) { LogFailure("Ribbon.EnsureRibbon(path=" + buildPath + ") failed", ex); }
        }

        private static void Place(RibbonControl ribbon, bool ribbonChanged)
        {
            var addinsTab = FindAddinsTab(ribbon);
            var holder = FindTabHoldingPanel(ribbon);

            if (addinsTab != null)
            {
                _addinsAttempts = 0;

                // Already on the Add-ins tab: only the fallback tabs are removed.
                if (holder != null && ReferenceEquals(holder, addinsTab))
                {
                    // Leftover fallback tabs are removed even when the panel is already in place,
                    // because one may remain from an earlier pass that ran before the Add-ins tab
                    // appeared.
                    RemoveFallbackTabs(ribbon);
                    return;
                }

                // The panel is built before anything is removed, so an exception in BuildPanel
                // leaves the old panel in place rather than leaving the ribbon with no panel at
                // all.
                var panel = BuildPanel(); // brand-new object, never placed before
                RemoveOurPanels(ribbon);
                RemoveFallbackTabs(ribbon);
                addinsTab.Panels.Add(panel);
                AnnounceOnce(onAddinsTab: true);
                return;
            }

            // Our panel is on some tab but Add-ins is not - do not build a second panel.
            if (holder != null)
                return;

            // A tab or panel change since the last pass may be the Add-ins tab arriving late, so
            // the five-pass budget starts over instead of building the fallback tab too early.
            if (ribbonChanged) _addinsAttempts = 0;

            // No Add-ins tab (yet): retry on the next idle, up to five times, before the own tab is built.
            if (_addinsAttempts < Core.RibbonPlacement.MaxAddinsAttempts)
            {
                _addinsAttempts++;
                ScheduleIdleRebuild("addins-retry-" + _addinsAttempts);
                return;
            }

            LogFallbackOnce(ribbon);
            var fallbackPanel = BuildPanel();
            // Any earlier fallback tab is removed first, so at most one tab with this id ever
            // exists on the ribbon.
            RemoveFallbackTabs(ribbon);
            var tab = new RibbonTab { Title = FallbackTabTitle, Id = Core.RibbonPlacement.FallbackTabId };
            tab.Panels.Add(fallbackPanel);
            // Adding the tab raises OnTabsChanged, which schedules one more pass; that pass finds
            // the panel in its holder and returns without changing anything.
            ribbon.Tabs.Add(tab);
            AnnounceOnce(onAddinsTab: false);
        }

        /// <summary>After a rebuild: subscribe to exactly the collections that may change.</summary>
        private static void UpdateWatch(RibbonControl ribbon)
        {
            if (_watchDisabled) return;
            try { WatchCore(ribbon, FindTabHoldingPanel(ribbon)); }
            catch (Exception ex)
            {
                // Disabled for the rest of the session; from then on only workspace switches and
                // the startup path trigger placement.
                _watchDisabled = true; // de-register dead watches before going silent
                LogFailure("Ribbon: rebuild watch unavailable - the panel is re-placed only after a workspace switch", ex);
                UnwatchAll();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void WatchCore(RibbonControl ribbon, RibbonTab holder)
        {
            var tabs = ribbon.Tabs;
            if (!ReferenceEquals(_watchedTabs, tabs))
            {
                // New tab collection: unsubscribe from the old one, then subscribe once to the new one.
                if (_watchedTabs != null)
                    _watchedTabs.CollectionChanged -= OnTabsChanged;
                _watchedTabs = null;
                // Removing the handler before adding it guards against a double subscription if
                // this collection was subscribed on some other path.
                tabs.CollectionChanged -= OnTabsChanged; // idempotent
                tabs.CollectionChanged += OnTabsChanged;
                _watchedTabs = tabs;
            }
            if (!ReferenceEquals(_watchedTab, holder))
            {
                // The panel moved to another tab (or is gone): unsubscribe from the old holder and
                // watch the current one, if any.
                if (_watchedTab != null)
                    _watchedTab.Panels.CollectionChanged -= OnPanelsChanged;
                _watchedTab = null;
                if (holder != null)
                {
                    // The same remove-then-add pattern applies here, so each panel collection
                    // holds at most one OnPanelsChanged handler.
                    holder.Panels.CollectionChanged -= OnPanelsChanged; // idempotent
                    holder.Panels.CollectionChanged += OnPanelsChanged;
                    _watchedTab = holder;
                }
            }
        }

        /// <summary>De-registers every subscription (detach and watch-failure paths).</summary>
        private static void UnwatchAll()
        {
            try { UnwatchCore(); } catch (Exception ex) { LogFailure("Ribbon: removing the rebuild watch failed", ex); }
            _watchedTabs = null;
            _watchedTab = null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void UnwatchCore()
        {
            if (_watchedTabs != null)
                _watchedTabs.CollectionChanged -= OnTabsChanged;
            if (_watchedTab != null)
                _watchedTab.Panels.CollectionChanged -= OnPanelsChanged;
        }

        private static void OnTabsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                _ribbonChanged = true;
                ScheduleIdleRebuild("tabs-changed");
            }
            catch (Exception ex) { LogFailure("Ribbon.OnTabsChanged failed", ex); }
        }

        private static void OnPanelsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                _ribbonChanged = true;
                ScheduleIdleRebuild("panels-changed");
            }
            catch (Exception ex) { LogFailure("Ribbon.OnPanelsChanged failed", ex); }
        }


        /// <summary>The tab the panel must land on: best scored candidate from
        /// RibbonPlacement. Never creates a tab and never targets our own fallback tab.</summary>
        private static RibbonTab FindAddinsTab(RibbonControl ribbon)
        {
            RibbonTab best = null;
            int bestScore = int.MaxValue;

            foreach (RibbonTab tab in ribbon.Tabs)
            {
                if (tab == null) continue;
                // Our own fallback tab is skipped so a high rank can never send the panel back
                // onto it.
                if (string.Equals(tab.Id, Core.RibbonPlacement.FallbackTabId, StringComparison.OrdinalIgnoreCase)) continue;

                int rank = Core.RibbonPlacement.AddinsTabRank(tab.Id, tab.Title, tab.Name);
                // A rank of zero or less means the tab does not count as an Add-ins tab at all.
                if (rank <= 0) continue;

                // Lowest score wins; on equal scores the earlier tab stays.
                int score = Core.RibbonPlacement.AddinsTabScore(rank, tab.IsVisible);
                if (score < bestScore)
                {
                    best = tab;
                    bestScore = score;
                }
            }
            return best;
        }

        private static RibbonTab FindTabHoldingPanel(RibbonControl ribbon)
        {
            foreach (RibbonTab tab in ribbon.Tabs)
                if (tab != null)
                    foreach (RibbonPanel panel in tab.Panels)
                        if (IsOurPanel(panel)) return tab;
            return null;
        }

        private static bool IsOurPanel(RibbonPanel panel)
        {
            // Panels are recognised by their source id, not by reference, so a panel built by an
            // earlier pass is still found.
            var source = panel?.Source;
            return source != null && string.Equals(source.Id, Core.RibbonPlacement.PanelId, StringComparison.Ordinal);
        }

        /// <summary>Removes every panel carrying our source from every tab except
        /// <paramref name="keepOn"/>.</summary>
        private static void RemoveOurPanels(RibbonControl ribbon, RibbonTab keepOn = null)
        {
            // The tab list is copied, and doomed panels are gathered first, because removing items
            // while enumerating a live collection would throw.
            foreach (var tab in new System.Collections.Generic.List<RibbonTab>(ribbon.Tabs))
            {
                if (tab == null || ReferenceEquals(tab, keepOn)) continue;
                var doomed = new System.Collections.Generic.List<RibbonPanel>();
                foreach (RibbonPanel panel in tab.Panels)
                    if (IsOurPanel(panel)) doomed.Add(panel);
                foreach (var panel in doomed) tab.Panels.Remove(panel);
            }
        }

        private static void RemoveFallbackTabs(RibbonControl ribbon)
        {
            var doomed = new System.Collections.Generic.List<RibbonTab>();
            foreach (RibbonTab tab in ribbon.Tabs)
                if (tab != null && string.Equals(tab.Id, Core.RibbonPlacement.FallbackTabId, StringComparison.Ordinal)) doomed.Add(tab);
            foreach (var tab in doomed) ribbon.Tabs.Remove(tab);
        }

        /// <summary>Once per session, when the fallback tab is built: logs the full tab list, so a
        /// report shows which id/title the tabs actually had.</summary>
        private static void LogFallbackOnce(RibbonControl ribbon)
        {
            if (_fallbackLogged) return;
            _fallbackLogged = true;
            try
            {
                var list = new System.Text.StringBuilder();
                foreach (RibbonTab tab in ribbon.Tabs)
                {
                    if (tab == null) continue;
                    if (list.Length > 0) list.Append("; ");
                    list.Append("Id='").Append(tab.Id).Append("' Title='").Append(tab.Title).Append('\'');
                }
                Core.Log.Write("Ribbon: no Add-ins tab found after " + Core.RibbonPlacement.MaxAddinsAttempts + " attempts - panel placed on the own 'View2Plan' tab. Tabs present: " + list);
            }
            catch (Exception ex) { Core.Log.Write("Ribbon: no Add-ins tab found - panel placed on the own 'View2Plan' tab (tab list unreadable)", ex); }
        }

        // ---- panel and buttons ----

        private static RibbonPanel BuildPanel()
        {
            var source = new RibbonPanelSource { Title = PanelTitle, Id = Core.RibbonPlacement.PanelId };

            source.Items.Add(CreateButton("View2Plan",        "GALTERIO_V2P_BTN_SPPMAPPER", RibbonIcons.KeyView2Plan, ToolKey.View2Plan,      large: true,  onClick: () => SendCommand("SPPMAPPER")));
            // Three small buttons stacked in rows.
            var sectionToPlan = CreateButton("Section → Plan", "GALTERIO_V2P_BTN_S2PL", RibbonIcons.KeySectionToPlan, ToolKey.SectionToPlan, large: false, onClick: () => SendCommand("GR_S2PL"));
            var profileToPlan = CreateButton("Profile → Plan",       "GALTERIO_V2P_BTN_P2PL", RibbonIcons.KeyProfileToPlan, ToolKey.ProfileToPlan, large: false, onClick: () => SendCommand("GR_P2PL"));
            var helpAbout     = CreateButton("Help & About",         "GALTERIO_V2P_BTN_HELP", RibbonIcons.KeyHelp,          ToolKey.HelpAbout,     large: false, onClick: OpenHelpFile);

            foreach (var item in CreateSmallButtonStack(sectionToPlan, profileToPlan, helpAbout))
                source.Items.Add(item);

            return new RibbonPanel { Source = source };
        }

        /// <summary>Stacks the small buttons one per row in a RibbonRowPanel, separated by
        /// RibbonRowBreak. If building the row panel fails, the buttons are returned unstacked.</summary>
        private static RibbonItem[] CreateSmallButtonStack(params RibbonButton[] buttons)
        {
            try
            {
                // The row panel is returned as a single item; when building it fails, the three
                // buttons are returned instead and each lands in the panel as its own item.
                return new RibbonItem[] { BuildRowPanel(buttons) };
            }
            catch (Exception ex)
            {
                LogFailure("Ribbon: small-button stack failed - buttons added unstacked", ex);
                return buttons;
            }
        }

        /// <summary>Builds the stacking row container.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static RibbonRowPanel BuildRowPanel(RibbonButton[] buttons)
        {
            var rows = new RibbonRowPanel { Id = RowPanelId };
            for (int i = 0; i < buttons.Length; i++)
            {
                // A row break goes between buttons only, so three buttons become three rows with
                // no empty row at the end.
                if (i > 0) rows.Items.Add(new RibbonRowBreak());
                rows.Items.Add(buttons[i]);
            }
            return rows;
        }

        private static RibbonButton CreateButton(string text, string id, string iconKey, ToolKey tool, bool large, Action onClick)
        {
            var button = new RibbonButton
            {
                Id = id,
                Name = text,
                Text = text,
                ShowText = true,
                ShowImage = true,
                Size = large ? RibbonItemSize.Large : RibbonItemSize.Standard,
                Orientation = large ? Orientation.Vertical : Orientation.Horizontal,
                CommandHandler = new RibbonActionCommand(onClick)
            };
            try
            {
                // If an icon fails to load, the button is kept and shows only its text.
                SetImages(button, iconKey);
            }
            catch (Exception ex) { LogFailure("Ribbon: icon '" + iconKey + "' failed - text-only button", ex); }
            AttachToolTip(button, tool);
            return button;
        }

        /// <summary>Assigns the large and small icon.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetImages(RibbonButton button, string iconKey)
        {
            button.LargeImage = RibbonIcons.CreateLarge(iconKey);
            button.Image = RibbonIcons.CreateSmall(iconKey);
        }


        private enum ToolKey { View2Plan, SectionToPlan, ProfileToPlan, HelpAbout }

        /// <summary>Tooltip content per button, with the command and the help-page anchor.</summary>
        private static void ToolInfo(ToolKey key, out string title, out string content, out string command, out string anchor)
        {
            switch (key)
            {
                case ToolKey.SectionToPlan:
                    title = "Section → Plan";
                    content = "Pick points in a Section View and create them at their true position in plan, with the picked elevation.";
                    command = "GR_S2PL"; anchor = "GR_S2PL"; break;
                case ToolKey.ProfileToPlan:
                    title = "Profile → Plan";
                    content = "Pick points in a Profile View and create them on the alignment in plan, at the picked station and elevation.";
                    command = "GR_P2PL"; anchor = "GR_P2PL"; break;
                case ToolKey.HelpAbout:
                    title = "Help & About";
                    content = "Opens the View2Plan help page: how to use it, what is new, and who made it.";
                    command = null; anchor = "about"; break;
                default:
                    title = "View2Plan";
                    content = "Opens the View2Plan palette: layers, colours, temporary graphics and output mode, with buttons to start picking.";
                    command = "SPPMAPPER"; anchor = "SPPMAPPER"; break;
            }
        }

        private static void AttachToolTip(RibbonButton button, ToolKey key)
        {
            ToolInfo(key, out var title, out var content, out var command, out var anchor);
            RibbonToolTip tip = null;
            try
            {
                tip = BuildToolTip(title, content, command);
            }
            catch (Exception ex) { LogFailure("Ribbon: tooltip of '" + title + "' failed - plain tooltip", ex); }

            if (tip != null)
            {
                // F1 → help.html at this button's anchor.
                try
                {
                    AttachF1Help(tip, anchor);
                }
                catch (Exception ex) { LogFailure("Ribbon: F1 help of '" + title + "' failed", ex); }
            }
            try
            {
                // When the rich tooltip could not be built, the plain content string is used as
                // the tooltip instead.
                button.ToolTip = tip != null ? tip : content;
            }
            catch (Exception ex) { LogFailure("Ribbon: tooltip assignment of '" + title + "' failed", ex); }
        }

        /// <summary>Builds the rich tooltip; the command name is appended to the content.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static RibbonToolTip BuildToolTip(string title, string content, string command)
        {
            var tip = new RibbonToolTip
            {
                Title = title,
                Content = command == null ? content : content + "\n\nCommand: " + command
            };
            // Help & About has no command, so its tooltip carries no command name.
            if (command != null) tip.Command = command;
            return tip;
        }

        /// <summary>Enables F1 help on the tooltip when the help file exists, otherwise disables it.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AttachF1Help(RibbonToolTip tip, string anchor)
        {
            Uri helpUri = GetHelpUri(anchor);
            if (helpUri != null)
            {
                tip.IsHelpEnabled = true;
                tip.HelpSource = helpUri;
            }
            else
            {
                tip.IsHelpEnabled = false;
            }
        }

        /// <summary>The help file URI for one anchor; null when the help file is missing.</summary>
        private static Uri GetHelpUri(string anchor)
        {
            try
            {
                string helpFile = ResolveHelpFile();
                if (helpFile == null) return null;
                return Core.RibbonPlacement.HelpUri(helpFile, anchor);
            }
            catch (Exception ex) { LogFailure("Ribbon: help URI for '" + anchor + "' failed", ex); }
            return null;
        }

        private static void AnnounceOnce(bool onAddinsTab)
        {
            if (_announced) return;
            _announced = true;
            try
            {
                var ed = Application.DocumentManager.MdiActiveDocument?.Editor;
                if (ed != null)
                    ed.WriteMessage(onAddinsTab
                        ? "\nView2Plan loaded - type SPPMAPPER or use the Plan Projection panel on the Add-ins tab.\n"
                        : "\nView2Plan loaded - type SPPMAPPER or use the Plan Projection panel on the View2Plan tab.\n");
            }
            catch (Exception ex) { LogFailure("Ribbon: load message failed", ex); }
        }

        /// <summary>Sends a ribbon command to the active document, prefixed so that any running
        /// command is cancelled first.</summary>
        private static void SendCommand(string command)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null) return;
                // The last argument echoes the command text on the command line; the cancel prefix
                // ends any running command before this one starts.
                doc.SendStringToExecute(Sect_Prof_On_Plan.Core.PickMath.CancelPrefixedCommand(command), true, false, true);
            }
            catch (System.Exception ex) { Core.Log.Write("Ribbon: sending '" + command + "' failed", ex); }
        }

        private static string _pendingIdleSource = "idle";

        private static string ResolveHelpFile()
        {
            try
            {
                if (!_helpFileResolved)
                {
                    // The flag is set before the lookup, so a missing file is searched for and
                    // logged only once per session, and never rechecked.
                    _helpFileResolved = true;
                    string dll = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    if (!string.IsNullOrEmpty(dll))
                    {
                        // Example: a DLL in ...\bin resolves to ...\Resources\help.html, which
                        // sits beside bin rather than inside it.
                        string candidate = System.IO.Path.GetFullPath(System.IO.Path.Combine(dll, "..", "Resources", "help.html"));
                        if (System.IO.File.Exists(candidate)) _helpFile = candidate;
                        else Core.Log.Write("Help file not found at '" + candidate + "' - tooltips without F1, Help & About does nothing (expected when NETLOADing from bin\\)");
                    }
                }
                return _helpFile;
            }
            catch (System.Exception ex) { Core.Log.Write("Ribbon: resolving help.html failed", ex); return null; }
        }

        private static void OpenHelpFile()
        {
            try
            {
                string helpFile = ResolveHelpFile();
                if (helpFile == null) return;
                // UseShellExecute is required on .NET 8 to open a document with its default
                // program; without it, Process.Start tries to run the html file as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(helpFile) { UseShellExecute = true });
            }
            catch (System.Exception ex) { Core.Log.Write("Ribbon: opening help.html failed", ex); }
        }

        /// <summary>Command handler of a ribbon button: runs the action under its own try/catch so a
        /// failing tool is only logged.</summary>
        private sealed class RibbonActionCommand : System.Windows.Input.ICommand
        {
            private readonly Action _action;
            public RibbonActionCommand(Action action) { _action = action; }
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            /// <summary>
            /// Exceptions from the action are logged here so they never propagate into the ribbon's
            /// command dispatch.
            /// </summary>
            public void Execute(object parameter)
            {
                try { _action(); }
                catch (Exception ex) { Core.Log.Write("Ribbon button failed", ex); }
            }
        }
    }
}
