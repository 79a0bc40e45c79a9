/*
 * Declares the automation root as a type-equivalent interface that extends DTE, with only the
 * members reached from it. Events leads to the solution events, and the root also gives the active
 * window and document. ToolWindows has an OutputWindow that leads on to the Output window's panes.
 * Each member keeps the real member's dispatch ID, so calls resolve to the same members.
 */
namespace EnvDTE80
{
  using System;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using EnvDTE;

  /// <summary>
  /// COM type-equivalence stub of the automation root: only the members the package calls.
  /// </summary>
  [ComImport]
  [Guid("2EE1E9FA-0AFE-4348-A89F-ED9CB45C99CF")]
  [TypeIdentifier]
  public interface DTE2 : DTE
  {
    [DispId(111)]
    Events Events { [MethodImpl(MethodImplOptions.InternalCall), DispId(111)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    [DispId(205)]
    Window ActiveWindow { [MethodImpl(MethodImplOptions.InternalCall), DispId(205)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    [DispId(221)]
    Document ActiveDocument { [MethodImpl(MethodImplOptions.InternalCall), DispId(221)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    [DispId(300)]
    ToolWindows ToolWindows { [MethodImpl(MethodImplOptions.InternalCall), DispId(300)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [ComImport]
  [Guid("19AC6F68-3019-4D65-8D98-404DFB96B8E2")]
  [TypeIdentifier]
  public interface ToolWindows
  {
    [DispId(7)]
    OutputWindow OutputWindow { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }
}
