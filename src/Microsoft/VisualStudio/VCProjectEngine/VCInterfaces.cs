/*
 * Declares project-engine interfaces as local type-equivalent copies, so the package can work with
 * configurations, files and their settings. From a configuration, Tools and Rules lead through
 * IVCCollection.Item to a rule's property storage, where settings are read evaluated or
 * unevaluated, set and deleted. From a file, FileConfigurations leads to one configuration's Tool,
 * which holds the file's own settings. BuildWithProperty starts a build and reports its end
 * through IVCBuildCompleteCallback, and VCProjectEngineEvents reports property changes.
 */
namespace Microsoft.VisualStudio.VCProjectEngine {
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// More local stand-ins for the project engine's COM types beside VsInterfaces.cs, matched by
    /// GUID and name; only the members the package calls are declared.
    /// </summary>
    [Guid("60DDDAB8-1862-477F-8995-BB83FB33FCDA")]
    [ComImport()]
    [TypeIdentifier]
    public interface VCProjectItem
    {
    }

    /// <summary>
    /// Item returns a VARIANT, which the compiler imports as dynamic for an embedded interop type.
    /// </summary>
    [Guid("EF0EF512-4AB7-4EEC-91D1-9E5E222EED81")]
    [ComImport()]
    [DefaultMember("Item")]
    [TypeIdentifier]
    public interface IVCCollection : IEnumerable
    {
        /// <summary>
        /// Item has DispId 0, the dispatch default, which matches DefaultMember; Index is
        /// marshalled as a VARIANT, so either a number or a name can be passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic Item([In, MarshalAs(UnmanagedType.Struct)] object Index);
    }

    [Guid("921DD76B-A230-4028-8DAE-7FC88A605676")]
    [ComImport()]
    [TypeIdentifier]
    public interface VCConfiguration
    {
        /// <summary>
        /// ConfigurationName is the configuration alone, such as Debug; Name adds the platform, as
        /// in Debug|Win32.
        /// </summary>
        [DispId(700)]
        string ConfigurationName { [MethodImpl(MethodImplOptions.InternalCall), DispId(700)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(705)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(705)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(706)]
        VCPlatform Platform { [MethodImpl(MethodImplOptions.InternalCall), DispId(706)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// Tools and Rules are collections: an entry is fetched through Item by index or by name,
        /// then used as the tool or as the rule's property storage.
        /// </summary>
        [DispId(707)]
        IVCCollection Tools { [MethodImpl(MethodImplOptions.InternalCall), DispId(707)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(781)]
        IVCCollection Rules { [MethodImpl(MethodImplOptions.InternalCall), DispId(781)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Evaluate expands the $(...) macros in the text for this configuration and returns the
        /// result.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(709)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Evaluate([In, MarshalAs(UnmanagedType.BStr)] string In);

        /// <summary>
        /// Builds the configuration with the named property set to the given value for that build;
        /// the callback's OnBuildCompleted is called when the build ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(786)]
        void BuildWithProperty([In] bldActionTypes bldType, [In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName, [In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyValue, [In, MarshalAs(UnmanagedType.Interface)] IVCBuildCompleteCallback callback);
    }

    [Guid("E2A1C8FF-6174-49FA-9476-DC188BD947B5")]
    [ComImport()]
    [TypeIdentifier]
    public interface VCPlatform
    {
        [DispId(2505)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(2505)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [Guid("6EB8DCB9-F64B-471E-A295-14A41E3C099F")]
    [ComImport()]
    [TypeIdentifier]
    public interface VCFile : VCProjectItem
    {
        [DispId(400)]
        IVCCollection FileConfigurations { [MethodImpl(MethodImplOptions.InternalCall), DispId(400)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(403)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(403)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(410)]
        eFileType FileType { [MethodImpl(MethodImplOptions.InternalCall), DispId(410)] get; }
        /// <summary>
        /// UnexpandedRelativePath is the path as the project file writes it, with its macros left
        /// in place.
        /// </summary>
        [DispId(423)]
        string UnexpandedRelativePath { [MethodImpl(MethodImplOptions.InternalCall), DispId(423)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// ItemType is the only writable member here; setting it changes the item's type in the
        /// project, such as ClCompile.
        /// </summary>
        [DispId(426)]
        string ItemType { [MethodImpl(MethodImplOptions.InternalCall), DispId(426)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(426)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Tool is a VARIANT imported as dynamic: callers read it as the compiler tool and as its rule
    /// storage.
    /// </summary>
    [Guid("78875336-DFD3-4958-8296-E770BC369404")]
    [ComImport()]
    [TypeIdentifier]
    public interface VCFileConfiguration
    {
        [DispId(500)]
        dynamic Tool { [MethodImpl(MethodImplOptions.InternalCall), DispId(500)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    }

    /// <summary>
    /// Declares no members, so it only names the type.
    /// </summary>
    [Guid("80B63513-3E87-44A5-8E12-4BA7F981153E")]
    [ComImport()]
    [TypeIdentifier]
    public interface VCCLCompilerTool
    {
    }

    [Guid("E642C68E-B883-4F4F-B946-787A07FB3975")]
    [ComImport()]
    [TypeIdentifier]
    public interface IVCRulePropertyStorage
    {
        /// <summary>
        /// The evaluated value has its macros expanded, while the unevaluated one is the text as
        /// written; SetPropertyValue takes unevaluated text, and DeleteProperty removes the
        /// property's definition.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetEvaluatedPropertyValue([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetUnevaluatedPropertyValue([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetPropertyValue([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName, [In, MarshalAs(UnmanagedType.BStr)] string bstrUnevaluatedPropertyValue);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void DeleteProperty([In, MarshalAs(UnmanagedType.BStr)] string bstrPropertyName);
    }

    /// <summary>
    /// Derives from IUnknown only, so it is called through its vtable and never through IDispatch;
    /// the caller implements it, and the engine calls OnBuildCompleted with the build's id and
    /// whether the build succeeded.
    /// </summary>
    [Guid("9B92C18D-A218-4266-BB37-F9D58C17F07B")]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IVCBuildCompleteCallback
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnBuildCompleted([In] uint buildId, [In] bool fSuccessful);
    }

    /// <summary>
    /// The engine's event source; ItemPropertyChange2 is raised after a property of a
    /// configuration, file configuration or tool changes.
    /// </summary>
    [Guid("BC11C64A-17BB-4C0D-8E31-E85AC066A120")]
    [ComImport()]
    [TypeIdentifier]
    public interface VCProjectEngineEvents
    {
        event _dispVCProjectEngineEvents_ItemPropertyChange2EventHandler ItemPropertyChange2;
    }
}
