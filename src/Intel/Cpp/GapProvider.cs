/*
 * Decides whether the three GAP analysis commands (project, file, loop) are enabled and what label
 * each shows, and on execution rebuilds with guidance compiler options. IsGapEnabled checks the
 * item returned by HierUtils.GetItemInfo and its toolset, then writes a label into the command
 * text buffer. ExecGap rechecks the same item, may show dialogs, collects options from GapDialog
 * or the GAPPage, adds the scope options from GetGapInfo and starts a rebuild that passes them as
 * a build property. Defining CODE_ANALYSIS keeps the SuppressMessage attribute, which is
 * conditional on that symbol, in the build.
 */
#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Intel.Cpp.Misc;
using Intel.Cpp.Resources;
using Intel.Cpp.Settings;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.OLE.Interop;
using Intel.Misc.Utilities;
using VCProjectEngine = Microsoft.VisualStudio.VCProjectEngine;
using Microsoft.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Shell.Interop;
using Intel.Misc.Utilities.Cpp;
using VSLangProj;
using Language = Microsoft.VisualStudio.Language.Intellisense;
using Intel.Cpp.Controls;

namespace Intel.Cpp
{
    internal class GapProvider : VCProjectEngine.IVCBuildCompleteCallback
    {
        /// <summary>
        /// Shared by all instances; if the service lookup or cast yields null, it stays null and
        /// the lookup is retried on the next access.
        /// </summary>
        private static DTE2 _dte = null;
        static private DTE2 dte
        {
            get
            {
                if (_dte == null)
                    _dte = Package.GetGlobalService(typeof(DTE)) as DTE2;

                return _dte;
            }
        }

        /// <summary>
        /// Joins separate options inside one property value; each option is appended with it, so
        /// the combined string ends with the delimiter.
        /// </summary>
        const string GAP_OPT_DELIMETER = "<?>";
        const uint GETOBJS_SELECTED = 2;

        /// <summary>
        /// Returns true only when the command should be enabled, and in that case first writes the
        /// label text through pCmdText.
        /// </summary>
        public static bool IsGapEnabled( OLECMD command, IntPtr pCmdText )
        {
            // Any command ID other than the three GAP commands is reported as not handled here.
            if ( (command.cmdID != PkgCmdIDList.cmdidIntelGAP_ProjRunAnalysis) && 
                (command.cmdID != PkgCmdIDList.cmdidIntelGAP_FileRunAnalysis) &&
                (command.cmdID != PkgCmdIDList.cmdidIntelGAP_LoopRunAnalysis)
                )
                return false;

            // The second argument is true for the file and loop commands and false for the project
            // command.
            ItemInfo itemInfo = HierUtils.GetItemInfo(dte, (command.cmdID != PkgCmdIDList.cmdidIntelGAP_ProjRunAnalysis), true); // we must have a valid item and show if it is on
            // Only Intel non-ICX toolsets on application or library projects not set to use MSVC
            // qualify.
            if ( itemInfo.NodeType == ENodeType.Unknown || 
                !itemInfo.IsIntelToolset || !itemInfo.AppOrLib || itemInfo.UseMSVC ||  // disabled for MSVC or non-App projects
                itemInfo.IsIntelIcxToolset  // disabled for ICX toolsets
                )
                return false;

            string toolsetName = Toolsets.GetToolsetNameByType(itemInfo.ToolsetType);
            var toolsets = Settings.RegLoader.GetIntelToolsets(Utilities.GetICPlatformName(itemInfo.ActivePlatform,false));
            // The toolset must also be registered for the active platform, as read by RegLoader.
            if (!toolsets.Contains(toolsetName)) // avoid cpp-based projects when needed
                return false;

            // The loop command gets no text here; it stays empty unless the editor branch sets it,
            // and empty text leads to false below.
            string text = string.Empty;
            if (command.cmdID == PkgCmdIDList.cmdidIntelGAP_ProjRunAnalysis)
                text = string.Format(CultureInfo.CurrentCulture, Resources.Resources.IDS_GAP_RUN_ANALYSIS_PROJECT, itemInfo.ProjectName);
            else if (command.cmdID == PkgCmdIDList.cmdidIntelGAP_FileRunAnalysis)
                text = string.Format(CultureInfo.CurrentCulture, Resources.Resources.IDS_GAP_RUN_ANALYSIS_FILE, itemInfo.FileName);

            // Source file nodes allow project and file commands only; editor nodes allow all
            // three; other nodes allow only the project command.
            if (itemInfo.NodeType ==  ENodeType.SourceFile)
            {
                if (command.cmdID == PkgCmdIDList.cmdidIntelGAP_LoopRunAnalysis)
                    return false;
            }
            else if (itemInfo.NodeType == ENodeType.Editor)
            {
                if (command.cmdID == PkgCmdIDList.cmdidIntelGAP_LoopRunAnalysis)
                {
                    Document doc = dte.ActiveDocument;
                    if (doc == null)
                        return false;

                    TextSelection selection = (TextSelection)doc.Selection;
                    TextPoint start = selection.TopPoint;
                    TextPoint end = selection.BottomPoint;
                    if (end.Line > start.Line)
                    {
                        string range = string.Format(CultureInfo.CurrentCulture, "{0}-{1}", start.Line, end.Line);
                        text = string.Format(CultureInfo.CurrentCulture, Resources.Resources.IDS_GAP_RUN_ANALYSIS_RANGE, range);
                    }
                    else
                    {
                        CodeFunction func = (CodeFunction)selection.ActivePoint[vsCMElement.vsCMElementFunction];
                        if (func == null)
                            return false;

                        text = string.Format(CultureInfo.CurrentCulture, Resources.Resources.IDS_GAP_RUN_ANALYSIS_ROUTINE, func.FullName);
                    }
                }
            }
            else if ((command.cmdID == PkgCmdIDList.cmdidIntelGAP_FileRunAnalysis) || (command.cmdID == PkgCmdIDList.cmdidIntelGAP_LoopRunAnalysis))
                return false;
         
            if (string.IsNullOrEmpty(text))
                return false;

            OLECMDTEXT cmdtextStruct = (OLECMDTEXT)Marshal.PtrToStructure( pCmdText, typeof( OLECMDTEXT ) );
            // Writes the label into the caller's OLECMDTEXT buffer.
            DteUtilities.SetText( pCmdText, text );

            return true;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        public void ExecGap( GAPPage gap_page, uint nCmdID )
        {
            // Uses the same lookup as IsGapEnabled so the scope matches what the label showed.
            ItemInfo itemInfo = HierUtils.GetItemInfo(dte, (nCmdID != PkgCmdIDList.cmdidIntelGAP_ProjRunAnalysis), true);

            // check if optimizations are disabled
            if (!itemInfo.OptimizationOn)
            {
                MessageBox.Show(Resources.Resources.GAP_UnsupportedCfg_Dialog_Msg, Resources.Resources.GAP_UnsupportedCfg_Dialog_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            // For file and loop scopes with file IPO on, the IPO dialog can cancel the whole run.
            if ((nCmdID != PkgCmdIDList.cmdidIntelGAP_ProjRunAnalysis) && itemInfo.UseFileIpo && gap_page.ShowGapIpoDialog)
            {
                using (GapIpoDialog gapIpo = new GapIpoDialog(gap_page))
                {
                    if (gapIpo.ShowDialog() != DialogResult.OK)
                        return;
                }
            }

            GapInfo gapInfo = GetGapInfo(nCmdID, itemInfo);
            bool modified = false;
            // The remarks path is trimmed of spaces and quotes at both ends before quotes are
            // added again, so "out.txt" becomes /Qguide-file:"out.txt" without doubled quotes.
            char[] charsToTrim = { ' ', '"' };
            string gap_opts = string.Empty;

            if (gap_page.ShowGapDialog)
            {
                using (GapDialog gapDialog = new GapDialog(gap_page, gapInfo.Scope))
                {
                    if (gapDialog.ShowDialog() == DialogResult.OK)
                    {
                        // create compiler options from GapDialog settings
                        gap_opts = "/Qguide=" + ((int)gapDialog.GapLevel + 1).ToString() + GAP_OPT_DELIMETER;

                        // remarks (diag-disable), if any
                        string ids = gapDialog.MessageIds.Trim();
                        if (!string.IsNullOrEmpty(ids))
                            gap_opts += "/Qdiag-disable:" + ids + GAP_OPT_DELIMETER;

                        // suppress compiler warnings
                        if (gapDialog.SuppressCompilerWarn)
                            gap_opts += "/W0" + GAP_OPT_DELIMETER;

                        // output
                        if (gapDialog.SendRemarksToFile && !string.IsNullOrWhiteSpace(gapDialog.RemarksFile))
                        {
                            string outFile = gapDialog.RemarksFile.Trim(charsToTrim);
                            gap_opts += "/Qguide-file:\"" + outFile + "\"" + GAP_OPT_DELIMETER;
                        }

                        // Only an OK result marks options as built; cancelling the dialog leaves
                        // modified false and skips the rebuild.
                        modified = true;
                    }
                }
            }
            else  // basic options just use defaults from the properties page, less UI
            {
                gap_opts = "/Qguide=" + ((int)gap_page.GapLevel + 1).ToString() + GAP_OPT_DELIMETER;

                // remarks (diag-disable), if any
                string ids = gap_page.GapSuppressRemarkIds.Replace(" ", "");
                if (!string.IsNullOrEmpty(ids))
                    gap_opts += "/Qdiag-disable:" + ids + GAP_OPT_DELIMETER;

                // suppress compiler warnings
                if (gap_page.SuppressCompilerWarn)
                    gap_opts += "/W0" + GAP_OPT_DELIMETER;
                
                // output
                if (gap_page.SendRemarksToFile && !string.IsNullOrWhiteSpace(gap_page.RemarksFile))
                {
                    string outFile = gap_page.RemarksFile.Trim(charsToTrim);
                    gap_opts += "/Qguide-file:\"" + outFile + "\"" + GAP_OPT_DELIMETER;
                }

                // The properties page path always proceeds to the rebuild.
                modified = true;
            }

            if (modified)
            {
                // Scope options from GetGapInfo follow the user options.
                gap_opts += gapInfo.Options;

                // create perf report
                int build_status = HierUtils.BuildWithProperty(
                        VCProjectEngine.bldActionTypes.TOB_ReBuild, (nCmdID == PkgCmdIDList.cmdidIntelGAP_ProjRunAnalysis) ? "GAPProjOptions" : "GAPFileOptions", gap_opts, this);
                // A rebuild status of 0 shows the end dialog when the page enables it; the
                // property name separates project runs from file and loop runs.
                if (build_status == 0 && gap_page.ShowGapEndDialog)
                {
                    using (GapEndDialog gapEnd = new GapEndDialog(gap_page))
                        gapEnd.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Builds the scope label shown in GapDialog and the per-file and per-loop options appended
        /// to the user options.
        /// </summary>
        private static GapInfo GetGapInfo(uint nCmdID, ItemInfo itemInfo)
        {
            // Range starts null and Options empty; a project node keeps only the project scope.
            GapInfo gapInfo = default(GapInfo);
            gapInfo.Options = string.Empty;
            gapInfo.Scope = string.Format(CultureInfo.CurrentCulture, Resources.Resources.Gap_Project, itemInfo.ProjectName);
            if (itemInfo.NodeType == ENodeType.SourceFile || itemInfo.NodeType == ENodeType.Editor)
            {
                gapInfo.Range = null;
                gapInfo.RoutineName = string.Empty;

                // get routine or loop info
                if (itemInfo.NodeType == ENodeType.Editor)
                {
                    TextSelection selection = (TextSelection)dte.ActiveDocument.Selection;
                    TextPoint start = selection.TopPoint;
                    TextPoint end = selection.BottomPoint;
                    if (end.Line > start.Line)
                        gapInfo.Range = string.Format(CultureInfo.CurrentCulture, "{0}-{1}", start.Line, end.Line);
                    else if (DteUtilities.SelectionContainer != null)
                    {
                        CodeFunction func = (CodeFunction)selection.ActivePoint[vsCMElement.vsCMElementFunction];
                        if (func != null)
                        {
                            start = func.StartPoint;
                            end = func.EndPoint;
                            gapInfo.RoutineName = func.FullName;
                            gapInfo.Range = string.Format(CultureInfo.CurrentCulture, "{0}-{1}", start.Line, end.Line);
                        }
                    }
                }

                // per-file?
                if (nCmdID != PkgCmdIDList.cmdidIntelGAP_ProjRunAnalysis)
                {
                    if (!string.IsNullOrEmpty(itemInfo.RelativePath))
                    {
                        gapInfo.Scope += ", " + string.Format(CultureInfo.CurrentCulture, Resources.Resources.Gap_File, itemInfo.RelativePath);
                        gapInfo.Options += "/Qguide-source-file:" + itemInfo.RelativePath + GAP_OPT_DELIMETER;
                        if (itemInfo.UsePrecompiledHeader)
                            gapInfo.Options += "/Qguide-use-pch" + GAP_OPT_DELIMETER;
                    }

                    // per-portion?
                    if (nCmdID == PkgCmdIDList.cmdidIntelGAP_LoopRunAnalysis)
                    {
                        // The label prefers the routine name, but the option always carries the
                        // line range, e.g. /Qguide-opts:a.cpp,40-72.
                        if (!string.IsNullOrEmpty(gapInfo.RoutineName) || !string.IsNullOrEmpty(gapInfo.Range))
                        {
                            if (!string.IsNullOrEmpty(gapInfo.RoutineName))
                                gapInfo.Scope += ", " + string.Format(CultureInfo.CurrentCulture, Resources.Resources.Gap_Routine, gapInfo.RoutineName);
                            else
                                gapInfo.Scope += ", " + string.Format(CultureInfo.CurrentCulture, Resources.Resources.Gap_Lines, gapInfo.Range);
                            gapInfo.Options += "/Qguide-opts:" + itemInfo.RelativePath + "," + gapInfo.Range + GAP_OPT_DELIMETER;
                        }
                    }
                }
            }
            return gapInfo;
        }

        /// <summary>
        /// Build completion is ignored; ExecGap acts on the status returned by BuildWithProperty.
        /// </summary>
        void VCProjectEngine.IVCBuildCompleteCallback.OnBuildCompleted(uint buildId, bool fSuccessful)
        { 
        }
    }

    /// <summary>
    /// Value type returned by GetGapInfo.
    /// </summary>
    internal struct GapInfo
    {
        /// <summary>
        /// "start-end" line range, or null when none applies.
        /// </summary>
        public string Range { get; set; }
        public string RoutineName { get; set; }
        /// <summary>
        /// Delimited scope-specific options, each ending with the delimiter.
        /// </summary>
        public string Options { get; set; }
        /// <summary>
        /// Human-readable scope built from resource strings.
        /// </summary>
        public string Scope { get; set; }
    }
}
