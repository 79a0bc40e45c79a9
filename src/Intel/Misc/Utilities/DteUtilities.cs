using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VCProjectEngine;

namespace Intel.Misc.Utilities
{
    /// <summary>
    /// Reads Visual Studio's selection, projects, configurations and output window through the
    /// shell's global services.
    /// </summary>
    public static class DteUtilities
    {
        /// <summary>
        /// The shell's selection service, or null when it is not available.
        /// </summary>
        public static IVsMonitorSelection MonitorSelection
        {
            get { return Package.GetGlobalService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection; }
        }

        /// <summary>
        /// The hierarchies of the selected items, each once, in selection order. Items outside any
        /// hierarchy (the solution node) are left out; null when there is no selection service.
        /// </summary>
        public static Collection<IVsHierarchy> SelectedHierarchies
        {
            get
            {
                if (MonitorSelection == null)
                {
                    return null;
                }
                Collection<IVsHierarchy> result = new Collection<IVsHierarchy>();
                uint itemId, count;
                int single;
                IVsMultiItemSelect multiSelect;
                object container;
                IVsHierarchy common = CurrentSelection(out itemId, out multiSelect, out container);
                if (multiSelect != null && ErrorHandler.Succeeded(multiSelect.GetSelectionInfo(out count, out single)) && count > 0)
                {
                    VSITEMSELECTION[] items = new VSITEMSELECTION[count];
                    if (ErrorHandler.Succeeded(multiSelect.GetSelectedItems(0, count, items)))
                    {
                        foreach (VSITEMSELECTION item in items)
                        {
                            IVsHierarchy hier = item.pHier ?? (single != 0 ? common : null);
                            if (hier != null && !result.Contains(hier))
                            {
                                result.Add(hier);
                            }
                        }
                    }
                }
                else if (common != null)
                {
                    result.Add(common);
                }
                return result;
            }
        }

        /// <summary>
        /// The selected node's hierarchy and item id, or null when the selection is not in a
        /// hierarchy. Several items of one hierarchy count as its root node (VSITEMID_ROOT).
        /// </summary>
        public static IVsHierarchy GetSelectedHierarchy(ref uint itemId)
        {
            uint selectedId;
            IVsMultiItemSelect multiSelect;
            object container;
            IVsHierarchy hier = CurrentSelection(out selectedId, out multiSelect, out container);
            if (hier != null)
            {
                itemId = (multiSelect != null || selectedId == VSConstants.VSITEMID_SELECTION) ? VSConstants.VSITEMID_ROOT : selectedId;
            }
            return hier;
        }

        /// <summary>
        /// The object of the selection container (an editor is the active window), or null.
        /// </summary>
        public static object SelectionContainer
        {
            get
            {
                uint itemId;
                IVsMultiItemSelect multiSelect;
                object container;
                CurrentSelection(out itemId, out multiSelect, out container);
                return container;
            }
        }

        /// <summary>
        /// The shell's current selection: its hierarchy (null when none or not in one), item id,
        /// multi-selection and selection container.
        /// </summary>
        private static IVsHierarchy CurrentSelection(out uint itemId, out IVsMultiItemSelect multiSelect, out object container)
        {
            IntPtr hierPtr, containerPtr;
            IVsMonitorSelection monitor = MonitorSelection;
            if (monitor == null || ErrorHandler.Failed(monitor.GetCurrentSelection(out hierPtr, out itemId, out multiSelect, out containerPtr)))
            {
                itemId = 0;
                multiSelect = null;
                container = null;
                return null;
            }
            container = TakeObject(containerPtr);
            return TakeObject(hierPtr) as IVsHierarchy;
        }

        /// <summary>
        /// The object behind an interface pointer the shell handed over, releasing the pointer;
        /// null for IntPtr.Zero.
        /// </summary>
        internal static object TakeObject(IntPtr pointer)
        {
            if (pointer == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return Marshal.GetObjectForIUnknown(pointer);
            }
            finally
            {
                Marshal.Release(pointer);
            }
        }

        /// <summary>
        /// The automation project of a hierarchy's root node, or null.
        /// </summary>
        public static Project IVsHierarchyToProject(this IVsHierarchy hierarchy)
        {
            object extObject;
            if (hierarchy == null || ErrorHandler.Failed(hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out extObject)))
            {
                return null;
            }
            return extObject as Project;
        }

        /// <summary>
        /// A configuration of a C++ project by its "Config|Platform" name, or the active one for
        /// null; null when the project is not a C++ project or has no such configuration.
        /// </summary>
        public static VCConfiguration GetVCConfiguration(Project project, string configurationName)
        {
            VCProject vcProject = project?.Object as VCProject;
            if (vcProject == null)
            {
                return null;
            }
            if (configurationName == null)
            {
                Configuration active = project.ConfigurationManager?.ActiveConfiguration;
                if (active == null)
                {
                    return null;
                }
                configurationName = active.ConfigurationName + "|" + active.PlatformName;
            }
            try
            {
                return vcProject.Configurations.Item(configurationName) as VCConfiguration;
            }
            catch (Exception e) when (e is COMException || e is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Whether the configuration builds an application, a DLL or a static library (not a
        /// utility or makefile project).
        /// </summary>
        public static bool IsApplicationOrLibrary(VCConfiguration configuration)
        {
            IVCRulePropertyStorage general = configuration?.Rules?.Item("ConfigurationGeneral") as IVCRulePropertyStorage;
            string type = general?.GetEvaluatedPropertyValue("ConfigurationType");
            return type == "Application" || type == "DynamicLibrary" || type == "StaticLibrary";
        }

        /// <summary>
        /// The projects of the selected hierarchies. With forPropertyChange only C++ projects are
        /// taken; skipped is set to true when a selected hierarchy gave no usable project.
        /// </summary>
        public static IList<ProjectEx> GetSelectedProjects(bool forPropertyChange, ref bool skipped)
        {
            Collection<IVsHierarchy> hierarchies = SelectedHierarchies;
            if (hierarchies == null)
            {
                return null;
            }
            List<ProjectEx> projects = new List<ProjectEx>();
            foreach (IVsHierarchy hier in hierarchies)
            {
                Project project = hier.IVsHierarchyToProject();
                if (project == null || (forPropertyChange && !(project.Object is VCProject)))
                {
                    skipped = true;
                    continue;
                }
                projects.Add(new ProjectEx(project));
            }
            return projects;
        }

        /// <summary>
        /// The Output window pane with the given title; a missing pane is added when create is
        /// true, else null is returned.
        /// </summary>
        public static OutputWindowPane GetOutputWindowPane(string title, bool create)
        {
            DTE2 dte = Package.GetGlobalService(typeof(SDTE)) as DTE2;
            OutputWindowPanes panes = dte?.ToolWindows?.OutputWindow?.OutputWindowPanes;
            if (panes == null)
            {
                return null;
            }
            foreach (OutputWindowPane pane in panes)
            {
                if (pane.Name == title)
                {
                    return pane;
                }
            }
            return create ? panes.Add(title) : null;
        }

        /// <summary>
        /// Writes a menu text into the shell's OLECMDTEXT buffer: as many characters as cwBuf
        /// leaves room for, a terminating null, and cwActual (characters written including the
        /// null).
        /// </summary>
        public static void SetText(IntPtr pCmdText, string text)
        {
            if (pCmdText == IntPtr.Zero || text == null)
            {
                return;
            }
            int bufOffset = Marshal.OffsetOf(typeof(OLECMDTEXT), "cwBuf").ToInt32();
            int actualOffset = Marshal.OffsetOf(typeof(OLECMDTEXT), "cwActual").ToInt32();
            int textOffset = Marshal.OffsetOf(typeof(OLECMDTEXT), "rgwz").ToInt32();
            int bufferSize = Marshal.ReadInt32(pCmdText, bufOffset);
            if (bufferSize <= 0)
            {
                return;
            }
            int count = Math.Min(bufferSize - 1, text.Length);
            IntPtr chars = IntPtr.Add(pCmdText, textOffset);
            Marshal.Copy(text.ToCharArray(), 0, chars, count);
            Marshal.WriteInt16(chars, count * 2, (short)0);
            Marshal.WriteInt32(pCmdText, actualOffset, count + 1);
        }

        /// <summary>
        /// A property of a file's compiler tool in one configuration, evaluated; null when the
        /// file has no such configuration or tool.
        /// </summary>
        public static string GetPropertyValue(VCFile file, string configuration, string name)
        {
            VCFileConfiguration fileConfig = file?.FileConfigurations?.Item(configuration) as VCFileConfiguration;
            IVCRulePropertyStorage tool = fileConfig?.Tool as IVCRulePropertyStorage;
            return tool?.GetEvaluatedPropertyValue(name);
        }
    }
}
