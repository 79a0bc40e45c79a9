using Intel.Misc.Utilities.Cpp;

namespace Intel.Cpp
{
    internal partial class ItemInfo
    {
        /// <summary>
        /// The kind of the active configuration's platform toolset; IsIntelToolset and
        /// IsIntelIcxToolset derive from it.
        /// </summary>
        internal Toolsets.EToolsetType ToolsetType { get; set; }
    }
}
