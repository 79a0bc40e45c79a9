using System;
using System.Windows.Forms;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.VSHelp;
using Help = Microsoft.VisualStudio.VSHelp.Help;

namespace Intel.Misc.Utilities
{
    /// <summary>
    /// Help and message boxes shown to the user.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// Opens Visual Studio's help for an F1 keyword; does nothing when the help service is
        /// not available.
        /// </summary>
        public static void ShowHelpByF1Keyword(string keyword)
        {
            Help help = Package.GetGlobalService(typeof(SVsHelp)) as Help;
            if (help != null)
            {
                help.DisplayTopicFromF1Keyword(keyword);
            }
        }

        /// <summary>
        /// Shows an error message box, for example for a project file that cannot be loaded.
        /// </summary>
        public static void ShowExceptionMessage(string message)
        {
            MessageBox.Show(message, Intel.Cpp.Resources.Resources.OutputWindowPaneTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
