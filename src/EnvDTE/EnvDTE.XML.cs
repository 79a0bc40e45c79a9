/*
 * Declares COM interfaces for reading the host IDE's automation objects: code elements and
 * functions, build configurations, the configuration manager and the open document. Each interface
 * is bound to the host's object by its Guid, and each member by its DispId. So those numbers, not
 * the C# names or the declaration order, decide which member a call reaches. Strings cross as
 * BSTRs, and loosely typed values cross as VARIANTs or IDispatch pointers.
 */
namespace EnvDTE
{
  using System;
  using System.Collections;
  using System.Diagnostics.CodeAnalysis;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [ComImport]
  [DefaultMember("Name")]
  [Guid("0CFBC2B6-0D4E-11D3-8997-00C04F688DDE")]
  [TypeIdentifier]
  public interface CodeElement
  {
    /// <summary>
    /// DispId 0 is the default member, which DefaultMember("Name") points at; it is hidden in the
    /// type library but can be read and written here.
    /// </summary>
    [DispId(0)]
    string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0), TypeLibFunc(TypeLibFuncFlags.FHidden)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0), TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: MarshalAs(UnmanagedType.BStr)] set; }
  }

  [ComImport]
  [Guid("0CFBC2B9-0D4E-11D3-8997-00C04F688DDE")]
  [DefaultMember("Name")]
  [TypeIdentifier]
  public interface CodeFunction {
    [DispId(0)]
    string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0), TypeLibFunc(TypeLibFuncFlags.FHidden)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0), TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: MarshalAs(UnmanagedType.BStr)] set; }
    [DispId(3)]
    string FullName { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    /// <summary>
    /// StartPoint and EndPoint are restricted in the type library and come back as interface
    /// pointers, so each read is a call into the host.
    /// </summary>
    [DispId(10)]
    TextPoint StartPoint { [MethodImpl(MethodImplOptions.InternalCall), DispId(10), TypeLibFunc(TypeLibFuncFlags.FRestricted)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    [DispId(11)]
    TextPoint EndPoint { [MethodImpl(MethodImplOptions.InternalCall), DispId(11), TypeLibFunc(TypeLibFuncFlags.FRestricted)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [ComImport]
  [Guid("90813589-FE21-4AA4-A2E5-053FD274E980")]
  [TypeIdentifier]
  public interface Configuration {
    [DispId(3)]
    string ConfigurationName { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    [DispId(4)]
    string PlatformName { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [return: MarshalAs(UnmanagedType.BStr)] get; }
  }

  [ComImport]
  [DefaultMember("Item")]
  [Guid("9043FDA1-345B-4364-900F-BC8598EB8E4F")]
  [TypeIdentifier]
  public interface ConfigurationManager : IEnumerable
  {
    /// <summary>
    /// Reached as the default member; index is sent as a VARIANT, so any key type the host accepts
    /// can be passed, and the optional Platform is sent as a BSTR.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(0)]
    [return: MarshalAs(UnmanagedType.Interface)]
    Configuration Item([In, MarshalAs(UnmanagedType.Struct)] object index, [MarshalAs(UnmanagedType.BStr)] string Platform = "");
    /// <summary>
    /// Returned as a VARIANT-marshalled object, not a typed collection, so callers must check and
    /// cast its runtime type; PlatformNames below works the same way.
    /// </summary>
    [DispId(7)]
    object ConfigurationRowNames { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [return: MarshalAs(UnmanagedType.Struct)] get; }
    [DispId(11)]
    object PlatformNames { [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] [return: MarshalAs(UnmanagedType.Struct)] get; }
    [DispId(13)]
    Configuration ActiveConfiguration { [MethodImpl(MethodImplOptions.InternalCall), DispId(13), TypeLibFunc(TypeLibFuncFlags.FRestricted)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [ComImport]
  [Guid("63EB5C39-CA8F-498E-9A66-6DD4A27AC95B")]
  [DefaultMember("Name")]
  [TypeIdentifier]
  public interface Document {
    [DispId(102)]
    Window ActiveWindow { [MethodImpl(MethodImplOptions.InternalCall), DispId(102), TypeLibFunc(TypeLibFuncFlags.FRestricted)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    [DispId(0)]
    string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0), TypeLibFunc(TypeLibFuncFlags.FHidden)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    /// <summary>
    /// Comes back as a raw IDispatch pointer, so the selection's members can only be reached by
    /// late binding or by casting to a matching interface.
    /// </summary>
    [DispId(131)]
    object Selection { [MethodImpl(MethodImplOptions.InternalCall), DispId(131)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
  }
}
