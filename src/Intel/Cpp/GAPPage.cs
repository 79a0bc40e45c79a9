using Intel.Cpp.Misc;
using Microsoft.VisualStudio.Shell;

namespace Intel.Cpp
{
    /// <summary>
    /// Options page of the guided analysis: which dialogs are shown and the option values used
    /// when the options dialog is not shown. The shell saves and loads the public properties.
    /// </summary>
    public class GAPPage : DialogPage
    {
        /// <summary>
        /// Warn before analyzing a file built with multi-file interprocedural optimization.
        /// </summary>
        public bool ShowGapIpoDialog { get; set; } = true;

        /// <summary>
        /// Ask for the analysis options before each run; otherwise the values below are used.
        /// </summary>
        public bool ShowGapDialog { get; set; } = true;

        /// <summary>
        /// Say where the remarks are when the analysis build is done.
        /// </summary>
        public bool ShowGapEndDialog { get; set; } = true;

        public GapLevel GapLevel { get; set; } = GapLevel.Simple;

        /// <summary>
        /// Comma-separated remark ids passed to /Qdiag-disable.
        /// </summary>
        public string GapSuppressRemarkIds { get; set; } = string.Empty;

        public bool SuppressCompilerWarn { get; set; }

        public bool SendRemarksToFile { get; set; }

        public string RemarksFile { get; set; } = string.Empty;
    }
}
