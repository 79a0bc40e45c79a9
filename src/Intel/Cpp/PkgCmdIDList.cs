// PkgCmdID.cs
// MUST match PkgCmdID.h
using System;

namespace Intel.Cpp
{
    /// <summary>
    /// Command ids of the three command sets in GuidList. The file conversion ids equal the
    /// dialog's CONVERT_TO_* codes, since Exec passes the id on as the conversion target (the
    /// Android one as the vendor one).
    /// </summary>
    static class PkgCmdIDList
    {
        // guidEldaZoCmdSet_PE
        public const uint cmdidUpgradeProject = 0x0100;
        public const uint cmdidRevertProject = 0x0101;
        public const uint cmdidRevertProjectAndroid = 0x0102;

        // guidEldaZoGAPCmdSet_PE
        public const uint cmdidIntelGAP_ProjRunAnalysis = 0x0100;
        public const uint cmdidIntelGAP_FileRunAnalysis = 0x0101;
        public const uint cmdidIntelGAP_LoopRunAnalysis = 0x0102;

        // guidEldaZoConvFileCmdSet_PE
        public const uint cmdidUseIntelCompilerDialog = 11;
        public const uint cmdidUseMSVCCompilerDialog = 12;
        public const uint cmdidUseIntelCompilerDialogAndroid = 14;
    };

    /// <summary>
    /// The target of a file conversion; the values are the conversion command ids.
    /// </summary>
    enum eConvertTo
    {
        eToMsBuildICL = 11,
        eToMsBuildMSVC = 12,
        eToMsBuildICLAndroid = 14,
    }

    /// <summary>
    /// The kind of node the selection is on: the project, a C++ file picked in the solution tree,
    /// or a C++ file in the active editor.
    /// </summary>
    internal enum ENodeType
    {
        Unknown,
        Project,
        SourceFile,
        Editor,
    }
}
