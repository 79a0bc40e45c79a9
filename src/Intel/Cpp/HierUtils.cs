/*
 * Reads and changes compiler settings on C++ projects that the Visual Studio solution hierarchy
 * selects. GetItemInfo describes the current selection for the package. Several helpers switch
 * whole projects or single source files between toolsets and report each platform's result in an
 * output pane. A file conversion runs as a fixed chain: set the PlatformToolset, then set UseMSVC
 * on the project and on the chosen files, then reconcile PrecompiledHeader settings, then
 * optionally reset the toolset. CollectHierNodeVCFiles and AddHierNodeVCFiles walk the whole
 * hierarchy recursively to gather every C++ source file for the PCH and toolset steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using EnvDTE;
using EnvDTE80;
using Intel.Misc.Utilities;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.VCProjectEngine;
using ProjectItem = EnvDTE.ProjectItem;

namespace Intel.Cpp
{
    using Cpp = global::Intel.Misc.Utilities.Cpp;

    /// <summary>
    /// The class holds no fields, so no state is shared between calls. Each method reads or writes
    /// settings through the DTE, hierarchy and VC project engine objects it is given or that
    /// DteUtilities returns.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Utils")]
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Hier")]
    static class HierUtils
    {
        /// <summary>
        /// Builds an ItemInfo for the current selection and fills it step by step. Each failed
        /// lookup returns the object filled only as far as it got. The project fields come first,
        /// then the node type, and then, only for a C++ file under a toolset that IsIntelToolset
        /// accepts, the per-file compiler settings. When checkFileNode is false the selection is
        /// always treated as the project node. collectCLProps controls whether compiler properties
        /// are read at all.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "dte")]
        internal static ItemInfo GetItemInfo(DTE2 dte, bool checkFileNode, bool collectCLProps)
        {
            if (dte == null)
            {
                throw new ArgumentNullException("dte");
            }
            ItemInfo itemInfo = new ItemInfo();
            uint itemId = 0;
            // GetSelectedHierarchy fills itemId by ref. The value is later compared with
            // VSITEMID_ROOT to tell a project node from an item inside it.
            IVsHierarchy hier = DteUtilities.GetSelectedHierarchy(ref itemId);
            if (hier == null)
            {
                return itemInfo;
            }
            Project project = DteUtilities.IVsHierarchyToProject(hier);
            if (project == null)
            {
                return itemInfo;
            }
            VCConfiguration vcCfg = DteUtilities.GetVCConfiguration(project, null);
            if (vcCfg == null)
            {
                return itemInfo;
            }
            // Only application or library configurations go further. For any other configuration
            // type the caller gets AppOrLib false and no other data.
            itemInfo.AppOrLib = DteUtilities.IsApplicationOrLibrary(vcCfg);
            if (!itemInfo.AppOrLib)
            {
                return itemInfo;
            }
            itemInfo.ProjectName = project.Name;
            string activeFullCfg = vcCfg.Name;
            // The platform is taken from the active configuration's full name, for example the
            // part after the bar in "Debug|x64". The toolset is read for that same full name, so
            // both describe the active configuration.
            itemInfo.ActivePlatform = Utilities.GetPlatformName(activeFullCfg);
            string toolsetString = Cpp.Toolsets.GetPlatformToolsetPropertyValue(hier, activeFullCfg);
            itemInfo.ToolsetType = Cpp.Toolsets.GetToolsetTypeByName(toolsetString);

            Document doc = dte.ActiveDocument;
            // The project branch is taken in two cases: checkFileNode is false, or the root is
            // selected while no document window is active. A root selection with the editor active
            // falls to the else branch, and the else branch returns without a node type.
            if (!checkFileNode || (itemId == VSConstants.VSITEMID_ROOT && (doc == null || dte.ActiveWindow != doc.ActiveWindow)))
            {
                itemInfo.NodeType = ENodeType.Project;
                if (itemInfo.IsIntelToolset && collectCLProps)
                {
                    // The value is read unevaluated from the configuration-level compiler tool.
                    // Anything other than "Disabled" or "MinSpace" counts as on, and that includes
                    // a null result when the tool or its rule storage is missing.
                    string optimization = GetCompilerConfigurationPropertyValue(vcCfg, "Optimization");
                    bool optimizationOn = optimization != "Disabled" && optimization != "MinSpace";
                    itemInfo.OptimizationOn = optimizationOn;
                }
            }
            else
            {
                if (itemId == VSConstants.VSITEMID_ROOT &&                       
                    doc != null && 
                    dte.ActiveWindow == doc.ActiveWindow)
                {
                    // something like .cs.config is selected, but not a project node in its nonly-project node mode
                    // we ignore it
                    return itemInfo;
                }

                // GetVCFile returns null when the project is not a VC project or the item has no
                // automation object. Header, resource and folder nodes fail the eFileTypeCppCode
                // test, so only C++ source files go further.
                VCFile file = GetVCFile(hier, itemId);
                if (file == null || 
                    file.FileType != eFileType.eFileTypeCppCode)
                {
                    // If the selected node isn't a file node,
                    //    don't even bother updating current file name. file name info is used for ice file generation only.
                    return itemInfo;
                }

                // The file name and relative path are stored before the toolset check, so they are
                // present even when the toolset is not one that IsIntelToolset accepts.
                itemInfo.FileName = file.Name;
                itemInfo.RelativePath = file.UnexpandedRelativePath;

                if (!itemInfo.IsIntelToolset)
                {
                    return itemInfo;
                }

                // The node type is Editor when the active window belongs to the active document.
                // Otherwise the file was chosen from the hierarchy.
                itemInfo.NodeType = doc != null && dte.ActiveWindow == doc.ActiveWindow ? ENodeType.Editor : ENodeType.SourceFile;

                // Without collectCLProps the node type is already set, and only the four compiler
                // values below are skipped.
                if (!collectCLProps)
                {
                    return itemInfo;
                }

                // Each read uses the file's own configuration that matches activeFullCfg, so
                // per-file overrides win over project values. IPO counts as on only for the exact
                // string "MultiFile".
                string ipoVal = GetCompilerFilePropertyValue(file, activeFullCfg, "InterproceduralOptimization");
                itemInfo.UseFileIpo = (ipoVal == "MultiFile");

                string optimizationVal = GetCompilerFilePropertyValue(file, activeFullCfg, "Optimization");
                itemInfo.OptimizationOn = optimizationVal != "Disabled" && optimizationVal != "MinSpace";

                // A plain == is used here, so the comparison is case-sensitive. Only lower-case
                // "true" sets UseMSVC; "True" or a null result leaves it false.
                string compilerString = GetCompilerFilePropertyValue(file, activeFullCfg, "UseMSVC");
                itemInfo.UseMSVC = compilerString == "true";

                string usePrecompiled = GetCompilerFilePropertyValue(file, activeFullCfg, "PrecompiledHeader");
                // UsePrecompiledHeader is set only for "Use"; "Create", "NotUsing" and null all
                // give false.
                itemInfo.UsePrecompiledHeader = usePrecompiled == "Use";
            }

            return itemInfo;
        }
        
        /// <summary>
        /// Reads one unevaluated property from the project-level "VCCLCompilerTool" of a
        /// configuration. Returns null when the tool collection, the tool or its rule storage is
        /// absent. Unlike the file-level reader it has no ProjectException retry.
        /// </summary>
        private static string GetCompilerConfigurationPropertyValue(VCConfiguration vcconfig, string propertyName)
        {
            var vccc = vcconfig.Tools;
            if (vccc != null)
            {
                var clctool = vccc.Item("VCCLCompilerTool") as VCCLCompilerTool;
                if (clctool != null)
                {
                    var rule = clctool as IVCRulePropertyStorage;
                    if (rule != null)
                    {
                        return rule.GetUnevaluatedPropertyValue(propertyName);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads one unevaluated compiler property from the file-level configuration named
        /// fullCfgName, such as "Release|Win32". Returns null when the file has no such
        /// configuration or compiler tool.
        /// </summary>
        private static string GetCompilerFilePropertyValue(VCFile vcFile, string fullCfgName, string propertyName)
        {
            var fileConfigs = vcFile.FileConfigurations;
            if (fileConfigs != null)
            {
                VCFileConfiguration vcFileConfig = fileConfigs.Item(fullCfgName) as VCFileConfiguration;
                if (vcFileConfig != null)
                {
                    var clctool = vcFileConfig.Tool as VCCLCompilerTool;
                    if (clctool != null)
                    {
                        var rule = clctool as IVCRulePropertyStorage;
                        if (rule != null)
                        {
                            // Reading can throw ProjectException. The catch runs
                            // WorkaroundForConnect541108OnFile, reacquires the storage and reads
                            // once more.
                            try
                            {
                                // otherwise URI is null and it fails, see Connect541108
                                return rule.GetUnevaluatedPropertyValue(propertyName);
                            }
                            catch (Microsoft.VisualStudio.ProjectSystem.ProjectException)
                            {
                                // Workaround for Connect - 541108
                                WorkaroundForConnect541108OnFile(vcFile, fullCfgName);

                                // The rule storage is fetched again from vcFileConfig because
                                // WorkaroundForConnect541108OnFile changes the file's ItemType and
                                // back. The retry has no handler, so a second ProjectException
                                // reaches the caller.
                                rule = vcFileConfig.Tool as IVCRulePropertyStorage;
                                return rule.GetUnevaluatedPropertyValue(propertyName);
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets or clears PlatformToolset for every selected project and writes a per-platform
        /// report to the output pane. A null propValue removes the property from each configuration
        /// and platform pair. Any other value is applied configuration by configuration. Returns
        /// E_FAIL as soon as a selected hierarchy is not a VC project or lacks build property
        /// storage, and projects handled before that keep their changes.
        /// </summary>
        internal static int SetPlatformToolsetProperty(string propValue, bool convertToIntel)
        {
            Collection<IVsHierarchy> selHiers = DteUtilities.SelectedHierarchies;
            if (selHiers == null || selHiers.Count == 0)
            {
                return VSConstants.E_FAIL;
            }

            // The pane is fetched once and shared by all projects, so their reports follow each
            // other in selection order and end with one "Done" line.
            OutputWindowPane owp = DteUtilities.GetOutputWindowPane(Resources.Resources.OutputWindowPaneTitle, true);
            string formatString;
            foreach (IVsHierarchy hier in selHiers)
            {
                Project prj = DteUtilities.IVsHierarchyToProject(hier);
                bool isAndroidTarget = Cpp.Toolsets.IsAndroidTargetProject(prj);

                VCProject vcPrj = (VCProject)prj?.Object;
                if (vcPrj == null)
                {
                    return VSConstants.E_FAIL;
                }

                // Not PCS
                if (propValue == null)
                {
                    // IVsBuildPropertyStorage is needed because the property is removed from the
                    // project file directly rather than through the VC configuration objects.
                    IVsBuildPropertyStorage bps = hier as IVsBuildPropertyStorage;
                    if (bps == null)
                    {
                        return VSConstants.E_FAIL;
                    }

                    // A failed removal throws here instead of returning an HRESULT, so the report
                    // lines below are written only after all removals for the project succeeded.
                    ErrorHandler.ThrowOnFailure(InheritPlatformToolsetProperty(prj, bps));
                
                    formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.Gap_Project, vcPrj.Name);
                    owp.OutputString(formatString + Environment.NewLine);
                    // DoEvents pumps pending window messages so the output pane can repaint while
                    // the loop is still running on the UI thread.
                    System.Windows.Forms.Application.DoEvents();
                    // Every platform name is reported as successful without a per-platform check,
                    // because InheritPlatformToolsetProperty already failed for any pair it could
                    // not remove.
                    foreach (string platformName in prj.ConfigurationManager.PlatformNames as Array)
                    {
                        formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.PlatformUpdateToMSSuccessful, platformName);
                        owp.OutputString("\t" + formatString + Environment.NewLine);
                        System.Windows.Forms.Application.DoEvents();
                    }
                    continue;
                }
                
                // These lists are new for each project, so a platform reported for one project is
                // reported again for the next.
                Collection<string> projectSupportedPlatforms = new Collection<string>();
                Collection<string> projectUnsupportedPlatforms = new Collection<string>();

                formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.Gap_Project, vcPrj.Name);
                owp.OutputString(formatString + Environment.NewLine);
                System.Windows.Forms.Application.DoEvents();

                foreach (VCConfiguration vcConfig in vcPrj.Configurations)
                {
                    VCPlatform vcPlatform = vcConfig.Platform;
                    // Configurations without a platform, or on a platform that
                    // IsUnsupportedPlatform rejects, are skipped silently and get no report line.
                    if (vcPlatform == null || Cpp.Toolsets.IsUnsupportedPlatform(vcPlatform.Name))
                    {
                        continue;
                    }

                    try
                    {
                        // Configurations are per configuration and platform, so one platform is
                        // visited once per configuration row. An InvalidOperationException from
                        // the setter is treated as that platform's failure.
                        Cpp.Toolsets.SetPlatformToolsetProperty(vcConfig, propValue, isAndroidTarget);

                        // The Contains check prints each platform once. For example, with
                        // Debug|x64 and Release|x64 both succeeding, only the first writes the x64
                        // line. A platform that fails in one configuration and succeeds in another
                        // appears in both lists.
                        if (!projectSupportedPlatforms.Contains(vcPlatform.Name))
                        {
                            projectSupportedPlatforms.Add(vcPlatform.Name);

                            if (convertToIntel)
                            {
                                formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.PlatformUpdateToIntelSuccessful, vcPlatform.Name);
                            }
                            else
                            {
                                // here we should have excluded unsupported platforms like AndroidNdk....
                                if (Cpp.Toolsets.IsAndroidTargetVSToolset(propValue) ||
                                    vcPlatform.Name == "Android")
                                {
                                    // The message is chosen by the string "Android" or by
                                    // IsAndroidTargetVSToolset on the new value, not by
                                    // isAndroidTarget of the project.
                                    formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.PlatformUpdateToGccSuccessful, vcPlatform.Name);
                                }
                                else
                                {
                                    formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.PlatformUpdateToMSSuccessful, vcPlatform.Name);
                                }
                            }
                            owp.OutputString("\t" + formatString + Environment.NewLine);
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // As with successes, a failed platform is reported only once per project.
                        if (!projectUnsupportedPlatforms.Contains(vcPlatform.Name))
                        {
                            projectUnsupportedPlatforms.Add(vcPlatform.Name);
                            formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.PlatformUpdateFailed, vcPlatform.Name);
                            owp.OutputString("\t" + formatString + Environment.NewLine);
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
               
            }
            owp.OutputString("========== " + Resources.Resources.Done + " ==========");

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Removes PlatformToolset from the project file for every configuration row and platform,
        /// for example 2 rows × 2 platforms gives 4 calls keyed "Debug|Win32" and so on. It stops
        /// at the first result that is not exactly S_OK, so S_FALSE also counts as failure. With no
        /// rows or platforms it returns S_OK.
        /// </summary>
        private static int InheritPlatformToolsetProperty(Project project, IVsBuildPropertyStorage buildPropertyStorage)
        {
            int hr = VSConstants.S_OK;
            foreach (string configName in project.ConfigurationManager.ConfigurationRowNames as Array)
            {
                foreach (string platformName in project.ConfigurationManager.PlatformNames as Array)
                {
                    string configPlatformStr = configName + "|" + platformName;
                    hr = buildPropertyStorage.RemoveProperty("PlatformToolset", configPlatformStr, (uint)_PersistStorageType.PST_PROJECT_FILE);
                    if (hr != VSConstants.S_OK)
                    {
                        return VSConstants.E_FAIL;
                    }
                }
            }
            return hr;
        }

        /// <summary>
        /// Starts a build of the active configuration with one extra property passed through
        /// vcConfig.BuildWithProperty. It requires exactly one selected project; zero or several
        /// give E_FAIL.
        /// </summary>
        internal static int BuildWithProperty(bldActionTypes actionType, string propertyName, string propertyValue, IVCBuildCompleteCallback callback)
        {
            bool skipped = false;
            var selectedProjects = DteUtilities.GetSelectedProjects(true /* forPropertyChange */, ref skipped);
            if (selectedProjects == null || selectedProjects.Count != 1)
            {
                return VSConstants.E_FAIL;
            }
            var proj = selectedProjects[0];
            if (proj == null)
            {
                return VSConstants.E_FAIL;
            }
            var config = proj.Project.ConfigurationManager.ActiveConfiguration;
            var vcProj = (VCProject)proj.Project.Object;
            // The configuration key is formed as "Name|Platform", for example "Debug|x64", to
            // match the VC configuration collection.
            VCConfiguration vcConfig = (VCConfiguration)vcProj.Configurations.Item(config.ConfigurationName + "|" + config.PlatformName);
            try
            {
                vcConfig.BuildWithProperty(actionType, propertyName, propertyValue, callback);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // A COMException from starting the build is reported as E_ABORT, so callers can
                // tell it apart from the E_FAIL of a bad selection.
                return VSConstants.E_ABORT;
            }
            return VSConstants.S_OK;
        }
        
        /// <summary>
        /// Decides which selected items a file conversion menu command can act on. In query mode
        /// (bFillListOfItems false) it returns at the first match. In fill mode it also records the
        /// active and available platforms and collects matching ids in outItems. Fill mode never
        /// sets itemWasFound, so its result is false and the collected ids are the only output.
        /// outItems and availablePlatforms must be non-null when filling.
        /// </summary>
        static bool CheckRulesForFileConversionMenuItem(IVsHierarchy hierarchy, Collection<uint> inItemIds, ref Collection<uint> outItems, ref string sActivePlatform, ref Collection<string> availablePlatforms, bool bFillListOfItems, int convertTo)
        {
            if (hierarchy == null)
            {
                return false;
            }

            EnvDTE.Project project = DteUtilities.IVsHierarchyToProject(hierarchy);
            if (project == null)
            {
                return false;
            }

            bool isAndroidTarget = Cpp.Toolsets.IsAndroidTargetProject(project);
            EnvDTE.ConfigurationManager cfgMan = project.ConfigurationManager;

            EnvDTE.Configuration activeConfig = cfgMan.ActiveConfiguration;
            string activeFullCfg = activeConfig.ConfigurationName + "|" + activeConfig.PlatformName;
            VCConfiguration vcCfg = DteUtilities.GetVCConfiguration(project, activeFullCfg);
            if (vcCfg == null)
            {
                return false;
            }

            if (!DteUtilities.IsApplicationOrLibrary(vcCfg))
            {
                return false;
            }
            
            // The toolset is read once for the active configuration and used for every item, so
            // all items are judged against the same project setting.
            var activeToolset = Cpp.Toolsets.GetToolsetTypeByName(Cpp.Toolsets.GetPlatformToolsetPropertyValue(hierarchy, activeFullCfg));
                
            if (bFillListOfItems)
            {
                sActivePlatform = activeConfig.PlatformName;

                foreach (string platformName in cfgMan.PlatformNames as Array)
                {
                    availablePlatforms.Add(platformName);
                }
            }

            bool itemWasFound = false;

            foreach (uint inId in inItemIds)
            {
                bool bUseMSVCCompilerForFile = false;
                object projectItemRef;
                // A failing GetProperty throws; ids whose ExtObject is null are skipped without
                // error.
                ErrorHandler.ThrowOnFailure(hierarchy.GetProperty(inId, (int)__VSHPROPID.VSHPROPID_ExtObject, out projectItemRef));

                if (projectItemRef != null)
                {
                    var projectItem = (EnvDTE.ProjectItem)projectItemRef;
                    VCFile vcFile = projectItem.Object as VCFile;
                    if (vcFile != null && vcFile.FileType == eFileType.eFileTypeCppCode)
                    {
                        // UseMSVC is read only under a toolset accepted by IsIntelToolset. Under
                        // any other toolset bUseMSVCCompilerForFile stays false.
                        if (Cpp.Toolsets.IsIntelToolset(activeToolset))
                        {
                            // A file without a configuration matching activeFullCfg is skipped
                            // rather than failing the whole check.
                            VCFileConfiguration vcFileConfig = vcFile.FileConfigurations.Item(activeFullCfg);
                            if (vcFileConfig == null)
                            {
                                continue;
                            }

                            IVCRulePropertyStorage compilerTool = vcFileConfig.Tool;
                            string usemsvcStrValue = "";
                            try
                            {
                                usemsvcStrValue = compilerTool.GetUnevaluatedPropertyValue("UseMSVC");
                            }
                            catch (Microsoft.VisualStudio.ProjectSystem.ProjectException)
                            {
                                // Workaround for Connect - 541108
                                WorkaroundForConnect541108OnFile(vcFile, activeFullCfg);

                                // retry
                                compilerTool = vcFileConfig.Tool;
                                usemsvcStrValue = compilerTool.GetUnevaluatedPropertyValue("UseMSVC");
                            }
                            // The flag becomes true only when the file's UseMSVC is "true", and
                            // it is only evaluated when the active toolset is an Intel one. Under
                            // any other toolset it stays false.
                            if (string.Equals(usemsvcStrValue, "true", StringComparison.OrdinalIgnoreCase))
                            {
                                bUseMSVCCompilerForFile = true;
                            }
                        }

                        // For a conversion to eToMsBuildMSVC, every C++ file not already set to
                        // UseMSVC qualifies, whatever the active toolset. Such files never reach
                        // the check below because each path here continues or returns.
                        if (convertTo == (int)eConvertTo.eToMsBuildMSVC)
                        {
                            if (bUseMSVCCompilerForFile)
                            {
                                // do not add since file already uses MS VC++ toolset
                                continue;
                            }
                            else
                            {
                                if (bFillListOfItems)
                                {
                                    outItems.Add(inId);
                                    continue;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }

                        // For the other targets a file qualifies when it already uses UseMSVC or
                        // the project uses the MSVC toolset. In fill mode it is added without the
                        // project-type check applied below.
                        if (bUseMSVCCompilerForFile || activeToolset == Cpp.Toolsets.EToolsetType.MSVC)
                        {
                            if (bFillListOfItems)
                            {
                                outItems.Add(inId);
                            }
                            else
                            {
                                // In query mode the project type must match the target.
                                // eToMsBuildICL needs a project that is not an Android target, and
                                // eToMsBuildICLAndroid needs one that is. A mismatch keeps
                                // scanning the remaining items.
                                if (convertTo == (int)eConvertTo.eToMsBuildICL)
                                {
                                    if (!isAndroidTarget)
                                    {
                                        itemWasFound = true;
                                        break;
                                    }
                                }
                                else if (convertTo == (int)eConvertTo.eToMsBuildICLAndroid)
                                {
                                    if (isAndroidTarget)
                                    {
                                        itemWasFound = true;
                                        break;
                                    }
                                }                                   
                            }
                        }
                    }
                }
            }
            return itemWasFound;
        }

        /// <summary>
        /// Returns the automation ProjectItem for an item id, or null when the hierarchy is not a
        /// VC project or the item has no automation object. A failing GetGuidProperty or
        /// GetProperty throws through ThrowOnFailure.
        /// </summary>
        static EnvDTE.ProjectItem GetProjectItem(IVsHierarchy hierarchy, uint pitemid)
        {
            // If project system does not support this property, 
            // the project cannot possibly have project items inside.
            Guid guidProjectIDGuid;
            ErrorHandler.ThrowOnFailure(hierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_TypeGuid, out guidProjectIDGuid));

            // The project type GUID is compared with the VC project UI context GUID, so non-C++
            // projects give null before any item lookup.
            if (!guidProjectIDGuid.Equals(VSConstants.UICONTEXT.VCProject_guid))
            {
                return null;
            }

            // Get the project item.
            object objProj;
            ErrorHandler.ThrowOnFailure(hierarchy.GetProperty(pitemid, (int)__VSHPROPID.VSHPROPID_ExtObject, out objProj));
            if (objProj == null)
            {
                return null;
            }

            // this is a project item.
            return (ProjectItem)objProj;
        }

        /// <summary>
        /// Returns null either when GetProjectItem does or when the item's Object is not a VCFile,
        /// such as a folder.
        /// </summary>
        static VCFile GetVCFile(IVsHierarchy hierarchy, uint pitemid)
        {
            ProjectItem projectItem = GetProjectItem(hierarchy, pitemid);
            if (projectItem != null)
            {
                return projectItem.Object as VCFile;
            }
            return null;
        }

        /// <summary>
        /// Reads the current shell selection and passes its item ids to
        /// CheckRulesForFileConversionMenuItem. The out hierarchy is assigned on every path, null
        /// when nothing usable is selected. A selection of the project root, or the
        /// VSITEMID_SELECTION marker without a multi-select object, returns false.
        /// </summary>
        internal static bool GetFileConversionMenuItemInfo(out IVsHierarchy hierarchy, ref Collection<uint> itemsToConvert, ref string activePlatformName, ref Collection<string> availablePlatforms, bool fillItemsMap, int convertTo)
        {
            IntPtr parentHierPtr;
            uint itemId;
            IVsMultiItemSelect multiItemSelect;
            IntPtr selContainerPtr;
            // A failed call or a zero hierarchy pointer both mean no usable selection.
            if (DteUtilities.MonitorSelection.GetCurrentSelection(out parentHierPtr, out itemId, out multiItemSelect, out selContainerPtr) != VSConstants.S_OK || parentHierPtr == IntPtr.Zero)
            {
                hierarchy = null;
                return false;
            }
            // Both returned pointers go through TakeObject, including the selection container
            // whose object is not used afterwards.
            hierarchy = DteUtilities.TakeObject(parentHierPtr) as IVsHierarchy;
            DteUtilities.TakeObject(selContainerPtr);
            if (hierarchy == null)
            {
                return false;
            }

            if (multiItemSelect == null)
            {
                if (VSConstants.VSITEMID_SELECTION == itemId || VSConstants.VSITEMID_ROOT == itemId)
                {
                    return false;
                }
                Collection<uint> inItemIds = new Collection<uint>();
                inItemIds.Add(itemId);
                return CheckRulesForFileConversionMenuItem(hierarchy, inItemIds, ref itemsToConvert, ref activePlatformName, ref availablePlatforms, fillItemsMap, convertTo);
            }

            uint numberOfItemsSelected;
            int isSingleHierarchyInt;
            // A multi-selection is accepted only when it has at least one item and all items lie
            // in one hierarchy, because the rule check runs against that single hierarchy.
            if ((multiItemSelect.GetSelectionInfo(out numberOfItemsSelected, out isSingleHierarchyInt) != VSConstants.S_OK) || numberOfItemsSelected <= 0 || isSingleHierarchyInt == 0)
            {
                return false;
            }

            VSITEMSELECTION[] vsItemSelection = new VSITEMSELECTION[numberOfItemsSelected];
            // GSI_fOmitHierPtrs asks for item ids only, without a hierarchy pointer for each
            // entry; the hierarchy was taken from the current selection above.
            __VSGSIFLAGS gsiFlags = __VSGSIFLAGS.GSI_fOmitHierPtrs;
            if (multiItemSelect.GetSelectedItems((uint)gsiFlags, numberOfItemsSelected, vsItemSelection) != VSConstants.S_OK)
            {
                return false;
            }

            Collection<uint> localItemIds = new Collection<uint>();
            // The array is sized to the count reported by GetSelectionInfo, and all of its entries
            // are copied as ids.
            for (uint i = 0; i < numberOfItemsSelected; i++)
            {
                localItemIds.Add(vsItemSelection[i].itemid);
            }

            return CheckRulesForFileConversionMenuItem(hierarchy, localItemIds, ref itemsToConvert, ref activePlatformName, ref availablePlatforms, fillItemsMap, convertTo);
        }

        /// <summary>
        /// Writes a header for the project, then one success line for each platform in
        /// projectSupportedPlatforms, then one failure line for each platform in
        /// projectUnsupportedPlatforms. It uses the same pane title and resource strings as the
        /// project-level toolset change.
        /// </summary>
        static void DisplayConversionSummary(string projectName, Collection<string> projectSupportedPlatforms, Collection<string> projectUnsupportedPlatforms, bool convertToIntel)
        {
            OutputWindowPane owp = DteUtilities.GetOutputWindowPane(
                Resources.Resources.OutputWindowPaneTitle, true);

            string formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.Files_From_Project,
                                                projectName);
            owp.OutputString(formatString + Environment.NewLine);
            foreach (string platformName in projectSupportedPlatforms)
            {
                if (convertToIntel)
                {
                    formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.PlatformUpdateToIntelSuccessful,
                                                 platformName);
                }
                else
                {
                    formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.PlatformUpdateToMSSuccessful,
                                               platformName);
                }

                owp.OutputString("\t" + formatString + Environment.NewLine);
            }
            foreach (string platformName in projectUnsupportedPlatforms)
            {
                formatString = string.Format(CultureInfo.CurrentCulture, Resources.Resources.PlatformUpdateFailed,
                    platformName);
                owp.OutputString("\t" + formatString + Environment.NewLine);
            }
        }

        /// <summary>
        /// Applies propertyValue as PlatformToolset and returns a map from configuration name to
        /// the bool that Cpp.Toolsets.SetPlatformToolsetProperty returned. Throws
        /// InvalidOperationException when the hierarchy is not a VC project.
        /// </summary>
        internal static Dictionary<string, bool> SetPlatformToolsetProperty(IVsHierarchy hierarchy, bool activeConfigurationOnly, string propertyValue, ref Collection<string> projectSupportedPlatforms, ref Collection<string> projectUnsupportedPlatforms)
        {
            // get internal project
            Project project = DteUtilities.IVsHierarchyToProject(hierarchy);
            if (project == null)
            {
                throw new InvalidOperationException("Can't set Platform Toolset property.");
            }

            VCProject vcPrj = project.Object as VCProject;

            if (vcPrj == null)
            {
                throw new InvalidOperationException("Can't set Platform Toolset property.");
            }

            bool isAndroidTarget = Cpp.Toolsets.IsAndroidTargetProject(project);

            //stores which configurations were changed, so we are going to update those files only that belong to these configurations only
            Dictionary<string, bool>  changedCfgs = new Dictionary<string, bool>();

            IVCCollection vcConfigs = vcPrj.Configurations;

            // In active-only mode the setter is not wrapped in a try, so its
            // InvalidOperationException reaches the caller. The platform lists are left untouched,
            // and the map always has exactly one entry keyed like "Debug|x64".
            if (activeConfigurationOnly)
            {
                Configuration activeCfg = project.ConfigurationManager.ActiveConfiguration;
                string activeFullCfg = activeCfg.ConfigurationName + "|" + activeCfg.PlatformName;
                bool locChg = Cpp.Toolsets.SetPlatformToolsetProperty(vcConfigs.Item(activeFullCfg), propertyValue, isAndroidTarget);
                changedCfgs.Add(activeFullCfg, locChg);
                return changedCfgs;
            }

            // Configurations on unsupported platforms are left out of the map entirely. Those that
            // throw are recorded as unsupported and also left out, so only configurations whose
            // setter returned normally are updated later.
            foreach (VCConfiguration cfg in vcConfigs)
            {
                if (!Cpp.Toolsets.IsUnsupportedPlatform(cfg.Platform.Name))
                {                    
                    bool locChg = false;
                    try
                    {
                        locChg = Cpp.Toolsets.SetPlatformToolsetProperty(cfg, propertyValue, isAndroidTarget);
                        if (!projectSupportedPlatforms.Contains(cfg.Platform.Name))
                        {
                            projectSupportedPlatforms.Add(cfg.Platform.Name);
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        if (!projectUnsupportedPlatforms.Contains(cfg.Platform.Name))
                        {
                            projectUnsupportedPlatforms.Add(cfg.Platform.Name);
                        }
                        continue;
                    }
                    // Keys here come from cfg.Name, while the active-only path builds its key from
                    // the configuration and platform names.
                    changedCfgs.Add(cfg.Name, locChg);
                }
            }

            return changedCfgs;                
        }

        /// <summary>
        /// Changes the configuration's ConfigurationType to a different value and then writes the
        /// original value back. For example, "Application" becomes "StaticLibrary" and then
        /// "Application" again, while "StaticLibrary" or any other type goes through "Application".
        /// </summary>
        internal static void WorkaroundForConnect541108(VCConfiguration vcConfig)
        {
            if (vcConfig == null)
            {
                throw new ArgumentNullException("vcConfig");
            }
            // Toggle the configuration type and restore it
            IVCRulePropertyStorage myGeneral = vcConfig.Rules.Item("ConfigurationGeneral");
            string cfgType = myGeneral.GetUnevaluatedPropertyValue("ConfigurationType");

            if (cfgType == "Application" || cfgType == "DynamicLibrary")
            {
                myGeneral.SetPropertyValue("ConfigurationType", "StaticLibrary");
            }
            else
            {
                myGeneral.SetPropertyValue("ConfigurationType", "Application");           
            }

            // The rule storage is fetched again before the restore, so the original value is
            // written through a fresh object after the first change.
            myGeneral = vcConfig.Rules.Item("ConfigurationGeneral");
            myGeneral.SetPropertyValue("ConfigurationType", cfgType);           
        }

        /// <summary>
        /// Temporarily switches the file's ItemType and reads one property under the temporary
        /// type, then restores the original type. "ClCompile" goes through "CustomBuild" with a
        /// "Command" read, and any other type goes through "ClCompile" with a "WarningLevel" read.
        /// Callers fetch the file's compiler tool again afterwards.
        /// </summary>
        internal static void WorkaroundForConnect541108OnFile(VCFile vcFile, string configuration)
        {
            string fileType = vcFile.ItemType;

            if (fileType == "ClCompile")
            {
                vcFile.ItemType = "CustomBuild";
                DteUtilities.GetPropertyValue(vcFile, configuration, "Command");
            }
            else
            {
                vcFile.ItemType = "ClCompile";
                DteUtilities.GetPropertyValue(vcFile, configuration, "WarningLevel");
            }
            // Restoring the original ItemType leaves the file's item type as it was before the
            // call.
            vcFile.ItemType = fileType;
        }
        
        /// <summary>
        /// Sets UseMSVC to "true" at project level for each configuration whose map value is true;
        /// entries with false are skipped. Stops at the first failing configuration, and earlier
        /// ones keep the new value.
        /// </summary>
        internal static int SetUseMSVCPropertyToYes(IVsHierarchy hierarchy, Dictionary<string, bool> changedCfgs)
        {
            int hr = VSConstants.S_OK;

            // get internal project
            Project project = DteUtilities.IVsHierarchyToProject(hierarchy);
            if (project == null)
            {
                return VSConstants.E_FAIL;
            }

            VCProject vcPrj = (VCProject)project.Object;
            if (vcPrj == null)
            {
                return VSConstants.E_FAIL;
            }

            IVCCollection vcConfigs = vcPrj.Configurations;

            foreach (KeyValuePair<String, bool> kvp in changedCfgs)
            {
                //Set UseMSVC only for configurations that are changed - with proper platform toolset
                if (kvp.Value)
                {
                    // The map key is used directly as the configuration name. SetProperty fails
                    // only when that lookup gives null.
                    hr = SetProperty(vcConfigs.Item(kvp.Key), "UseMSVC", "true");
                    if (ErrorHandler.Failed(hr))
                    {
                        return hr;
                    }
                }
            }

            return hr;
        }

        /// <summary>
        /// Writes one project-level compiler property. The current value is compared evaluated, so
        /// a value that already evaluates to sPropValue through inheritance is not written again
        /// into the project.
        /// </summary>
        static int SetProperty(VCConfiguration vcConfig, string sPropName, string sPropValue)
        {
            if (vcConfig == null)
            {
                return VSConstants.E_FAIL;
            }
            VCCLCompilerTool vcTool = vcConfig.Tools.Item("VCCLCompilerTool") as VCCLCompilerTool;
            IVCRulePropertyStorage vcRuleCompilerTool = vcTool as IVCRulePropertyStorage;

            // if value is already set, no need to reset it
            if (vcRuleCompilerTool.GetEvaluatedPropertyValue(sPropName) != sPropValue)
            {
                vcRuleCompilerTool.SetPropertyValue(sPropName, sPropValue);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Sets UseMSVC on each listed file for every configuration in the map, whether its value
        /// is true or false. A file without one of those configurations returns E_FAIL, and earlier
        /// files keep their changes.
        /// </summary>
        internal static int SetUseMSVCProperty(IVsHierarchy hierarchy, IList<VCFile> itemsToConvert, Dictionary<string, bool> changedCfgs, bool propertyValue)
        {
            if (hierarchy == null)
            {
                return VSConstants.E_FAIL;
            }

            foreach (VCFile file in itemsToConvert)
            {
                foreach (KeyValuePair<String, bool> kvp in changedCfgs)
                {
                    VCFileConfiguration vcFileConfig = file.FileConfigurations.Item(kvp.Key);
                    // E_FAIL here ends the whole call, not just this file.
                    if (vcFileConfig == null)
                    {
                        return VSConstants.E_FAIL;
                    }

                    IVCRulePropertyStorage compilerTool = vcFileConfig.Tool;
                    string usemsvcStrValue = "";
                    try
                    {
                        usemsvcStrValue = compilerTool.GetUnevaluatedPropertyValue("UseMSVC");
                    }
                    catch (Microsoft.VisualStudio.ProjectSystem.ProjectException)
                    {
                        // Workaround for Connect - 541108
                        WorkaroundForConnect541108OnFile(file, kvp.Key);

                        // retry
                        compilerTool = vcFileConfig.Tool;
                        usemsvcStrValue = compilerTool.GetUnevaluatedPropertyValue("UseMSVC");
                    }
                    // bool.ToString gives "True" or "False", so the case-insensitive compare
                    // matches a stored "true" or "false". The value written is lowered to "true"
                    // or "false".
                    if (!string.Equals(usemsvcStrValue, propertyValue.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        compilerTool.SetPropertyValue("UseMSVC", propertyValue.ToString().ToLower());
                    }
                }
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// For each configuration in the map, finds the first C++ file in the project whose
        /// PrecompiledHeader is "Create" and reads its UseMSVC. It then sets the other listed files
        /// to "Use" or "NotUsing". This runs after SetUseMSVCProperty in the conversion chain, so
        /// the creating file's value is already the new one when it is itself converted.
        /// </summary>
        internal static int UpdatePCHInformation(IVsHierarchy hierarchy, Dictionary<string, bool> changedCfgs, IList<VCFile> itemsToConvert, bool convertToIntel)
        {
            if (hierarchy == null)
            {
                return VSConstants.E_FAIL;
            }

            // get Hierarchy node VC files
            List<VCFile> vcFiles = new List<VCFile>();
            // All C++ files in the project are scanned, not only the converted ones, because the
            // file that creates the precompiled header may be outside the selection.
            int hr = CollectHierNodeVCFiles(hierarchy, ref vcFiles, VSConstants.VSITEMID_ROOT);
            if (ErrorHandler.Failed(hr))
            {
                return hr;
            }

            // go through vc files for next config
            foreach (KeyValuePair<String, bool> kvp in changedCfgs)
            {
                // If no file has "Create" for a configuration, nothing is changed for it. A file
                // missing the configuration returns E_FAIL.
                foreach (VCFile vcFile in vcFiles)
                {
                    VCFileConfiguration vcFileConfig = vcFile.FileConfigurations.Item(kvp.Key);
                    if (vcFileConfig == null)
                    {
                        return VSConstants.E_FAIL;
                    }
                    IVCRulePropertyStorage comptool = vcFileConfig.Tool;
                    try
                    {
                        string pchStrVal = comptool.GetUnevaluatedPropertyValue("PrecompiledHeader");
                        // The compare is ordinal and case-sensitive, so only the exact string
                        // "Create" marks the creating file.
                        if (string.Equals(pchStrVal, "Create"))
                        {
                            string usemsVal;
                            try
                            {
                                usemsVal = comptool.GetUnevaluatedPropertyValue("UseMSVC");
                            }
                            catch (Microsoft.VisualStudio.ProjectSystem.ProjectException)
                            {
                                // Workaround for Connect - 541108
                                WorkaroundForConnect541108OnFile(vcFile, kvp.Key);

                                // retry
                                comptool = vcFileConfig.Tool;
                                usemsVal = comptool.GetUnevaluatedPropertyValue("UseMSVC");
                            }                            
                            
                            // For a conversion with convertToIntel true, the converted files get
                            // UseMSVC false. A creating file with "false" differs from "True", so
                            // they get "Use"; one with "true" matches, so they get "NotUsing".
                            // With convertToIntel false the roles swap. The converted files keep
                            // the header only when their compiler matches its creator's.
                            if (!string.Equals(usemsVal, convertToIntel.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                hr = SetPCHInformation(hierarchy, kvp.Key, itemsToConvert, "Use");
                            }
                            else
                            {
                                hr = SetPCHInformation(hierarchy, kvp.Key, itemsToConvert, "NotUsing");
                            }
                            if (ErrorHandler.Failed(hr))
                            {
                                return hr;
                            }

                            // switching between compilers should only enable/disable switch to PCH file, this PCH file should stay the same
                            // so we do not need to loop through each file  -  we do this only for PCH file.
                            break;
                        }
                    }
                    catch (Microsoft.VisualStudio.ProjectSystem.ProjectException)
                    {
                        // A ProjectException from the PrecompiledHeader read, or from the UseMSVC
                        // retry, ends the call with E_FAIL.
                        return VSConstants.E_FAIL;
                    }
                }
            }
            return hr;
        }

        /// <summary>
        /// Writes PrecompiledHeader = sPropValue in one configuration for each listed file. Files
        /// that create the header are skipped, and a file already holding the value is not written
        /// again.
        /// </summary>
        internal static int SetPCHInformation(IVsHierarchy hierarchy, string cfg, IList<VCFile> itemsToConvert, string sPropValue)
        {
            if (hierarchy == null)
            {
                return VSConstants.E_FAIL;
            }

            foreach (VCFile file in itemsToConvert)
            {
                VCFileConfiguration vcFileConfig = file.FileConfigurations.Item(cfg);
                if (vcFileConfig == null)
                {
                    return VSConstants.E_FAIL;
                }

                IVCRulePropertyStorage compilerTool = vcFileConfig.Tool;

                try
                {
                    string pchStrValue = compilerTool.GetUnevaluatedPropertyValue("PrecompiledHeader");
                    // Skipping "Create" keeps the creating file as the header's source even when
                    // it is in the converted list.
                    if (string.Equals(pchStrValue, "Create"))
                    {
                        continue;
                    }

                    if (!string.Equals(pchStrValue, sPropValue))
                    {
                        compilerTool.SetPropertyValue("PrecompiledHeader", sPropValue);
                    }
                }
                catch (Microsoft.VisualStudio.ProjectSystem.ProjectException)
                {
                    return VSConstants.E_FAIL;
                }
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// After files move to UseMSVC, checks each configuration in the map for any C++ file still
        /// set to UseMSVC "false". When none remain, toolsetValue is applied again as
        /// PlatformToolset to that configuration. Throws InvalidOperationException when the project
        /// cannot be resolved at that point.
        /// </summary>
        internal static int UpdateProjectToolsetInformationAfterFilesUpdate(IVsHierarchy hierarchy, Dictionary<string, bool> changedCfgs, IList<VCFile> itemsToConvert, string toolsetValue)
        {
            if (hierarchy == null)
            {
                return VSConstants.E_FAIL;
            }
            List<VCFile> vcFiles = new List<VCFile>();

            int hr = CollectHierNodeVCFiles(hierarchy, ref vcFiles, VSConstants.VSITEMID_ROOT);
            if (ErrorHandler.Failed(hr))
            {
                return hr;
            }
            foreach (KeyValuePair<string, bool> kvp in changedCfgs)
            {
                // The flag is reset for each configuration, so the check and the toolset reset are
                // decided per configuration.
                bool hasIntelCompiledFiles = false;

                // go through vc files for cfg
                foreach (VCFile vcFile in vcFiles)
                {
                    VCFileConfiguration vcFileConfig = vcFile.FileConfigurations.Item(kvp.Key);
                    if (vcFileConfig == null)
                    {
                        return VSConstants.E_FAIL;
                    }

                    IVCRulePropertyStorage compilerTool = vcFileConfig.Tool;

                    try
                    {
                        string usemsvcStrValue;
                        try
                        {
                            usemsvcStrValue = compilerTool.GetUnevaluatedPropertyValue("UseMSVC");
                        }
                        catch (Microsoft.VisualStudio.ProjectSystem.ProjectException)
                        {
                            // Workaround for Connect - 541108
                            WorkaroundForConnect541108OnFile(vcFile, kvp.Key);

                            // retry
                            compilerTool = vcFileConfig.Tool;
                            usemsvcStrValue = compilerTool.GetUnevaluatedPropertyValue("UseMSVC");
                        }

                        // Only an explicit "false", in any case, counts. Files with "true" or
                        // another value do not keep the configuration on its current toolset.
                        if (string.Equals(usemsvcStrValue, "false", StringComparison.OrdinalIgnoreCase))
                        {
                            hasIntelCompiledFiles = true;
                            break;
                        }
                    }
                    catch (Microsoft.VisualStudio.ProjectSystem.ProjectException)
                    {
                        return VSConstants.E_FAIL;
                    }
                }

                // did not find any files built with the Intel compiler: call platform toolset setting method again
                // for pcs2.0, this call forces to clean up settings (we do not expect to have C/C++ mixed projects here)
                if (!hasIntelCompiledFiles)
                {
                    // get internal project
                    Project project = DteUtilities.IVsHierarchyToProject(hierarchy);
                    // The project is looked up only for configurations that need the reset, and
                    // again for each one.
                    if (project == null)
                    {
                        throw new InvalidOperationException("Can't set Platform Toolset property.");
                    }

                    VCProject vcPrj = project.Object as VCProject;

                    if (vcPrj == null)
                    {
                        throw new InvalidOperationException("Can't set Platform Toolset property.");
                    }

                    bool isAndroidTarget = Cpp.Toolsets.IsAndroidTargetProject(project);

                    IVCCollection vcConfigs = vcPrj.Configurations;
                    foreach (VCConfiguration cfg in vcConfigs)
                    {
                        if (!Cpp.Toolsets.IsUnsupportedPlatform(cfg.Platform.Name))
                        {
                            // The key is matched against "ConfigurationName|PlatformName", for
                            // example "Release|x64", so only the configuration being checked is
                            // reset.
                            if (cfg.ConfigurationName + "|" + cfg.Platform.Name == kvp.Key)
                            {
                                Cpp.Toolsets.SetPlatformToolsetProperty(cfg, toolsetValue, isAndroidTarget);     
                            }
                        }
                    }  
                }
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Collects C++ source files below nRootItemId by visiting its first child and then its
        /// next sibling. Together with AddHierNodeVCFiles it reaches every node: root → first child
        /// A → A's subtree → A's sibling B → B's subtree, and so on.
        /// </summary>
        static int CollectHierNodeVCFiles(IVsHierarchy hierarchy, ref List<VCFile> vcFiles, uint nRootItemId = VSConstants.VSITEMID_ROOT)
        {
            int hr = AddHierNodeVCFiles(hierarchy, ref vcFiles, nRootItemId, __VSHPROPID.VSHPROPID_FirstChild);
            if (ErrorHandler.Failed(hr))
            {
                return hr;
            }
            return AddHierNodeVCFiles(hierarchy, ref vcFiles, nRootItemId, __VSHPROPID.VSHPROPID_NextSibling);
        }

        /// <summary>
        /// Follows one link (first child or next sibling) from nRootItemId, adds the node found if
        /// it is a C++ source file, and then recurses into it through CollectHierNodeVCFiles.
        /// Recursion depth grows with each sibling as well as each nesting level.
        /// </summary>
        static int AddHierNodeVCFiles(IVsHierarchy hierarchy, ref List<VCFile> vcFiles, uint nRootItemId, __VSHPROPID vsHPropId)
        {
            int hr = VSConstants.S_OK;
            object objItemId;

            // A failed link lookup is returned to the caller. A missing link (null or
            // VSITEMID_NIL) ends this branch with the current hr.
            hr = hierarchy.GetProperty(nRootItemId, (int)vsHPropId, out objItemId);
            if (hr == VSConstants.S_OK && objItemId != null)
            {
                // The item id comes back boxed as an int, so it is unboxed as int and then
                // converted. VSITEMID_NIL is the all-ones uint, which is -1 as an int.
                uint uItemId = (uint)(int)objItemId;
                if (uItemId != VSConstants.VSITEMID_NIL)
                {
                    object prjRefItem;
                    hr = hierarchy.GetProperty(uItemId, (int)__VSHPROPID.VSHPROPID_ExtObject, out prjRefItem);
                    if (hr == VSConstants.S_OK)
                    {
                        if (prjRefItem != null)
                        {
                            var vcFile = ((ProjectItem)prjRefItem).Object as VCFile;
                            if(vcFile != null && vcFile.FileType == eFileType.eFileTypeCppCode)
                            {
                                vcFiles.Add(vcFile);
                            }
                        }
                    }
                    // The result of the ExtObject lookup is not returned; the walk continues into
                    // the node even when that lookup failed.
                    return CollectHierNodeVCFiles(hierarchy, ref vcFiles, uItemId);
                }
            }
            return hr;
        }

        /// <summary>
        /// Converts item ids to VCFile objects and appends them to itemsToConvert. Returns E_FAIL
        /// at the first id without an automation object or that is not a C++ source file. Files
        /// already appended stay in the list.
        /// </summary>
        internal static int ItemIdsToVCFiles(IVsHierarchy hierarchy, ref IList<VCFile> itemsToConvert, IList<uint> itemNamesToConvert)
        {
            int hr;
            foreach (uint uItemId in itemNamesToConvert)
            {
                object prjRefItem;
                hr = hierarchy.GetProperty(uItemId, (int)__VSHPROPID.VSHPROPID_ExtObject, out prjRefItem);
                if (hr != VSConstants.S_OK || prjRefItem == null)
                {
                    return VSConstants.E_FAIL;
                }
                
                var vcFile = ((ProjectItem)prjRefItem).Object as VCFile;
                if (vcFile == null || vcFile.FileType != eFileType.eFileTypeCppCode)
                {
                    return VSConstants.E_FAIL;
                }
                itemsToConvert.Add(vcFile);               
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Moves the given files to the toolset named by selectedToolset. The project toolset is
        /// set first; configurations that changed get UseMSVC "true" at project level, then the
        /// listed files get "false", then PCH settings are reconciled. Nothing past the toolset
        /// step runs when no configuration ends up in the map. Failures from the later steps throw.
        /// </summary>
        internal static void SetFilesToUseIntelCompiler(IVsHierarchy hierarchy, bool activeConfigurationOnly, string selectedToolset, IList<uint> itemIdsToConvert, IList<VCFile> itemsToConvert = null)
        {
            Collection<string> projectSupportedPlatforms = new Collection<string>();
            Collection<string> projectUnsupportedPlatforms = new Collection<string>();

            Dictionary<string, bool> changedCfgs = SetPlatformToolsetProperty(hierarchy, activeConfigurationOnly, selectedToolset, ref projectSupportedPlatforms, ref projectUnsupportedPlatforms);
            if (changedCfgs.Count > 0)
            {
                // When ids are given they replace any itemsToConvert passed in; otherwise the
                // caller's list is used as is.
                if (itemIdsToConvert != null)
                {
                    itemsToConvert = new List<VCFile>();
                    ErrorHandler.ThrowOnFailure(ItemIdsToVCFiles(hierarchy, ref itemsToConvert, itemIdsToConvert));
                }

                // The project-level default is set before the per-file overrides, so only the
                // listed files differ from the rest of the configuration.
                ErrorHandler.ThrowOnFailure(SetUseMSVCPropertyToYes(hierarchy, changedCfgs));
                ErrorHandler.ThrowOnFailure(SetUseMSVCProperty(hierarchy, itemsToConvert, changedCfgs, false));
                // This must follow the per-file UseMSVC change, because UpdatePCHInformation reads
                // the creating file's current value.
                ErrorHandler.ThrowOnFailure(UpdatePCHInformation(hierarchy, changedCfgs, itemsToConvert, true));

                // The summary is written only when all configurations were processed; in
                // active-only mode the platform lists stay empty.
                if (!activeConfigurationOnly)
                {
                    Project project = DteUtilities.IVsHierarchyToProject(hierarchy);
                    if (project != null)
                    {
                        DisplayConversionSummary(project.Name, projectSupportedPlatforms, projectUnsupportedPlatforms, true);
                    }
                }
            }            
        }

        /// <summary>
        /// Moves the given files back to UseMSVC "true", reconciles PCH settings, then resets
        /// PlatformToolset to selectedToolset on configurations left with no file set to "false".
        /// Throws InvalidOperationException when the hierarchy is not a VC project.
        /// </summary>
        internal static void SetFilesToUseMSVCCompiler(IVsHierarchy hierarchy, bool activeConfigurationOnly, string selectedToolset, IList<uint> itemIdsToConvert, IList<VCFile> itemsToConvert = null)
        {
            Dictionary<string, bool> changedCfgs = new Dictionary<string, bool>();

            Project project = DteUtilities.IVsHierarchyToProject(hierarchy);
            if (project == null)
            {
                throw new InvalidOperationException("Can't set Platform Toolset property.");
            }
            VCProject vcProj = project.Object as VCProject;
            if (vcProj == null)
            {
                throw new InvalidOperationException("Can't set Platform Toolset property.");
            }

            IVCCollection vcConfigs = vcProj.Configurations;
            Collection<string> projectSupportedPlatforms = new Collection<string>();
            Collection<string> projectUnsupportedPlatforms = new Collection<string>();

            // In active-only mode the active configuration is added without checking its type or
            // toolset.
            if (activeConfigurationOnly)
            {
                Configuration config = project.ConfigurationManager.ActiveConfiguration;
                string activeFullCfg = config.ConfigurationName + "|" + config.PlatformName;
                changedCfgs.Add(activeFullCfg, true);

            }
            else
            {
                foreach (VCConfiguration cfg in vcConfigs)
                {
                    if (!Cpp.Toolsets.IsUnsupportedPlatform(cfg.Platform.Name))
                    {
                        string activeFullCfg = cfg.ConfigurationName + "|" + cfg.Platform.Name;

                        // When processing all configurations, only application or library
                        // configurations whose current toolset is accepted by IsIntelToolset are
                        // changed. projectUnsupportedPlatforms is never filled here, so the
                        // summary lists successes only.
                        if (DteUtilities.IsApplicationOrLibrary(cfg) &&
                           Cpp.Toolsets.IsIntelToolset(Cpp.Toolsets.GetToolsetTypeByName(Cpp.Toolsets.GetPlatformToolsetPropertyValue(hierarchy, activeFullCfg))))
                        {

                            changedCfgs.Add(cfg.Name, true);
                            if (!projectSupportedPlatforms.Contains(cfg.Platform.Name))
                            {
                                projectSupportedPlatforms.Add(cfg.Platform.Name);
                            }
                        }
                    }
                }
            }

            if (changedCfgs.Count > 0)
            {
                if (itemIdsToConvert != null)
                {
                    itemsToConvert = new List<VCFile>();
                    ErrorHandler.ThrowOnFailure(ItemIdsToVCFiles(hierarchy, ref itemsToConvert, itemIdsToConvert));
                }

                // Here UseMSVC is set per file only; the project-level value is left as it is.
                ErrorHandler.ThrowOnFailure(SetUseMSVCProperty(hierarchy, itemsToConvert, changedCfgs, true));
                ErrorHandler.ThrowOnFailure(UpdatePCHInformation(hierarchy, changedCfgs, itemsToConvert, false));
                // This runs last because it reads the UseMSVC values written just above to decide
                // whether the toolset can be reset.
                ErrorHandler.ThrowOnFailure(UpdateProjectToolsetInformationAfterFilesUpdate(hierarchy, changedCfgs, itemsToConvert, selectedToolset));
                if (!activeConfigurationOnly)
                {
                    DisplayConversionSummary(project.Name, projectSupportedPlatforms, projectUnsupportedPlatforms, false);
                }
            }
        }
    }
}
