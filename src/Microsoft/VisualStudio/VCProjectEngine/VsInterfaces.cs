/*
 * Declares local COM interop definitions for the Visual C++ project engine: two dispatch
 * interfaces, an event-handler delegate and two enums. Each is marked TypeIdentifier so the
 * runtime treats it as equivalent to the type with the same GUID or identifier elsewhere. The
 * property accessors have no bodies; each call goes to the COM object by its DispId, with strings
 * marshalled as BSTR and objects as IDispatch.
 */
namespace Microsoft.VisualStudio.VCProjectEngine {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell.Interop;

    [Guid("DBF177F2-06DB-4A47-8AAD-C8E12BFD6C86")]
    [ComImport()]
    [TypeIdentifier]
    public interface VCProject : VCProjectItem
    {
        /// <summary>
        /// The engine comes back as a plain IDispatch object, and callers cast it to the
        /// VCProjectEngine interface below to reach its Events.
        /// </summary>
        [DispId(680)]
        object VCProjectEngine
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(680)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        /// <summary>
        /// The getter and the setter both use DispId 829, so they address one COM property; the
        /// setter passes its BSTR inward only.
        /// </summary>
        [DispId(829)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(829)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(829)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(808)]
        IVCCollection Configurations
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(808)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }

    [Guid("54969DD8-23D3-4A77-911C-87E6A3C5C21C")]
    [ComImport()]
    [TypeIdentifier]
    public interface VCProjectEngine
    {
        [DispId(224)]
        object Events
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(224)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }

    /// <summary>
    /// The scope GUID and the full type name in TypeIdentifier must match the engine's declaration
    /// for this delegate to be treated as the same event-handler type.
    /// </summary>
    [TypeIdentifier("2FA4AAA3-0285-495E-AC12-8239B65791EA", "Microsoft.VisualStudio.VCProjectEngine._dispVCProjectEngineEvents_ItemPropertyChange2EventHandler")]
    public delegate void _dispVCProjectEngineEvents_ItemPropertyChange2EventHandler([MarshalAs(UnmanagedType.IDispatch)] object Item, [MarshalAs(UnmanagedType.BStr)] string strPropertySheet, [MarshalAs(UnmanagedType.BStr)] string strItemType, [MarshalAs(UnmanagedType.BStr)] string PropertyName);

    /// <summary>
    /// These values cross COM as plain integers, so each explicit number must equal the engine's
    /// own; 7 and 9 to 15 have no name here.
    /// </summary>
    [TypeIdentifier("2FA4AAA3-0285-495E-AC12-8239B65791EA", "Microsoft.VisualStudio.VCProjectEngine.bldActionTypes")]
    public enum bldActionTypes
    {
        TOB_Build = 0,
        TOB_ReBuild = 1,
        TOB_Clean = 2,
        TOB_Link = 3,
        TOB_PreBuildEvent = 4,
        TOB_PreLinkEvent = 5,
        TOB_PostBuildEvent = 6,
        TOB_Compile = 8,
        TOB_PlatformEvent = 16,
        TOB_Deploy = 17,
        TOB_BuildPDB = 18,
        TOB_AnalyzeOnly = 19,
    }
    [TypeIdentifier("2FA4AAA3-0285-495E-AC12-8239B65791EA", "Microsoft.VisualStudio.VCProjectEngine.eFileType")]
    public enum eFileType
    {
        eFileTypeDefault = -1,
        /// <summary>
        /// Later members are numbered implicitly from here, so eFileTypeDiscomap is 26; inserting a
        /// member mid-list would shift every value after it.
        /// </summary>
        eFileTypeCppCode = 0,
        eFileTypeCppClass,
        eFileTypeCppHeader,
        eFileTypeCppForm,
        eFileTypeCppControl,
        eFileTypeText,
        eFileTypeDEF,
        eFileTypeIDL,
        eFileTypeMakefile,
        eFileTypeRGS,
        eFileTypeRC,
        eFileTypeRES,
        eFileTypeXSD,
        eFileTypeXML,
        eFileTypeHTML,
        eFileTypeCSS,
        eFileTypeBMP,
        eFileTypeICO,
        eFileTypeResx,
        eFileTypeScript,
        eFileTypeBSC,
        eFileTypeXSX,
        eFileTypeCppWebService,
        eFileTypeAsax,
        eFileTypeAspPage,
        eFileTypeDocument,
        eFileTypeDiscomap,
        /// <summary>
        /// The explicit 28 leaves 27 unnamed and restarts the counting, which gives
        /// eFileTypeReference the value 36.
        /// </summary>
        eFileTypeCSharpFile = 28,
        eFileTypeClassDiagram,
        eFileTypeMHT,
        eFileTypePropertySheet,
        eFileTypeCUR,
        eFileTypeManifest,
        eFileTypeRDLC,
        eFileTypeFilters,
        eFileTypeReference,
    }
}
