/*
 * A Visual Studio package that loads in the background and registers as a priority command target.
 * It decides the state of, and runs, commands that switch C++ projects or single files between a
 * vendor toolset and the MSVC or Android GCC toolsets, plus commands that start an advisor
 * analysis. QueryStatus sets visibility and enabled state for each command group. Exec runs the
 * matching action, usually after a confirmation dialog, through the HierUtils and Toolsets
 * helpers. Solution open, project add and close events lead to calls that advise or unadvise
 * project engine events. A property change handler clears certain compiler property values when
 * PlatformToolset changes, and a static self reference lets static members reach package services.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VCProjectEngine;
using Microsoft.Win32;
using Intel.Cpp;
using Intel.Cpp.Resources;
using Intel.Cpp.Settings;
using Intel.Misc.Utilities;
using Intel.Misc.Utilities.Cpp;
using VSLangProj80;
using VSLangProj;
using System.Windows.Forms;
using Microsoft.Build.Framework;
using Task = System.Threading.Tasks.Task;


namespace Intel.Cpp
{
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\14.0"), ComVisible(true), Guid("8e5a44da-6b19-4803-8018-716c51016b52"), ProvideAutomationObjectAttribute("IntelCppHelper"), ProvideMenuResource("Menus.ctmenu", 1), PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true), ProvideAutoLoad("{F1536EF8-92EC-443C-9ED7-FDADF150DA82}", PackageAutoLoadFlags.BackgroundLoad)]
    public sealed partial class IntelPackage : AsyncPackage, IOleCommandTarget
    {
        /// <summary>
        /// Automation root object; QueryStatus passes it to HierUtils.GetItemInfo for the
        /// profile-guided optimization check.
        /// </summary>
        private DTE2 dte;
        /// <summary>
        /// Service that holds this package as a priority command target; kept so Dispose can
        /// unregister it with pdwCookie.
        /// </summary>
        private IVsRegisterPriorityCommandTarget rpcTarget;
        /// <summary>
        /// Kept in a field because a DTE events object held only in a local can be garbage
        /// collected, which silently stops its handlers from firing.
        /// </summary>
        private SolutionEvents solutionEvents;
        private VCProjectEngineEvents vcProjEngineEvents;

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public IntelPackage()
        {
            // Stores the instance for static members such as GetResourceString, which therefore
            // work only after a package has been constructed and, for service lookups, sited.
            self = this;
        }

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            await base.InitializeAsync(cancellationToken, progress);

            // The DTE and shell command services are COM objects used from the UI thread, so the
            // rest of initialization runs after this switch.
            await JoinableTaskFactory.SwitchToMainThreadAsync();

            //Register for the global events. This is a workaround to monitor item properties changes.
            dte = await GetServiceAsync(typeof(SDTE)) as DTE2;

            rpcTarget = this.GetService(typeof(SVsRegisterPriorityCommandTarget)) as IVsRegisterPriorityCommandTarget;

            if (rpcTarget != null)
            {
                // Priority registration puts this package ahead of the normal command routing, so
                // its Exec and QueryStatus see commands of every group first; the returned cookie
                // is kept for Dispose.
                rpcTarget.RegisterPriorityCommandTarget(0, this, out pdwCookie);
            }

            // Opening a solution, adding a project and closing a solution are routed to the three
            // handlers further down.
            solutionEvents = dte.Events.SolutionEvents;
            solutionEvents.Opened += SolutionEvents_Opened;
            solutionEvents.ProjectAdded += SolutionEvents_ProjectAdded;
            solutionEvents.AfterClosing += SolutionEvents_AfterClosing;
        }


        #region IOleCommandTarget Members

        /// <summary>
        /// Runs commands from three command groups; anything not handled returns
        /// OLECMDERR_E_NOTSUPPORTED so routing moves on to other command targets. Only
        /// InvalidProjectFileException is caught; it is shown to the user and then also answered
        /// with NOTSUPPORTED.
        /// </summary>
        int Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            try
            {
                // Project-level toolset group: every command ID here ends in S_OK, and the default
                // branch treats any ID other than upgrade and Android revert as a revert to MSVC.
                if (pguidCmdGroup == GuidList.guidEldaZoCmdSet_PE)
                {
                    switch (nCmdID)
                    {
                        case PkgCmdIDList.cmdidUpgradeProject:
                            {
                                // An empty value means no vendor toolset is installed, which leads
                                // to the warning path below instead of an upgrade.
                                string platformToolsetValue = Toolsets.DefaultIntelPlatformToolset;
                                bool isAndroidTarget = false;

                                ICollection<IVsHierarchy> vsHierarchyList = DteUtilities.SelectedHierarchies;
                                // With nothing selected, the command fails with E_FAIL before any
                                // dialog is shown.
                                if ((vsHierarchyList == null) || (vsHierarchyList.Count < 1))
                                {
                                    return VSConstants.E_FAIL;
                                }
                                bool skipped = false;
                                // Only the first selected hierarchy decides whether the Android
                                // wording is used in the confirmation text.
                                foreach (IVsHierarchy vsHierarchy in vsHierarchyList)
                                {
                                    isAndroidTarget = Toolsets.IsAndroidTargetProject(vsHierarchy.IVsHierarchyToProject());
                                    break;
                                }
                                if (String.IsNullOrEmpty(platformToolsetValue)) // no Intel(R) toolset is installed
                                {
                                    // Selected projects are fetched here only to build the warning
                                    // text; an empty result fails with E_FAIL.
                                    IList<ProjectEx> list = DteUtilities.GetSelectedProjects(true, ref skipped);
                                    if (list == null || list.Count == 0)
                                    {
                                        return VSConstants.E_FAIL;
                                    }
                                    Cursor.Current = Cursors.WaitCursor;
                                    // The loop breaks after one message, so the warning is shown
                                    // for the first selected project only.
                                    foreach (ProjectEx p in list)
                                    {
                                        Project proj = p.Project;
                                        ConfigurationManager cm = proj.ConfigurationManager;
                                        string activePlatform = cm.ActiveConfiguration.PlatformName;
                                        // For an active configuration Debug on platform x64 this
                                        // gives "Debug|x64", which is formatted into the warning
                                        // together with "x64".
                                        string activeConfigPlatform = cm.ActiveConfiguration.ConfigurationName + "|" + activePlatform;
                                        MessageBox.Show(String.Format(CultureInfo.CurrentCulture, Intel.Cpp.Resources.Resources.IDS_CMPLR_NOT_INST, activeConfigPlatform, activePlatform),
                                                        Intel.Cpp.Resources.Resources.IDS_CMPL_CONVERSION_TO_INTEL_TITLE,
                                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        break;
                                    }
                                    Cursor.Current = Cursors.Default;
                                    // The command reports S_OK after the warning even though no
                                    // toolset was changed.
                                    return VSConstants.S_OK;
                                }
                                // Do upgrade: set Intel toolset for selected projects
                                if (MessageBox.Show(string.Format(CultureInfo.CurrentCulture, isAndroidTarget ? Intel.Cpp.Resources.Resources.UseIntelAndroid : Intel.Cpp.Resources.Resources.UseIntel, platformToolsetValue),
                                                    Intel.Cpp.Resources.Resources.IDS_CMPL_CONVERSION_TO_INTEL_TITLE,
                                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                                {
                                     // The upgrade path passes true to SetPlatformToolsetProperty,
                                     // while both revert branches pass false; that flag is the
                                     // only difference in how they call it.
                                     Cursor.Current = Cursors.WaitCursor;
                                    // Togle to Intel(R) compiler
                                    ErrorHandler.ThrowOnFailure(HierUtils.SetPlatformToolsetProperty(platformToolsetValue, true));

                                    Cursor.Current = Cursors.Default;
                                }
                            }
                            break;
                        case PkgCmdIDList.cmdidRevertProjectAndroid:
                            {
                                // Do revert: set gcc platformtoolset for selected projects
                                if (MessageBox.Show(Intel.Cpp.Resources.Resources.UseGcc,
                                                    Intel.Cpp.Resources.Resources.IDS_CMPL_CONVERSION_TO_GCC_TITLE,
                                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                                {
                                    // ErrorHandler.ThrowOnFailure raises a COMException for a
                                    // failing HRESULT, and that exception type is not caught in
                                    // this method.
                                    ErrorHandler.ThrowOnFailure(HierUtils.SetPlatformToolsetProperty(Toolsets.DefaultAndroidPlatformToolset, false));
                                }
                            }
                            break;
                        default:
                            {
                                // Do revert: set VC platformtoolset for selected projects
                                if (MessageBox.Show(Intel.Cpp.Resources.Resources.UseMSVC,
                                                    Intel.Cpp.Resources.Resources.IDS_CMPL_CONVERSION_TO_MSVC_TITLE,
                                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                                {
                                    ErrorHandler.ThrowOnFailure(HierUtils.SetPlatformToolsetProperty(Toolsets.DefaultVCPlatformToolset, false));
                                }
                            }
                            break;
                    }
                    // Resets the cursor after every branch of this group, including cancelled
                    // dialogs.
                    Cursor.Current = Cursors.Default;
                    return VSConstants.S_OK;
                }
                else if (pguidCmdGroup == GuidList.guidEldaZoGAPCmdSet_PE)
                {
                    // Project, file and loop analysis share one handler; GapProvider receives the
                    // command ID to tell them apart. Other IDs in this group fall through to
                    // NOTSUPPORTED.
                    if (nCmdID == PkgCmdIDList.cmdidIntelGAP_ProjRunAnalysis || nCmdID == PkgCmdIDList.cmdidIntelGAP_FileRunAnalysis || nCmdID == PkgCmdIDList.cmdidIntelGAP_LoopRunAnalysis)
                    {
                        // The package keeps its options page; the advisor call uses it and
                        // leaves it to the package.
                        GAPPage page = (GAPPage)GetDialogPage(typeof(GAPPage));
                        Cursor.Current = Cursors.WaitCursor;
                        GapProvider gapProvider = new GapProvider();
                        gapProvider.ExecGap(page, nCmdID);
                        Cursor.Current = Cursors.Default;
                        return VSConstants.S_OK;
                    }
                }
                else if (pguidCmdGroup == GuidList.guidEldaZoConvFileCmdSet_PE)
                {
                    if (nCmdID == PkgCmdIDList.cmdidUseIntelCompilerDialog || nCmdID == PkgCmdIDList.cmdidUseMSVCCompilerDialog || nCmdID == PkgCmdIDList.cmdidUseIntelCompilerDialogAndroid)
                    {
                        string activePlatformName = "";
                        IVsHierarchy hier;
                        Collection<uint> itemIdArray = new Collection<uint>();
                        Collection<string> availablePlatforms = new Collection<string>();
                        // The true argument asks for the full item list and platform names needed
                        // to fill the dialog. QueryStatus passes false because it only needs a yes
                        // or no answer.
                        HierUtils.GetFileConversionMenuItemInfo(out hier, ref itemIdArray, ref activePlatformName, ref availablePlatforms, true, (int)nCmdID);

                        // When no hierarchy is found, the command still returns S_OK without
                        // showing a dialog.
                        if (hier != null)
                        {
                            //to filter out UWP title in the Use IntelCpp for selected file(s) for Android
                            bool isAndroidTarget = Toolsets.IsAndroidTargetProject(hier.IVsHierarchyToProject());
                            // The dialog receives the plain vendor command ID in place of the
                            // Android one; the Android case reaches it separately through
                            // isAndroidTarget.
                            using (UseIntelCppFileDialog dialog = new UseIntelCppFileDialog(activePlatformName, availablePlatforms, (int)(nCmdID == PkgCmdIDList.cmdidUseIntelCompilerDialogAndroid ? PkgCmdIDList.cmdidUseIntelCompilerDialog : nCmdID), isAndroidTarget))
                            {
                                try
                                {
                                    Cursor.Current = Cursors.WaitCursor;
                                    // Cancelling the dialog leaves every file unchanged.
                                    if (dialog.ShowDialog() == DialogResult.OK)
                                    {
                                        // The vendor and the Android vendor command IDs are handled
                                        // by SetFilesToUseIntelCompiler, the MSVC one by
                                        // SetFilesToUseMSVCCompiler.
                                        if (nCmdID == PkgCmdIDList.cmdidUseIntelCompilerDialog || nCmdID == PkgCmdIDList.cmdidUseIntelCompilerDialogAndroid)
                                        {
                                            // The toolset name and the active-configuration-only
                                            // choice come from the dialog, together with the item
                                            // IDs gathered before it opened.
                                            HierUtils.SetFilesToUseIntelCompiler(hier, dialog.IsActiveConfigurationOnly, dialog.SelectedToolsetName, itemIdArray);
                                        }
                                        else
                                        {
                                            HierUtils.SetFilesToUseMSVCCompiler(hier, dialog.IsActiveConfigurationOnly, dialog.SelectedToolsetName, itemIdArray);
                                        }
                                    }

                                    Cursor.Current = Cursors.Default;
                                }
                                catch (InvalidOperationException)
                                {
                                    Cursor.Current = Cursors.Default;
                                }
                            }
                        }
                        return VSConstants.S_OK;
                    }
                }
            }
            catch (Microsoft.Build.Exceptions.InvalidProjectFileException ipfe)
            {
                // Shows the project file error; execution then continues to the NOTSUPPORTED
                // return.
                Messages.ShowExceptionMessage(ipfe.Message);
            }
            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
        }

        /// <summary>
        /// Only the first entry of prgCmds is examined and updated, whatever cCmds holds.
        /// </summary>
        int Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget.QueryStatus(
            ref System.Guid pguidCmdGroup, uint cCmds,
            Microsoft.VisualStudio.OLE.Interop.OLECMD[] prgCmds,
            System.IntPtr pCmdText)
        {
            if (prgCmds == null)
            {
                return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
            }

            if (pguidCmdGroup == GuidList.guidEldaZoCmdSet_PE)
            {
                // For the three project toolset commands, the target toolset is chosen by command
                // ID. The command stays visible only when Toolsets.ToolsetEnabled reports that
                // toolset usable. Other IDs in this group fall through to NOTSUPPORTED.
                if ((prgCmds[0].cmdID == PkgCmdIDList.cmdidRevertProject) ||
                    (prgCmds[0].cmdID == PkgCmdIDList.cmdidRevertProjectAndroid) ||
                    (prgCmds[0].cmdID == PkgCmdIDList.cmdidUpgradeProject))
                {
                    bool toolsetEnabled = false;
                    string platformToolsetValue = String.Empty;
                    if (prgCmds[0].cmdID == PkgCmdIDList.cmdidRevertProject)
                    {
                        platformToolsetValue = Toolsets.DefaultVCPlatformToolset;
                    }
                    else if (prgCmds[0].cmdID == PkgCmdIDList.cmdidRevertProjectAndroid)
                    {
                        platformToolsetValue = Toolsets.DefaultAndroidPlatformToolset;
                    }
                    else if (prgCmds[0].cmdID == PkgCmdIDList.cmdidUpgradeProject)
                    {
                        platformToolsetValue = Toolsets.DefaultIntelPlatformToolset;
                    }

                    // For the upgrade command with the vendor toolset enabled, cmdf becomes
                    // SUPPORTED | ENABLED; otherwise it becomes SUPPORTED | INVISIBLE, which hides
                    // the menu item rather than graying it.
                    toolsetEnabled = Toolsets.ToolsetEnabled(platformToolsetValue, false);
                    prgCmds[0].cmdf = (uint)OLECMDF.OLECMDF_SUPPORTED;
                    prgCmds[0].cmdf |= (uint)(toolsetEnabled ? OLECMDF.OLECMDF_ENABLED : OLECMDF.OLECMDF_INVISIBLE);

                    return VSConstants.S_OK;
                }
            }
            else if (pguidCmdGroup == VSConstants.CMDSETID.StandardCommandSet2K_guid)
            {
                // The profile-guided optimization commands of the standard 2K set, Instrument
                // through Run Scenario. Other IDs in that set fall through to NOTSUPPORTED.
                if ((prgCmds[0].cmdID >= (uint)VSConstants.VSStd2KCmdID.ECMD_OTB_PGO_INSTRUMENT) && (prgCmds[0].cmdID <= (uint)VSConstants.VSStd2KCmdID.ECMD_OTB_PGO_RUNSCENARIO))
                {
                    // When the project is an application or library that does not use the vendor
                    // toolset, nothing is set and the method falls through to NOTSUPPORTED,
                    // leaving the state to the next command target.
                    ItemInfo itemInfo = HierUtils.GetItemInfo(dte, false, true);

                    // Hide the profile-guided optimization menu items if the project is not application/library or uses a vendor toolset
                    if ((!itemInfo.AppOrLib) || (itemInfo.IsIntelToolset))
                    {
                        prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_INVISIBLE);

                        return VSConstants.S_OK;
                    }
                }
            }
            else if (pguidCmdGroup == GuidList.guidEldaZoGAPCmdSet_PE)
            {
                // The item starts hidden. If IsGapEnabled reports false, the method still returns
                // NOTSUPPORTED, but the invisible flags have already been written into prgCmds[0].
                prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_INVISIBLE);

                if (GapProvider.IsGapEnabled(prgCmds[0], pCmdText))
                {
                    prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED);

                    return VSConstants.S_OK;
                }
            }
            else if (pguidCmdGroup == GuidList.guidEldaZoConvFileCmdSet_PE)
            {
                if (prgCmds[0].cmdID == PkgCmdIDList.cmdidUseIntelCompilerDialog ||
                    prgCmds[0].cmdID == PkgCmdIDList.cmdidUseMSVCCompilerDialog ||
                    prgCmds[0].cmdID == PkgCmdIDList.cmdidUseIntelCompilerDialogAndroid)
                {
                    IVsHierarchy hier;
                    Collection<uint> itemIdArray = new Collection<uint>();
                    string activePlatformName = "";
                    Collection<string> availablePlatforms = new Collection<string>();

                    // A false result leaves cmdf untouched and falls through to NOTSUPPORTED.
                    if (HierUtils.GetFileConversionMenuItemInfo(out hier, ref itemIdArray, ref activePlatformName, ref availablePlatforms, false, (int)prgCmds[0].cmdID))
                    {
                        prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED);

                        return VSConstants.S_OK;
                    }
                }
            }

            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
        }

        #endregion

        #region OleCommandTarget Implementation

        /// <summary>
        /// Cookie from RegisterPriorityCommandTarget; it stays 0 when no registration took place.
        /// </summary>
        private uint pdwCookie;
        /// <summary>
        /// Last constructed instance, read by the static resource helpers.
        /// </summary>
        private static IntelPackage self;

        /// <summary>
        /// Reacts to a change of one project property. For PlatformToolset it reads the value saved
        /// for the changed configuration. A switch to a non-vendor toolset removes the optimization
        /// and warning-level values below; a switch to a vendor toolset checks the offload
        /// architecture instead. A UseMSVC change calls a HierUtils workaround for the
        /// configuration.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        private void ItemPropertyChange2(object Item, string bstrPropertySheet, string bstrItemType, string bstrPropertyName)
        {
            if (bstrPropertyName == "PlatformToolset")
            {
                VCConfiguration vcConfig = Item as VCConfiguration;
                // Only configuration-level changes are handled; changes on files or other items
                // are ignored.
                if (vcConfig == null)
                {
                    return;
                }

                IVsSolution solution;
                string projectFullPath;
                IVsHierarchy pHierProj;

                solution = this.GetService(typeof(SVsSolution)) as IVsSolution;

                // The evaluated $(MSBuildProjectFullPath) is used as the unique name to look up
                // the project hierarchy; a failing lookup throws.
                projectFullPath = vcConfig.Evaluate("$(MSBuildProjectFullPath)");

                ErrorHandler.ThrowOnFailure(solution.GetProjectOfUniqueName(projectFullPath, out pHierProj));

                // Without build property storage the saved toolset cannot be read, so nothing is
                // changed.
                if (!(pHierProj is IVsBuildPropertyStorage storage))
                {
                    return;
                }

                string platformToolsetValue = String.Empty;
                // Reads the value stored in the project file for this configuration name, not an
                // evaluated value from vcConfig.
                ErrorHandler.ThrowOnFailure(storage.GetPropertyValue("PlatformToolset", vcConfig.Name, (uint)_PersistStorageType.PST_PROJECT_FILE, out platformToolsetValue));

                if(!Toolsets.IsIntelToolset(platformToolsetValue))
                {
                    // A configuration without a compiler tool keeps its settings.
                    IVCRulePropertyStorage vcClRulePropertyStorage = GetClRulePropertyStorage(vcConfig);
                    if (vcClRulePropertyStorage == null)
                    {
                        return;
                    }

                    // Any exception while reading or deleting is caught and ignored; a failure in
                    // the Optimization step also skips the WarningLevel step.
                    try
                    {
                        // Optimization set by IFL or ICL /fast.
                        string currentOptimization = vcClRulePropertyStorage.GetUnevaluatedPropertyValue("Optimization");
                        // The VC++ equivalent of IFL or ICL /fast is /O2 /fp:fast
                        if ("MaxSpeedHighLevel" == currentOptimization)
                        {
                            // Only the value "MaxSpeedHighLevel" is removed from this
                            // configuration; any other optimization setting is kept.
                            vcClRulePropertyStorage.DeleteProperty("Optimization");
                        }

                        // Warning level set by IFL or ICL /W3 /Wall.
                        string currentWarningLevel = vcClRulePropertyStorage.GetUnevaluatedPropertyValue("WarningLevel");
                        // Only "Level5" is removed; any other warning level is kept.
                        if ("Level5" == currentWarningLevel)
                        {
                            vcClRulePropertyStorage.DeleteProperty("WarningLevel");
                        }
                    }

                    catch (System.Exception)
                    {
                    }
                }else
                {
                    // Offload value of MIC is not supported for Intel Compiler 2018 and higher.
                    CheckOffloadArchUnsupportedValue(platformToolsetValue, vcConfig);

                    return;
                }
            }else if (bstrPropertyName == "UseMSVC")
            {
                // Only configuration-level items get the workaround; other item types are ignored.
                VCConfiguration vcConfig = Item as VCConfiguration;
                if (vcConfig != null)
                {
                    HierUtils.WorkaroundForConnect541108(vcConfig);
                }
            }
        }

        /// <summary>
        /// Removes OffloadArch when it holds "OffloadMIC". The comparison below relies on
        /// EToolsetType values being ordered by version, so it includes every later toolset type
        /// too.
        /// </summary>
        private void CheckOffloadArchUnsupportedValue(string platformToolsetValue, VCConfiguration vcConfig)
        {
            // The check matches every vendor toolset from 18.0 (2018) on.
            if(Toolsets.GetToolsetTypeByName(platformToolsetValue) >= Toolsets.EToolsetType.ICL_18_0)
            {
                IVCRulePropertyStorage vcClRulePropertyStorage = GetClRulePropertyStorage(vcConfig);
                if(vcClRulePropertyStorage==null)
                {
                    return;
                }

                // Exceptions are swallowed, so a failed read or delete leaves OffloadArch
                // unchanged.
                try
                {
                    // Offload arch set by /Qoffload-arch
                    string currentOffloadArch = vcClRulePropertyStorage.GetUnevaluatedPropertyValue("OffloadArch");

                    // Offload value of MIC is supported for Intel Compiler 2016.1 - 2017
                    if ("OffloadMIC" == currentOffloadArch)
                    {
                        vcClRulePropertyStorage.DeleteProperty("OffloadArch");
                    }
                }

                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns the configuration's C/C++ compiler tool as rule property storage. It returns
        /// null when the tool collection or the compiler tool is absent, or when the tool does not
        /// support that interface.
        /// </summary>
        private IVCRulePropertyStorage GetClRulePropertyStorage(VCConfiguration vcConfig)
        {
            IVCCollection toolCollections = vcConfig.Tools;
            if (toolCollections == null)
            {
                return null;
            }

            // Looks up the tool by the name "VCCLCompilerTool" in the configuration's tool
            // collection.
            VCCLCompilerTool clToolCollection = toolCollections.Item("VCCLCompilerTool");
            if (clToolCollection == null)
            {
                return null;
            }

            return clToolCollection as IVCRulePropertyStorage;
        }

        /// <summary>
        /// Opening a solution calls AdviseVCProjectEngineEvents with null, while adding a project
        /// calls it with that project.
        /// </summary>
        private void SolutionEvents_Opened()
        {
            AdviseVCProjectEngineEvents(null);
        }

        private void SolutionEvents_ProjectAdded(EnvDTE.Project project)
        {
            AdviseVCProjectEngineEvents(project);
        }

        /// <summary>
        /// Closing the solution reverses the advising done by the two handlers above.
        /// </summary>
        private void SolutionEvents_AfterClosing()
        {
            UnAdviseVCProjectEngineEvents();
        }
        #endregion

        #region Package Members
        /// <summary>
        /// Dispose the object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Base disposal runs first; the priority command target is then unregistered only
                // when disposing is true.
                base.Dispose(disposing);

                if (disposing)
                {
                    if (rpcTarget != null)
                    {
                        // 0 and 1 are the HRESULT values S_OK and S_FALSE; both count as done, and
                        // any other result throws InvalidOperationException.
                        const int cNotFoundCookie = 1;
                        const int cOKCookie = 0;
                        int errCookie = rpcTarget.UnregisterPriorityCommandTarget(pdwCookie);

                        // Make sure to unregister the priority command, regardless of whether the package was zombied.
                        if ((errCookie != cOKCookie) && (errCookie != cNotFoundCookie))
                        {
                            throw (new System.InvalidOperationException("Unable to unregister Priority Command Target"));
                        }
                    }
                }
            }
            finally
            {
                // Cleared in finally, so the reference is dropped even when unregistering throws.
                rpcTarget = null;
            }
        }

        /// <summary>
        /// Get the localized string inside the project resources
        /// </summary>
        /// <param name="resourceName">name of the string resource to get the value of</param>
        /// <returns>string value of the desired resource, return null if the resourceName doesn't exist or an error occurs</returns>
        /// <exception cref="InvalidOperationException">In case if failed to get SVsResourceManager service.</exception>
        [SuppressMessage("Microsoft.Interoperability", "CA1407:AvoidStaticMembersInComVisibleTypes")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "SVsResourceManager")]
        public static string GetResourceString(string resourceName)
        {
            // Goes through the static self, so this needs a constructed and sited package; a null
            // service raises the InvalidOperationException below.
            IVsResourceManager resourceManager = (IVsResourceManager)self.GetService(typeof(SVsResourceManager));

            if (resourceManager == null)
            {
                throw new InvalidOperationException("Could not get SVsResourceManager service. " + 
                    "Make sure that the package is sited before calling this method");
            }

            string resourceValue;
            Guid packageGuid = self.GetType().GUID;
            // The package's own GUID selects its resource table; a failing HRESULT from
            // LoadResourceString is raised as an exception by ThrowOnFailure.
            ErrorHandler.ThrowOnFailure(resourceManager.LoadResourceString(ref packageGuid, -1, resourceName, out resourceValue));

            return resourceValue;
        }

        /// <summary>
        /// Gets the Options dialog root name. Used to open the "Options" dialog message on clicking Configure or Documentation menu item
        /// </summary>
        public static string ToolsOptionsRootName
        {
            // Loads the resource named "113" on every read, with the same preconditions as
            // GetResourceString.
            get { return GetResourceString("113"); }
        }
        #endregion // #region Package Members
    }
}
