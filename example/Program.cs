// The host's part of Visual Studio, short: opens a project in the Visual Studio stand-in, loads the
// package, puts the selection or the editor where asked, routes one command through QueryStatus and
// Exec (its message boxes and dialogs wait for the user), saves and prints what changed.
using System;
using System.IO;
using System.Linq;
using Intel.Cpp;
using Microsoft.VisualStudio;
using StandIn;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        // Without a project path and a command, the usage goes to standard error and the exit code
        // is 2; nothing is opened.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Example <project.vcxproj> <command> [--files a.cpp,b.cpp | --file a.cpp [--line N | --lines A-B]] [--config Debug|Win32] [--no-toolsets]");
            Console.Error.WriteLine("command: a PkgCmdIDList name (cmdidUpgradeProject...), PgoMenu or OptionsRoot");
            return 2;
        }
        // Option gives the argument after the first occurrence of name, or null when name is
        // absent or is the last argument; for p.vcxproj X --file a.cpp, Option("--file") is
        // "a.cpp".
        string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
        string project = args[0], command = args[1], file = Option("--file"), lines = Option("--lines") ?? Option("--line") ?? "1";
        // The file is read before the host opens the project, so the diff at the end compares the
        // file as it was with what Save wrote.
        string[] before = File.ReadAllLines(project);

        using (VisualStudio vs = VisualStudio.Open(project, seedToolsets: !args.Contains("--no-toolsets")))
        {
            if (Option("--config") != null)
            {
                vs.ActiveConfiguration = Option("--config");
            }
            vs.LoadPackage(new IntelPackage());
            // --files wins over --file; with neither, nothing is selected.
            if (Option("--files") != null)
            {
                vs.SelectFiles(Option("--files").Split(','));
            }
            else if (file != null)
            {
                int[] range = lines.Split('-').Select(int.Parse).ToArray();
                vs.OpenEditor(file, range[0], range.Last());
            }
            Console.WriteLine("Active configuration: " + vs.ActiveConfiguration);

            // These two commands return inside the using block, so the host is disposed but
            // nothing is executed, saved or diffed.
            if (command == "OptionsRoot")
            {
                Console.WriteLine("Options root: " + IntelPackage.ToolsOptionsRootName);
                return 0;
            }
            if (command == "PgoMenu")
            {
                foreach (VSConstants.VSStd2KCmdID id in new[] { VSConstants.VSStd2KCmdID.ECMD_OTB_PGO_INSTRUMENT, VSConstants.VSStd2KCmdID.ECMD_OTB_PGO_OPT, VSConstants.VSStd2KCmdID.ECMD_OTB_PGO_UPDATE, VSConstants.VSStd2KCmdID.ECMD_OTB_PGO_RUNSCENARIO })
                {
                    vs.QueryStatus(VSConstants.CMDSETID.StandardCommandSet2K_guid, (uint)id, out bool on, out bool shown, out _);
                    Console.WriteLine("PGO menu item {0}: {1}", id, on ? "enabled" : shown ? "disabled" : "hidden");
                }
                return 0;
            }

            Guid group = VisualStudio.Command(command, out uint cmdId);
            vs.QueryStatus(group, cmdId, out bool enabled, out bool visible, out string text);
            Console.WriteLine("{0}: {1}{2}", command, enabled ? "enabled" : visible ? "disabled" : "hidden", text == null ? "" : ", menu text: " + text);
            // Only an enabled command is executed and saved; a disabled or hidden one never
            // reaches Exec or Save.
            if (enabled)
            {
                int hr = vs.Exec(group, cmdId);
                Console.WriteLine();
                Console.WriteLine("Exec returned 0x{0:X8}", hr);
                vs.Save();
            }
        }

        string[] after = File.ReadAllLines(project);
        Console.WriteLine("Changes in " + project + ":");
        Diff(before, after);
        return 0;
    }

    /// <summary>
    /// Prints a line diff: "-" lines removed, "+" lines added (longest common subsequence).
    /// </summary>
    private static void Diff(string[] a, string[] b)
    {
        // common[i, j] is the length of the longest common subsequence of a[i..] and b[j..]; the
        // extra row and column stay 0 for the empty suffixes.
        var common = new int[a.Length + 1, b.Length + 1];
        for (int i = a.Length - 1; i >= 0; i--)
        {
            for (int j = b.Length - 1; j >= 0; j--)
            {
                common[i, j] = a[i] == b[j] ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);
            }
        }
        int x = 0, y = 0, changes = 0;
        while (x < a.Length || y < b.Length)
        {
            if (x < a.Length && y < b.Length && a[x] == b[y])
            {
                x++;
                y++;
                continue;
            }
            changes++;
            // Taking b[y] is chosen while it keeps at least as long a common subsequence, so at a
            // tie additions print first: a = [x], b = [y] gives "+ y" then "- x".
            if (y < b.Length && (x == a.Length || common[x, y + 1] >= common[x + 1, y]))
            {
                Console.WriteLine("+ " + b[y++]);
            }
            else
            {
                Console.WriteLine("- " + a[x++]);
            }
        }
        Console.WriteLine(changes == 0 ? "(none)" : "");
    }
}
