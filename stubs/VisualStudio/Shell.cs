// Stands in for Visual Studio: the shell's services that a package gets from its site (command
// routing, selection, solution, resources, help), answered for the open Visual Studio.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace StandIn
{
    public sealed class Shell : Com
    {
        private const int NotSupported = (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
        private readonly VisualStudio vs;
        private readonly Dictionary<uint, IOleCommandTarget> priorityTargets = new Dictionary<uint, IOleCommandTarget>();
        private uint lastCookie;

        internal Shell(VisualStudio vs)
        {
            this.vs = vs;
        }

        protected override string Types => "Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget " + SI + "IVsRegisterPriorityCommandTarget " + SI + "IVsMonitorSelection " + SI + "IVsMultiItemSelect " + SI + "IVsResourceManager " + SI + "IVsSolution Microsoft.VisualStudio.VSHelp.Help";

        /// <summary>
        /// The command router: registered targets first, then the shell itself, which knows the
        /// profile-guided optimization commands (Instrument to Run Scenario) and shows them. A
        /// target's exception ends the routing with its HRESULT, as a call through COM does.
        /// </summary>
        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            Guid group = pguidCmdGroup;
            int hr = Route(target => target.QueryStatus(ref group, cCmds, prgCmds, pCmdText));
            if (hr == NotSupported && group == VSConstants.CMDSETID.StandardCommandSet2K_guid && prgCmds[0].cmdID >= (uint)VSConstants.VSStd2KCmdID.ECMD_OTB_PGO_INSTRUMENT && prgCmds[0].cmdID <= (uint)VSConstants.VSStd2KCmdID.ECMD_OTB_PGO_RUNSCENARIO)
            {
                prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);
                return VSConstants.S_OK;
            }
            return hr;
        }

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            Guid group = pguidCmdGroup;
            return Route(target => target.Exec(ref group, nCmdID, nCmdexecopt, pvaIn, pvaOut));
        }

        private int Route(Func<IOleCommandTarget, int> call)
        {
            foreach (IOleCommandTarget target in priorityTargets.Values.ToList())
            {
                int hr;
                try
                {
                    hr = call(target);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Command handler failed: " + e);
                    return Marshal.GetHRForException(e);
                }
                if (hr != NotSupported)
                {
                    return hr;
                }
            }
            return NotSupported;
        }

        public int RegisterPriorityCommandTarget(uint dwReserved, IOleCommandTarget pCmdTrgt, out uint pdwCookie)
        {
            priorityTargets[pdwCookie = ++lastCookie] = pCmdTrgt;
            return VSConstants.S_OK;
        }

        public int UnregisterPriorityCommandTarget(uint dwCookie)
        {
            return priorityTargets.Remove(dwCookie) ? VSConstants.S_OK : VSConstants.S_FALSE;
        }

        /// <summary>
        /// The selection: one node (no multi-selection), or several (VSITEMID_SELECTION and this as
        /// the multi-selection); the hierarchy when all are in one; the editor as selection
        /// container while it is the active window.
        /// </summary>
        public int GetCurrentSelection(out IntPtr ppHier, out uint pitemid, out IVsMultiItemSelect ppMIS, out IntPtr ppSC)
        {
            var selection = vs.Selection;
            ppHier = GetSelectionInfo(out uint count, out int single) == 0 && single != 0 ? Marshal.GetIUnknownForObject(selection[0].Hier.Proxy) : IntPtr.Zero;
            pitemid = count == 1 ? selection[0].Id : count > 1 ? VSConstants.VSITEMID_SELECTION : VSConstants.VSITEMID_NIL;
            ppMIS = count > 1 ? (IVsMultiItemSelect)Proxy : null;
            ppSC = vs.EditorActive ? Marshal.GetIUnknownForObject(vs.Document.Proxy) : IntPtr.Zero;
            return VSConstants.S_OK;
        }

        public int GetSelectionInfo(out uint pcItems, out int pfSingleHierarchy)
        {
            pcItems = (uint)vs.Selection.Count;
            pfSingleHierarchy = vs.Selection.Select(s => s.Hier).Distinct().Count() == 1 ? 1 : 0;
            return VSConstants.S_OK;
        }

        public int GetSelectedItems(uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel)
        {
            for (int i = 0; i < cItems && i < vs.Selection.Count; i++)
            {
                rgItemSel[i].itemid = vs.Selection[i].Id;
                rgItemSel[i].pHier = (grfGSI & (uint)__VSGSIFLAGS.GSI_fOmitHierPtrs) != 0 ? null : (IVsHierarchy)vs.Selection[i].Hier.Proxy;
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// A string of the package's "VSPackage" resources (the package is found by its Guid).
        /// </summary>
        public int LoadResourceString(ref Guid guidPackage, int culture, string pszResourceName, out string pbstrValue)
        {
            Guid guid = guidPackage;
            var package = vs.Packages.FirstOrDefault(p => p.GetType().GUID == guid);
            pbstrValue = package == null ? null : new ResourceManager("VSPackage", package.GetType().Assembly).GetString(pszResourceName);
            return pbstrValue != null ? VSConstants.S_OK : VSConstants.E_FAIL;
        }

        public int GetProjectOfUniqueName(string pszUniqueName, out IVsHierarchy ppHierarchy)
        {
            ppHierarchy = vs.Projects.FirstOrDefault(p => string.Equals(p.FullName, pszUniqueName, StringComparison.OrdinalIgnoreCase) || p.Name == pszUniqueName)?.Proxy as IVsHierarchy;
            return ppHierarchy != null ? VSConstants.S_OK : VSConstants.E_INVALIDARG;
        }

        /// <summary>
        /// The loaded projects, of any type (all are C++ projects here).
        /// </summary>
        public int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum)
        {
            ppenum = (IEnumHierarchies)new Hierarchies(vs.Projects.Select(p => (IVsHierarchy)p.Proxy).ToArray()).Proxy;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// F1 help: prints and keeps the keyword of the topic.
        /// </summary>
        public void DisplayTopicFromF1Keyword(string pszKeyword)
        {
            vs.HelpKeywords.Add(pszKeyword);
            Console.WriteLine("Help topic for F1 keyword: " + pszKeyword);
        }
    }

    public sealed class Hierarchies : Com
    {
        private readonly IVsHierarchy[] items;
        private int next;

        internal Hierarchies(IVsHierarchy[] items)
        {
            this.items = items;
        }

        protected override string Types => SI + "IEnumHierarchies";

        public int Next(uint celt, IVsHierarchy[] rgelt, out uint pceltFetched)
        {
            for (pceltFetched = 0; pceltFetched < celt && next < items.Length; pceltFetched++)
            {
                rgelt[pceltFetched] = items[next++];
            }
            return pceltFetched == celt ? VSConstants.S_OK : VSConstants.S_FALSE;
        }
    }
}
