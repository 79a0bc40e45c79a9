/*
 * A plain data record describing a project item: its project, platform, file, node type and
 * compiler-related flags, with vendor toolset checks derived from ToolsetType.
 */
using System;

using Intel.Misc.Utilities.Cpp;

namespace Intel.Cpp
{
    internal partial class ItemInfo
    {
        internal string ProjectName { get; set; }

        internal string ActivePlatform { get; set; }

        internal string FileName { get; set; }

        internal string RelativePath { get; set; }

        internal ENodeType NodeType { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Ipo")]
        internal bool UseFileIpo { get; set; }

        internal bool OptimizationOn { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MSVC")]
        internal bool UseMSVC { get; set; }

        internal bool AppOrLib { get; set; }

        internal bool UsePrecompiledHeader { get; set; }

        /// <summary>
        /// Computed on each read from ToolsetType, so it follows any later change to that property.
        /// </summary>
        internal bool IsIntelToolset
        {
            get { return Toolsets.IsIntelToolset(ToolsetType); }
        }

        internal bool IsIntelIcxToolset
        {
            get { return Toolsets.IsIntelIcxToolset(ToolsetType); }
        }

        /// <summary>
        /// Starts with an empty project name, an unknown node type, no toolset and every flag
        /// false; ActivePlatform, FileName and RelativePath stay null.
        /// </summary>
        internal ItemInfo()
        {
            ProjectName = String.Empty;
            NodeType = ENodeType.Unknown;
            ToolsetType = Toolsets.EToolsetType.NONE;
            UseFileIpo = false;
            OptimizationOn = false;
            UseMSVC = false;
            AppOrLib = false;
            UsePrecompiledHeader = false;
        }
    }
}
