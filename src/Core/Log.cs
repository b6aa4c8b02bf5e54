using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Sect_Prof_On_Plan.Core
{
    /// <summary>
    /// Plugin diagnostic log. The file View2Plan.log is written to the temp
    /// folder unless PathOverride names another file. A failing log write never
    /// stops the plugin: the write is in try/catch and any failure is silently
    /// skipped. Once the log has grown past the size limit it is deleted and
    /// started again, the previous content is discarded.
    /// </summary>
    public static class Log
    {
        #region Constants and Data

        /// <summary>
        /// A log file larger than this (one megabyte) is deleted before the next write.
        /// </summary>
        private const long MaxBytes = 1024 * 1024;

        /// <summary>
        /// Serializes file writes, so the log file is not deleted by one thread
        /// while another thread appends to it.
        /// </summary>
        private static readonly object Sync = new object();

        /// <summary>
        /// Explicit log path - e.g. a test points it at a scratch folder. Empty means
        /// "not overridden" - see LogPath.
        /// </summary>
        public static string PathOverride;

        #endregion

        #region Public Methods

        /// <summary>The full path of View2Plan.log.</summary>
        public static string LogPath
        {
            get
            {
                // Read once into a local so a concurrent change to the public field cannot slip
                // between the check and the return.
                string overridden = PathOverride;
                if (!string.IsNullOrEmpty(overridden))
                {
                    return overridden;
                }
                // Path.GetTempPath can throw; an empty result tells Write to skip logging instead
                // of failing.
                try
                {
                    return Path.Combine(Path.GetTempPath(), "View2Plan.log");
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Writes one line: "yyyy-MM-dd HH:mm:ss  context" plus, when ex is supplied,
        /// " | " and the exception chain (Describe). The caller gives only the
        /// technical context (method name, internal status). Any failure is swallowed.
        /// </summary>
        /// <param name="context">What was being done, e.g. "ConvertViewToPlan".</param>
        /// <param name="ex">The exception behind the context, optional.</param>
        public static void Write(string context, Exception ex = null)
        {
            try
            {
                string path = LogPath;
                // An empty path means no temp folder could be found; nothing is written and
                // nothing throws.
                if (path.Length == 0)
                {
                    return;
                }
                var line = new StringBuilder();
                // Invariant culture keeps the timestamp format identical on every machine locale.
                line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                line.Append("  ").Append(context ?? string.Empty);
                if (ex != null)
                {
                    line.Append(" | ").Append(Describe(ex));
                }
                line.AppendLine();
                // The line is built outside the lock so only the size check, delete and append are
                // serialised.
                lock (Sync)
                {
                    var info = new FileInfo(path);
                    // The check runs before the append, so the file may exceed MaxBytes by one
                    // line before it is reset on the next write.
                    if (info.Exists && info.Length > MaxBytes)
                    {
                        info.Delete();
                    }
                    File.AppendAllText(path, line.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // Log write failure must not stop the plugin.
            }
        }

        /// <summary>
        /// The exception chain: every type, every message (limit 5 levels) and
        /// then the stack trace of the outermost exception.
        /// </summary>
        /// <param name="ex">The exception.</param>
        public static string Describe(Exception ex)
        {
            try
            {
                var sb = new StringBuilder();
                Exception cur = ex;
                // The depth cap of 5 keeps a long or cyclic inner-exception chain from producing
                // an unbounded line.
                for (int depth = 0; cur != null && depth < 5; cur = cur.InnerException, depth++)
                {
                    if (depth > 0)
                    {
                        sb.Append(" ---> ");
                    }
                    sb.Append(cur.GetType().FullName).Append(": ").Append(cur.Message);
                }
                // Only the outermost stack trace is kept; inner traces are dropped to keep one
                // entry short.
                if (!string.IsNullOrEmpty(ex.StackTrace))
                {
                    sb.Append(Environment.NewLine).Append(ex.StackTrace);
                }
                return sb.ToString();
            }
            catch (Exception)
            {
                // Describe itself must never throw, because Write calls it inside the logging
                // path.
                return "(exception could not be described)";
            }
        }

        #endregion
    }
}
