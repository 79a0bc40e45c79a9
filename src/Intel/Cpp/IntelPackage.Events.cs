using System;
using System.Collections.Generic;

using EnvDTE;
using Intel.Misc.Utilities;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VCProjectEngine;

namespace Intel.Cpp
{
    public sealed partial class IntelPackage
    {
        /// <summary>
        /// Hooks ItemPropertyChange2 of the project engine behind a C++ project (null: the first
        /// C++ project of the opened solution). The engine is shared by all C++ projects, so it is
        /// hooked once; later calls do nothing until UnAdviseVCProjectEngineEvents.
        /// </summary>
        private void AdviseVCProjectEngineEvents(Project project)
        {
            if (vcProjEngineEvents != null)
            {
                return;
            }
            foreach (Project candidate in project != null ? new[] { project } : SolutionProjects())
            {
                VCProject vcProject = candidate?.Object as VCProject;
                VCProjectEngine engine = vcProject?.VCProjectEngine as VCProjectEngine;
                VCProjectEngineEvents events = engine?.Events as VCProjectEngineEvents;
                if (events != null)
                {
                    events.ItemPropertyChange2 += ItemPropertyChange2;
                    vcProjEngineEvents = events;
                    return;
                }
            }
        }

        /// <summary>
        /// Unhooks the project engine's events, when hooked.
        /// </summary>
        private void UnAdviseVCProjectEngineEvents()
        {
            if (vcProjEngineEvents != null)
            {
                vcProjEngineEvents.ItemPropertyChange2 -= ItemPropertyChange2;
                vcProjEngineEvents = null;
            }
        }

        /// <summary>
        /// The projects loaded in the solution, from the solution service's project enumerator.
        /// </summary>
        private IEnumerable<Project> SolutionProjects()
        {
            IVsSolution solution = GetService(typeof(SVsSolution)) as IVsSolution;
            Guid anyType = Guid.Empty;
            IEnumHierarchies hierarchies;
            if (solution == null || ErrorHandler.Failed(solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref anyType, out hierarchies)) || hierarchies == null)
            {
                yield break;
            }
            IVsHierarchy[] next = new IVsHierarchy[1];
            uint fetched;
            while (hierarchies.Next(1, next, out fetched) == VSConstants.S_OK && fetched == 1)
            {
                yield return next[0].IVsHierarchyToProject();
            }
        }
    }
}
