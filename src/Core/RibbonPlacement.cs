using System;

namespace Sect_Prof_On_Plan.Core
{
    /// <summary>
    /// Pure decisions for where the View2Plan ribbon belongs, separated from the
    /// AutoCAD ribbon objects so the ranking, visibility scoring and help URI can be
    /// unit tested without AutoCAD.
    /// </summary>
    public static class RibbonPlacement
    {
        #region Constants and Data

        /// <summary>Stable UID of the View2Plan panel.</summary>
        public const string PanelId = "GALTERIO_VIEW2PLAN_PANEL";

        /// <summary>Fallback UID used only when AutoCAD exposes no Add-ins tab at all.</summary>
        public const string FallbackTabId = "GALTERIO_VIEW2PLAN_TAB";

        /// <summary>
        /// Bounded retry budget for the ribbon hook.
        /// </summary>
        public const int MaxAddinsAttempts = 5;

        /// <summary>Civil 3D Add-ins tab identity.</summary>
        public const string Civil3DAddinsUid = "ID_Civil3DAddins";

        /// <summary>AutoCAD Add-ins tab identity.</summary>
        public const string AcadAddinsUid = "RBN_00012112";

        /// <summary>AutoCAD ADDINSTAB tab Id alias.</summary>
        public const string AddinsAlias = "ADDINSTAB";

        /// <summary>Title of the Add-ins tab.</summary>
        public const string AddinsTitle = "Add-ins";

        /// <summary>
        /// Ranks an Add-ins tab (lower = preferred):
        /// Civil 3D ID_Civil3DAddins, AutoCAD RBN_00012112, any Id containing the
        /// ADDINSTAB alias, then the Add-ins title or name. 0 if none of these match.
        /// </summary>
        /// <param name="id">The tab Id.</param>
        /// <param name="title">The tab Title.</param>
        /// <param name="name">The tab Name.</param>
        public static int AddinsTabRank(string id, string title, string name)
        {
            string tabId = (id ?? string.Empty).Trim();
            // Rank 1 is the best match; 0 means the tab is not an Add-ins tab at all.
            if (IsUid(tabId, Civil3DAddinsUid))
            {
                return 1;
            }
            if (IsUid(tabId, AcadAddinsUid))
            {
                return 2;
            }
            // A substring match, so any Id containing ADDINSTAB in any case ranks 3.
            if (tabId.IndexOf(AddinsAlias, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 3;
            }
            if (string.Equals((title ?? string.Empty).Trim(), AddinsTitle, StringComparison.OrdinalIgnoreCase)
                || string.Equals((name ?? string.Empty).Trim(), AddinsTitle, StringComparison.OrdinalIgnoreCase))
            {
                return 4;
            }
            return 0;
        }

        /// <summary>
        /// Candidate ordering: a visible Add-ins tab always beats a hidden one of any
        /// recognised kind. Among equally visible candidates the smaller rank wins.
        /// </summary>
        /// <param name="rank">The value from AddinsTabRank.</param>
        /// <param name="isVisible">Whether the tab is visible on a workspace.</param>
        public static int AddinsTabScore(int rank, bool isVisible)
        {
            // The +100 offset is larger than every rank, so any visible tab scores below any
            // hidden one; example: visible rank 4 scores 4, hidden rank 1 scores 101.
            return isVisible ? rank : rank + 100;
        }

        /// <summary>
        /// Converts a help file path and HTML anchor into an absolute URI with
        /// "#anchor" appended. An empty path or one that is not a valid URI yields
        /// null so callers can decline.
        /// </summary>
        /// <param name="helpFile">The absolute help file path.</param>
        /// <param name="anchor">The HTML anchor, without the leading "#".</param>
        public static Uri HelpUri(string helpFile, string anchor)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(helpFile))
                {
                    return null;
                }
                string uri = new Uri(helpFile).AbsoluteUri;
                if (!string.IsNullOrEmpty(anchor))
                {
                    // The anchor is appended as given, without escaping.
                    uri += "#" + anchor;
                }
                return new Uri(uri);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Auxiliary Functions

        private static bool IsUid(string id, string uid)
        {
            // The suffix form also matches Ids that carry a dotted prefix ending in the UID.
            return string.Equals(id, uid, StringComparison.OrdinalIgnoreCase)
                   || id.EndsWith("." + uid, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
