// Stands in for Visual Studio: a solution of .vcxproj projects, the selection or editor, the
// command routing, builds, the output window, and the vendor compiler's registry entries that its
// installer writes. The host program (or a test) drives it through this class.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VSHelp;
using Microsoft.Win32;

namespace StandIn
{
    /// <summary>
    /// A build that BuildWithProperty asked for.
    /// </summary>
    public sealed class Build
    {
        public string Action, Project, Configuration, Property, Value;
    }

    public sealed class VisualStudio : IDisposable
    {
        private readonly List<VcxProject> projects = new List<VcxProject>();
        private readonly Dictionary<string, List<Delegate>> handlers = new Dictionary<string, List<Delegate>>();
        private readonly List<Pane> panes = new List<Pane>();
        private readonly Shell shell;
        private bool open = true;

        /// <summary>
        /// Mono keeps HKEY_LOCAL_MACHINE under MONO_REGISTRY_PATH (else /etc/mono/registry, which is
        /// not ours to write): unless set, it points at a scratch folder of this process, before
        /// the first registry access, removed when the process ends.
        /// </summary>
        static VisualStudio()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                string dir = Path.Combine(Path.GetTempPath(), "vs-registry-" + Process.GetCurrentProcess().Id);
                Directory.CreateDirectory(dir);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(dir, true);
            }
        }

        private VisualStudio()
        {
            shell = new Shell(this);
        }

        /// <summary>
        /// The open Visual Studio: the one the automation root and the global services answer for.
        /// </summary>
        public static VisualStudio Current { get; private set; }

        public IReadOnlyList<VcxProject> Projects => projects;
        public VcxProject Project => projects[0];
        public List<Build> Builds { get; } = new List<Build>();

        /// <summary>
        /// The F1 keywords help was asked for.
        /// </summary>
        public List<string> HelpKeywords { get; } = new List<string>();

        /// <summary>
        /// All text written to output panes so far (builds included).
        /// </summary>
        public string OutputText => Output.ToString();

        internal StringBuilder Output { get; } = new StringBuilder();
        internal IReadOnlyList<Pane> Panes => panes;
        internal Engine Engine { get; } = new Engine();
        internal Editor Document { get; private set; }
        internal bool EditorActive { get; private set; }
        internal Win Explorer { get; } = new Win();
        internal List<(VcxProject Hier, uint Id)> Selection { get; } = new List<(VcxProject, uint)>();
        internal List<AsyncPackage> Packages { get; } = new List<AsyncPackage>();

        /// <summary>
        /// Opens a solution of the projects; the vendor toolsets are installed first, or removed
        /// when seedToolsets is false.
        /// </summary>
        public static VisualStudio Open(string project, bool seedToolsets = true) => Open(new[] { project }, seedToolsets);

        public static VisualStudio Open(IEnumerable<string> projectFiles, bool seedToolsets = true)
        {
            Current?.Dispose();
            if (seedToolsets)
            {
                InstallToolsets();
            }
            else
            {
                RemoveToolsets();
            }
            var vs = Current = new VisualStudio();
            vs.projects.AddRange(projectFiles.Select(p => new VcxProject(vs, p)));
            vs.SelectProject();
            return vs;
        }

        /// <summary>
        /// Adds a project to the open solution and raises ProjectAdded.
        /// </summary>
        public VcxProject AddProject(string path)
        {
            var project = new VcxProject(this, path);
            projects.Add(project);
            Raise("ProjectAdded", project.Proxy);
            return project;
        }

        /// <summary>
        /// Loads a package as Visual Studio does: sites it, awaits its initialization, then the
        /// solution, already open, raises Opened.
        /// </summary>
        public void LoadPackage(AsyncPackage package)
        {
            Packages.Add(package);
            package.SetSite(Site.Instance);
            package.JoinableTaskFactory.Run(() => package.LoadAsync(CancellationToken.None, null));
            Raise("Opened");
        }

        /// <summary>
        /// The solution configuration, "Debug|Win32": each project's active configuration.
        /// </summary>
        public string ActiveConfiguration
        {
            get { return Project.Active?.Name; }
            set { projects.ForEach(p => p.Active = p.Cfgs.First(c => c.Name == value)); }
        }

        /// <summary>
        /// Selects project nodes in the solution explorer: the first project, or the named ones.
        /// </summary>
        public void SelectProject(params string[] names)
        {
            Select((names.Length == 0 ? projects.Take(1) : names.Select(n => projects.First(p => p.Name == n || p.FullName == Path.GetFullPath(n)))).Select(p => (p, VSConstants.VSITEMID_ROOT)));
        }

        /// <summary>
        /// Selects files (names or relative paths) in the solution explorer.
        /// </summary>
        public void SelectFiles(params string[] files)
        {
            Select(files.Select(File).Select(f => (f.Project, f.Id)));
        }

        /// <summary>
        /// Opens a file of the project in the editor and makes it the active window, with lines
        /// firstLine to lastLine selected, or the caret on firstLine.
        /// </summary>
        public void OpenEditor(string file, int firstLine, int lastLine = 0)
        {
            FileNode node = File(file);
            Document = new Editor(node, firstLine, lastLine);
            Select(new[] { (node.Project, node.Id) });
            EditorActive = true;
        }

        private FileNode File(string name)
        {
            return projects.Select(p => p.File(name)).FirstOrDefault(f => f != null) ?? throw new ArgumentException("No such file in the solution: " + name);
        }

        private void Select(IEnumerable<(VcxProject, uint)> items)
        {
            Selection.Clear();
            Selection.AddRange(items);
            EditorActive = false;
        }

        /// <summary>
        /// The group and id of a command the package defines, by its PkgCmdIDList name.
        /// </summary>
        public static Guid Command(string name, out uint id)
        {
            id = (uint)Bridge.Package.GetType("Intel.Cpp.PkgCmdIDList", true).GetField(name)?.GetValue(null);
            string set = name.StartsWith("cmdidIntelGAP_") ? "guidEldaZoGAPCmdSet_PE" : name.StartsWith("cmdidUse") ? "guidEldaZoConvFileCmdSet_PE" : "guidEldaZoCmdSet_PE";
            return (Guid)Bridge.Package.GetType("Intel.Cpp.GuidList", true).GetField(set, BindingFlags.Static | BindingFlags.Public).GetValue(null);
        }

        /// <summary>
        /// Asks the command's state as a menu does: the result, the flags and the menu text the
        /// handler wrote (null when none).
        /// </summary>
        public int QueryStatus(Guid group, uint id, out OLECMDF flags, out string text)
        {
            var cmds = new[] { new OLECMD { cmdID = id } };
            int offset = (int)Marshal.OffsetOf(typeof(OLECMDTEXT), "rgwz");
            IntPtr buffer = Marshal.AllocHGlobal(offset + 2 * 512);
            try
            {
                Marshal.WriteInt32(buffer, (int)OLECMDTEXTF.OLECMDTEXTF_NAME);
                Marshal.WriteInt32(buffer, 4, 0);
                Marshal.WriteInt32(buffer, 8, 512);
                int hr = shell.QueryStatus(ref group, 1, cmds, buffer);
                flags = (OLECMDF)cmds[0].cmdf;
                int length = Marshal.ReadInt32(buffer, 4);
                text = length > 0 ? Marshal.PtrToStringUni(buffer + offset, Math.Min(length, 512)).TrimEnd('\0') : null;
                return hr;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The command as the menu shows it: visible when some handler supports it and does not
        /// hide it, enabled when visible and enabled.
        /// </summary>
        public int QueryStatus(Guid group, uint id, out bool enabled, out bool visible, out string text)
        {
            int hr = QueryStatus(group, id, out OLECMDF flags, out text);
            visible = hr == VSConstants.S_OK && (flags & OLECMDF.OLECMDF_INVISIBLE) == 0;
            enabled = visible && (flags & OLECMDF.OLECMDF_ENABLED) != 0;
            return hr;
        }

        /// <summary>
        /// Runs the command; dialogs it opens are modal and wait for an answer.
        /// </summary>
        public int Exec(Guid group, uint id)
        {
            return shell.Exec(ref group, id, 0, IntPtr.Zero, IntPtr.Zero);
        }

        public void Save()
        {
            projects.ForEach(p => p.Save());
        }

        /// <summary>
        /// Closes the solution: raises AfterClosing.
        /// </summary>
        public void Close()
        {
            if (open)
            {
                open = false;
                Selection.Clear();
                Document = null;
                EditorActive = false;
                Raise("AfterClosing");
            }
        }

        /// <summary>
        /// Closes the solution and disposes the loaded Packages.
        /// </summary>
        public void Dispose()
        {
            Close();
            Packages.ForEach(p => p.Dispose());
            Packages.Clear();
            if (Current == this)
            {
                Current = null;
            }
        }

        /// <summary>
        /// The services of the shell: the automation root (SDTE, DTE), the solution, the selection,
        /// the resource manager, the priority command target registration and help.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(SDTE) || serviceType.FullName == "EnvDTE.DTE" || serviceType.FullName == "EnvDTE80.DTE2")
            {
                return Dte.Instance.Proxy;
            }
            var services = new[] { typeof(SVsSolution), typeof(SVsShellMonitorSelection), typeof(SVsResourceManager), typeof(SVsHelp), typeof(SVsRegisterPriorityCommandTarget) };
            return services.Contains(serviceType) ? shell.Proxy : null;
        }

        internal Pane Pane(string name)
        {
            Pane pane = panes.FirstOrDefault(p => p.Name == name);
            if (pane == null)
            {
                panes.Add(pane = new Pane(name));
            }
            return pane;
        }

        internal List<Delegate> Handlers(string name)
        {
            if (!handlers.TryGetValue(name, out List<Delegate> list))
            {
                handlers[name] = list = new List<Delegate>();
            }
            return list;
        }

        private void Raise(string name, params object[] args)
        {
            Handlers(name).ToList().ForEach(h => h.DynamicInvoke(args));
        }

        /// <summary>
        /// Runs a build of the configuration with one more property: prints it, keeps it for
        /// tests and reports success to the callback.
        /// </summary>
        internal void Build(Cfg cfg, int action, string property, string value, object callback)
        {
            string name = Enum.GetName(Bridge.Type(Com.VC + "bldActionTypes"), action) ?? action.ToString();
            Builds.Add(new Build { Action = name, Project = cfg.Project.Name, Configuration = cfg.Name, Property = property, Value = value });
            Pane("Build").OutputString(string.Format("------ {0}: {1}, {2}: {3}={4}{5}", name, cfg.Project.Name, cfg.Name, property, value, Environment.NewLine));
            Bridge.Type(Com.VC + "IVCBuildCompleteCallback").GetMethod("OnBuildCompleted").Invoke(callback, new object[] { (uint)Builds.Count, true });
        }

        /// <summary>
        /// Writes the vendor compiler's registry entries as its installer does, from a .reg text
        /// (by default the shipped toolsets.txt), in place of those installed before.
        /// </summary>
        public static void InstallToolsets(string regText = null)
        {
            RemoveToolsets();
            RemoveToolsets(regText);
            RegistryKey key = null;
            foreach (string line in Lines(regText))
            {
                if (line.StartsWith("["))
                {
                    key?.Close();
                    key = Registry.LocalMachine.CreateSubKey(KeyName(line));
                }
                else if (line.StartsWith("\""))
                {
                    string[] parts = line.Split(new[] { "\"=\"" }, 2, StringSplitOptions.None);
                    key.SetValue(parts[0].Trim('"'), parts[1].TrimEnd('"'));
                }
            }
            key?.Close();
        }

        /// <summary>
        /// Uninstalls: deletes the keys the .reg text (by default toolsets.txt) names.
        /// </summary>
        public static void RemoveToolsets(string regText = null)
        {
            foreach (string line in Lines(regText).Where(l => l.StartsWith("[")))
            {
                Registry.LocalMachine.DeleteSubKeyTree(KeyName(line), false);
            }
        }

        private static IEnumerable<string> Lines(string regText)
        {
            if (regText == null)
            {
                using (var reader = new StreamReader(typeof(VisualStudio).Assembly.GetManifestResourceStream("toolsets.txt")))
                {
                    regText = reader.ReadToEnd();
                }
            }
            return regText.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith(";"));
        }

        private static string KeyName(string line)
        {
            string name = line.Trim('[', ']');
            return name.Substring(name.IndexOf('\\') + 1);
        }

        /// <summary>
        /// The site packages get: Visual Studio's global service provider. The package base class
        /// keeps the first site for good, so it answers for the Visual Studio that is open.
        /// </summary>
        private sealed class Site : System.IServiceProvider
        {
            internal static readonly Site Instance = new Site();

            public object GetService(Type serviceType) => Current?.GetService(serviceType);
        }
    }
}
