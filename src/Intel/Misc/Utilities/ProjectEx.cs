using EnvDTE;

namespace Intel.Misc.Utilities
{
    /// <summary>
    /// A selected project, as DteUtilities.GetSelectedProjects returns it.
    /// </summary>
    public class ProjectEx
    {
        public ProjectEx(Project project)
        {
            Project = project;
        }

        /// <summary>
        /// The automation object of the project.
        /// </summary>
        public Project Project { get; private set; }
    }
}
