/*
 * Declares automation interfaces, one enum and three event delegates as local copies marked
 * [TypeIdentifier]. The runtime treats each one as the same type as the real one with the same
 * GUID, or, for the enum and the delegates, with the same scope and name. Each member keeps the
 * real member's dispatch ID. Through these types a caller reads a project's name, path, object and
 * configuration manager. It can also find the function around a point of a text selection, write
 * to Output window panes, and hook the solution's opened, after-closing and project-added events.
 */
namespace EnvDTE
{
  using System;
  using System.Collections;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  /// <summary>
  /// More COM type-equivalence stubs beside EnvDTE.XML.cs: only the members the package calls,
  /// with the real interfaces' Guids and DispIds.
  /// </summary>
  [ComImport]
  [Guid("04A72314-32E9-48E2-9B87-A63603454F3E")]
  [TypeIdentifier]
  public interface DTE
  {
  }

  [ComImport]
  [DefaultMember("Name")]
  [Guid("866311E6-C887-4143-9833-645F5B93F6F1")]
  [TypeIdentifier]
  public interface Project
  {
    /// <summary>
    /// DispId 0 is the dispatch default value, which matches the DefaultMember attribute on the
    /// interface.
    /// </summary>
    [DispId(0)]
    string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    /// <summary>
    /// Object is the project system's own object for the project, marshalled as IDispatch.
    /// </summary>
    [DispId(205)]
    object Object { [MethodImpl(MethodImplOptions.InternalCall), DispId(205)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    /// <summary>
    /// FullName is the full path of the project file, whereas Name is the short name.
    /// </summary>
    [DispId(209)]
    string FullName { [MethodImpl(MethodImplOptions.InternalCall), DispId(209)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    [DispId(213)]
    ConfigurationManager ConfigurationManager { [MethodImpl(MethodImplOptions.InternalCall), DispId(213)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [ComImport]
  [DefaultMember("Name")]
  [Guid("0B48100A-473E-433C-AB8F-66B9739AB620")]
  [TypeIdentifier]
  public interface ProjectItem
  {
    /// <summary>
    /// Object is the project system's object for the item, marshalled as IDispatch.
    /// </summary>
    [DispId(108)]
    object Object { [MethodImpl(MethodImplOptions.InternalCall), DispId(108)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
  }

  /// <summary>
  /// Windows are only compared by reference.
  /// </summary>
  [ComImport]
  [Guid("0BEAB46B-4C07-4F94-A8D7-1626020E4E53")]
  [TypeIdentifier]
  public interface Window
  {
  }

  [ComImport]
  [Guid("1FA0E135-399A-4D2C-A4FE-D21E2480F921")]
  [TypeIdentifier]
  public interface TextSelection
  {
    /// <summary>
    /// ActivePoint is the selection's active end, and TopPoint and BottomPoint are its first and
    /// last points; because they are VirtualPoints, each offers TextPoint's Line and code element
    /// lookup.
    /// </summary>
    [DispId(4)]
    VirtualPoint ActivePoint { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    [DispId(7)]
    VirtualPoint BottomPoint { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    [DispId(14)]
    VirtualPoint TopPoint { [MethodImpl(MethodImplOptions.InternalCall), DispId(14)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [ComImport]
  [Guid("7F59E94E-4939-40D2-9F7F-B7651C25905D")]
  [TypeIdentifier]
  public interface TextPoint
  {
    /// <summary>
    /// Line counts from 1.
    /// </summary>
    [DispId(11)]
    int Line { [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] get; }
    /// <summary>
    /// The code element of the given kind that holds the point, or null; the indexer is the
    /// interface's default member.
    /// </summary>
    [DispId(51)]
    [IndexerName("CodeElement")]
    CodeElement this[vsCMElement Scope] { [MethodImpl(MethodImplOptions.InternalCall), DispId(51)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [ComImport]
  [Guid("42320454-626C-4DD0-9ECB-357C4F1966D8")]
  [TypeIdentifier]
  public interface VirtualPoint : TextPoint
  {
  }

  /// <summary>
  /// Matched by scope GUID and full name; only the function kind is declared, for use as the Scope
  /// of the TextPoint lookup.
  /// </summary>
  [TypeIdentifier("2FA4AAA3-0285-495E-AC12-8239B65791EA", "EnvDTE.vsCMElement")]
  public enum vsCMElement
  {
    vsCMElementFunction = 2,
  }

  [ComImport]
  [DefaultMember("Name")]
  [Guid("FFC9DFC4-61CA-4B0C-83C2-0703A24F5C16")]
  [TypeIdentifier]
  public interface OutputWindowPane
  {
    [DispId(0)]
    string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    /// <summary>
    /// OutputString appends the text as given and adds no line break.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(5)]
    void OutputString([In, MarshalAs(UnmanagedType.BStr)] string Text);
  }

  /// <summary>
  /// The panes are enumerable, so existing ones can be searched with foreach; Add creates a pane
  /// with the given name.
  /// </summary>
  [ComImport]
  [DefaultMember("Item")]
  [Guid("B02CF62A-9470-4308-A521-9675FBA395AB")]
  [TypeIdentifier]
  public interface OutputWindowPanes : IEnumerable
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(5)]
    [return: MarshalAs(UnmanagedType.Interface)]
    OutputWindowPane Add([In, MarshalAs(UnmanagedType.BStr)] string Name);
  }

  [ComImport]
  [Guid("EAB0A63D-C3A8-496E-9ACF-A82CEF6A43B3")]
  [TypeIdentifier]
  public interface OutputWindow
  {
    [DispId(4)]
    OutputWindowPanes OutputWindowPanes { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [ComImport]
  [Guid("134170F8-93B1-42DD-9F89-A2AC7010BA07")]
  [TypeIdentifier]
  public interface Events
  {
    [DispId(302)]
    SolutionEvents SolutionEvents { [MethodImpl(MethodImplOptions.InternalCall), DispId(302)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  /// <summary>
  /// Handler signatures for the SolutionEvents events; only ProjectAdded passes an argument, the
  /// project that was added.
  /// </summary>
  [TypeIdentifier("2FA4AAA3-0285-495E-AC12-8239B65791EA", "EnvDTE._dispSolutionEvents_OpenedEventHandler")]
  public delegate void _dispSolutionEvents_OpenedEventHandler();

  [TypeIdentifier("2FA4AAA3-0285-495E-AC12-8239B65791EA", "EnvDTE._dispSolutionEvents_ProjectAddedEventHandler")]
  public delegate void _dispSolutionEvents_ProjectAddedEventHandler([MarshalAs(UnmanagedType.Interface)] Project Project);

  [TypeIdentifier("2FA4AAA3-0285-495E-AC12-8239B65791EA", "EnvDTE._dispSolutionEvents_AfterClosingEventHandler")]
  public delegate void _dispSolutionEvents_AfterClosingEventHandler();

  /// <summary>
  /// The solution's event source; handlers added here run when the solution raises them.
  /// </summary>
  [ComImport]
  [Guid("BF8BBF37-5415-46A9-940D-594CAD9DEC26")]
  [TypeIdentifier]
  public interface SolutionEvents
  {
    event _dispSolutionEvents_OpenedEventHandler Opened;
    event _dispSolutionEvents_AfterClosingEventHandler AfterClosing;
    event _dispSolutionEvents_ProjectAddedEventHandler ProjectAdded;
  }
}
