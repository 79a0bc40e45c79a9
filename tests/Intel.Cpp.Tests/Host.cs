/*
 * Writes a small C++ project to disk from compact spec strings, opens it with VisualStudio.Open
 * and loads the package, then gives tests helpers to read settings, query and run commands, and
 * answer dialogs. The constructor writes the source files and the project XML into a unique temp
 * directory, and Dispose disposes Vs before deleting that directory. Run starts a Windows Forms
 * timer before executing the command, so each dialog opened during Exec is found on a tick,
 * recorded in Shown and closed with the next queued answer. Settings are read unevaluated, while
 * toolsets are read by evaluating $(PlatformToolset).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using StandIn;

namespace Intel.Cpp.Tests
{
    /// <summary>
    /// A small project written by the test, opened in the Visual Studio stand-in with the package
    /// loaded as the example host loads it; dialogs are answered by a timer, in order.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Toolset name given to the vendor configurations of the default specs, and compared by
        /// tests against evaluated toolsets.
        /// </summary>
        public const string Vendor = "ICL 19.1";
        public readonly VisualStudio Vs;
        /// <summary>
        /// One entry per dialog that Run answered, as "TypeName: caption: text", kept across
        /// several Run calls.
        /// </summary>
        public readonly List<string> Shown = new List<string>();
        /// <summary>
        /// The GUID in "N" format makes each Host's directory unique, so tests running side by side
        /// never share project files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pkg-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// configs: "Debug|Win32:toolset:type:Name=value;Name=value" (ClCompile settings);
        /// files: "a.cpp" or "stdafx.cpp:PrecompiledHeader=Create" (set for every configuration).
        /// </summary>
        public Host(string[] configs = null, string[] files = null, bool toolsets = true, string applicationType = null, Func<string, string> edit = null)
        {
            // With the default specs the last entry, Release|x64 on the vendor toolset, becomes
            // the active configuration when the project opens.
            configs = configs ?? new[] { "Debug|Win32:v142:Application:Optimization=Disabled", "Release|x64:" + Vendor + ":Application:Optimization=MaxSpeed" };
            files = files ?? new[] { "a.cpp", "b.cpp:PrecompiledHeader=Use", "stdafx.cpp:PrecompiledHeader=Create" };
            Directory.CreateDirectory(dir);
            var xml = new List<string> { "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">", "<ItemGroup>" };
            // Each spec splits into name, toolset, type and optional settings, e.g.
            // "Debug|Win32:v142:Application:Optimization=Disabled" gives four parts, and the name
            // splits on '|' into Debug and Win32.
            var specs = configs.Select(c => c.Split(':')).ToList();
            xml.AddRange(specs.Select(s => string.Format("<ProjectConfiguration Include=\"{0}\"><Configuration>{1}</Configuration><Platform>{2}</Platform></ProjectConfiguration>", s[0], s[0].Split('|')[0], s[0].Split('|')[1])));
            xml.Add("</ItemGroup>");
            foreach (string[] s in specs)
            {
                string cond = "'$(Configuration)|$(Platform)'=='" + s[0] + "'";
                // An empty toolset part writes no PlatformToolset element, and ApplicationType is
                // written only when the argument is given.
                xml.Add(string.Format("<PropertyGroup Condition=\"{0}\" Label=\"Configuration\"><ConfigurationType>{1}</ConfigurationType>{2}{3}</PropertyGroup>", cond, s[2],
                    s[1].Length > 0 ? "<PlatformToolset>" + s[1] + "</PlatformToolset>" : "", applicationType == null ? "" : "<ApplicationType>" + applicationType + "</ApplicationType>"));
                // The settings part becomes ClCompile children through Elements, e.g.
                // "Optimization=Disabled" gives <Optimization>Disabled</Optimization>.
                xml.Add(string.Format("<ItemDefinitionGroup Condition=\"{0}\"><ClCompile>{1}</ClCompile></ItemDefinitionGroup>", cond, Elements(s.Length > 3 ? s[3] : "")));
            }
            xml.Add("<ItemGroup>");
            foreach (string[] f in files.Select(f => f.Split(':')))
            {
                // Every listed file gets the same small compilable body, so only the project
                // metadata tells the files apart.
                File.WriteAllText(Path.Combine(dir, f[0]), "namespace n\n{\nint sum(int a, int b)\n{\n    return a + b;\n}\n}\n");
                // File metadata is repeated once per configuration, each copy with its own
                // Condition; with two specs, "b.cpp:PrecompiledHeader=Use" yields two
                // PrecompiledHeader elements.
                string meta = f.Length > 1 ? string.Concat(specs.Select(s => Elements(f[1], " Condition=\"'$(Configuration)|$(Platform)'=='" + s[0] + "'\""))) : "";
                xml.Add(string.Format("<ClCompile Include=\"{0}\">{1}</ClCompile>", f[0], meta));
            }
            xml.Add("</ItemGroup></Project>");
            // The edit hook receives the complete XML text before it is written, so a test can
            // corrupt the file on purpose.
            File.WriteAllText(ProjectFile, (edit ?? (text => text))(string.Join("\n", xml)));
            Vs = VisualStudio.Open(ProjectFile, toolsets);
            // The project is opened first, then the last spec is made active, and only then is the
            // package loaded.
            Vs.ActiveConfiguration = specs.Last()[0];
            Vs.LoadPackage(new IntelPackage());
        }

        public string ProjectFile => Path.Combine(dir, "P.vcxproj");

        /// <summary>
        /// Every ';'-separated entry must have the form Name=value; empty entries are dropped, so
        /// an empty string gives no elements, and attributes are copied into each opening tag.
        /// </summary>
        private static string Elements(string settings, string attributes = "")
        {
            return string.Concat(settings.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('='))
                .Select(p => string.Format("<{0}{2}>{1}</{0}>", p[0], p[1], attributes)));
        }

        public Cfg Cfg(string name)
        {
            return Vs.Project.Cfgs.First(c => c.Name == name);
        }

        public string Toolset(string cfg)
        {
            return Cfg(cfg).Evaluate("$(PlatformToolset)");
        }

        /// <summary>
        /// A ClCompile setting of a configuration, or of a file in it (inherited when the file
        /// does not set it).
        /// </summary>
        public string Cl(string cfg, string name, string file = null)
        {
            // Without a file the configuration's VCCLCompilerTool is read; with a file, that
            // file's configuration named cfg is read instead.
            Props tool = file == null ? (Props)Cfg(cfg).Tools.Item("VCCLCompilerTool") : ((FileCfg)Vs.Project.File(file).FileConfigurations.Item(cfg)).Tool;
            return tool.GetUnevaluatedPropertyValue(name);
        }

        public void SetGeneral(string cfg, string name, string value)
        {
            ((Props)Cfg(cfg).Rules.Item("ConfigurationGeneral")).SetPropertyValue(name, value);
        }

        public (bool Enabled, bool Visible, string Text) Query(string command)
        {
            Guid group = VisualStudio.Command(command, out uint id);
            Vs.QueryStatus(group, id, out bool enabled, out bool visible, out string text);
            return (enabled, visible, text);
        }

        /// <summary>
        /// Runs a command as the menu does; each dialog that opens is answered by the next answer.
        /// </summary>
        public int Run(string command, params Func<Form, DialogResult>[] answers)
        {
            Guid group = VisualStudio.Command(command, out uint id);
            var queue = new Queue<Func<Form, DialogResult>>(answers);
            var seen = new HashSet<Form>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The newest visible form not yet answered is taken; the seen set keeps a form
                    // that is still closing from being recorded and answered twice.
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !seen.Contains(f));
                    if (form != null)
                    {
                        seen.Add(form);
                        // The message text comes from a private msgbox_text field when it exists
                        // and is not null, otherwise from all controls named lblInfo, joined with
                        // spaces.
                        Shown.Add(form.GetType().Name + ": " + form.Text + ": " + (form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form)
                            ?? string.Join(" ", form.Controls.Find("lblInfo", true).Select(c => c.Text))));
                        // Setting DialogResult closes a modal form; once the queue is empty any
                        // further dialog is answered with Abort.
                        form.DialogResult = queue.Count > 0 ? queue.Dequeue()(form) : DialogResult.Abort;
                    }
                };
                // A Windows Forms timer ticks only while this thread pumps messages, as a modal
                // dialog does inside Exec, so it has to be running before Exec is called.
                timer.Start();
                return Vs.Exec(group, id);
            }
        }

        public static DialogResult Ok(Form form)
        {
            return DialogResult.OK;
        }

        public static DialogResult Cancel(Form form)
        {
            return DialogResult.Cancel;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Vs is disposed before the directory holding the project and source files is deleted
        /// recursively.
        /// </summary>
        public void Dispose()
        {
            Vs.Dispose();
            Directory.Delete(dir, true);
        }
    }
}
