// Stands in for Visual Studio: the automation model (DTE) of the shell, its output window and the
// C++ text editor with its selection and code model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace StandIn
{
    /// <summary>
    /// The automation root, one per process as in Visual Studio (the package keeps it): it
    /// answers for the Visual Studio that is open, and is also its events, solution events, tool
    /// windows, output window and output pane collection.
    /// </summary>
    public sealed class Dte : Com
    {
        internal static readonly Dte Instance = new Dte();

        private Dte()
        {
        }

        private static VisualStudio Vs => VisualStudio.Current;

        protected override string Types => "EnvDTE80.DTE2 EnvDTE.Events EnvDTE.SolutionEvents EnvDTE80.ToolWindows EnvDTE.OutputWindow EnvDTE.OutputWindowPanes";

        public Dte Events => this;
        public Dte SolutionEvents => this;
        public Dte ToolWindows => this;
        public Dte OutputWindow => this;
        public Dte OutputWindowPanes => this;
        public Win ActiveWindow => Vs.EditorActive ? Vs.Document.Window : Vs.Explorer;
        public Editor ActiveDocument => Vs.Document;

        public Pane Add(string name) => Vs.Pane(name);

        public IEnumerator GetEnumerator() => Each(Vs.Panes);

        public void add_Opened(Delegate handler) => Vs.Handlers("Opened").Add(handler);
        public void add_AfterClosing(Delegate handler) => Vs.Handlers("AfterClosing").Add(handler);
        public void add_ProjectAdded(Delegate handler) => Vs.Handlers("ProjectAdded").Add(handler);
    }

    /// <summary>
    /// A window; the package only compares windows.
    /// </summary>
    public sealed class Win : Com
    {
        protected override string Types => "EnvDTE.Window";
    }

    /// <summary>
    /// An output window pane: its text goes to standard output and is kept.
    /// </summary>
    public sealed class Pane : Com
    {
        private readonly StringBuilder text = new StringBuilder();

        internal Pane(string name)
        {
            Name = name;
        }

        protected override string Types => "EnvDTE.OutputWindowPane";

        public string Name { get; }
        public string Text => text.ToString();

        public void OutputString(string line)
        {
            text.Append(line);
            VisualStudio.Current.Output.Append(line);
            Console.Write(line);
        }
    }

    /// <summary>
    /// A C++ file open in the text editor: the document, which is also its text selection.
    /// </summary>
    public sealed class Editor : Com
    {
        internal readonly Win Window = new Win();
        private readonly List<Function> functions;

        internal Editor(FileNode file, int firstLine, int lastLine)
        {
            File = file;
            functions = Function.Scan(System.IO.File.ReadAllText(file.FullPath));
            functions.ForEach(f => f.Editor = this);
            TopPoint = new Point(this, firstLine);
            BottomPoint = ActivePoint = new Point(this, Math.Max(firstLine, lastLine));
        }

        protected override string Types => "EnvDTE.Document EnvDTE.TextSelection";

        public FileNode File { get; }
        public Win ActiveWindow => Window;
        public string Name => File.Name;
        public Editor Selection => this;
        public Point TopPoint { get; }
        public Point BottomPoint { get; }
        public Point ActivePoint { get; }

        /// <summary>
        /// The innermost function whose lines hold the line, or null.
        /// </summary>
        public Function FunctionAt(int line) => functions.Where(f => f.Start <= line && line <= f.End).OrderBy(f => f.End - f.Start).FirstOrDefault();

        internal Point At(int line) => new Point(this, line);
    }

    public sealed class Point : Com
    {
        private readonly Editor editor;

        internal Point(Editor editor, int line)
        {
            this.editor = editor;
            Line = line;
        }

        protected override string Types => "EnvDTE.VirtualPoint";

        public int Line { get; }

        /// <summary>
        /// The code element of the kind that holds the point: functions only (vsCMElementFunction).
        /// </summary>
        public Function get_CodeElement(int scope) => scope == 2 ? editor.FunctionAt(Line) : null;
    }

    /// <summary>
    /// A function of the file, found by a brace-matching scan of its text.
    /// </summary>
    public sealed class Function : Com
    {
        internal Editor Editor;

        protected override string Types => "EnvDTE.CodeElement EnvDTE.CodeFunction";

        public string Name { get; set; }
        public string FullName { get; private set; }
        public int Start { get; private set; }
        public int End { get; private set; }
        public Point StartPoint => Editor.At(Start);
        public Point EndPoint => Editor.At(End);

        /// <summary>
        /// Finds the function definitions of C++ text: their full names (namespaces and classes
        /// joined by ::), first and last lines. Comments, literals and preprocessor lines are
        /// skipped; a brace opens a namespace, a class, a function body or another block by the
        /// text before it.
        /// </summary>
        internal static List<Function> Scan(string text)
        {
            var found = new List<Function>();
            var scopes = new Stack<(string Name, Function Body)>();
            var head = new StringBuilder();
            int line = 1, headLine = 1;
            bool lineStart = true;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                char next = i + 1 < text.Length ? text[i + 1] : '\0';
                if (c == '\n' || (c == '/' && next == '/') || (c == '#' && lineStart))
                {
                    for (; c != '\n' && i + 1 < text.Length; c = text[++i])
                    {
                    }
                    line += c == '\n' ? 1 : 0;
                    lineStart = true;
                    head.Append(' ');
                    continue;
                }
                if (c == '/' && next == '*')
                {
                    int e = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    e = e < 0 ? text.Length : e + 1;
                    line += text.Substring(i, e - i).Count(x => x == '\n');
                    i = e;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    head.Append(' ');
                    continue;
                }
                lineStart = false;
                if (c == '"' || c == '\'')
                {
                    for (i++; i < text.Length && text[i] != c; i++)
                    {
                        i += text[i] == '\\' ? 1 : 0;
                    }
                }
                string h = head.ToString().Trim();
                if (h.Length == 0)
                {
                    headLine = line;
                }
                if (c == '{')
                {
                    scopes.Push(Open(h, headLine, scopes));
                }
                else if (c == '}' && scopes.Count > 0 && scopes.Pop().Body is Function f)
                {
                    f.End = line;
                    found.Add(f);
                }
                if (c == '{' || c == '}' || c == ';' || (c == ':' && next != ':' && Regex.IsMatch(h, @"^(public|protected|private)$")))
                {
                    head.Clear();
                }
                else
                {
                    head.Append(c);
                }
            }
            return found;
        }

        private static (string, Function) Open(string head, int line, Stack<(string Name, Function Body)> scopes)
        {
            if (scopes.Any(s => s.Name == null))
            {
                return (null, null);
            }
            Match m = Regex.Match(head, @"^namespace\s*([\w:]*)$|^(?:template\s*<.*>\s*)?(?:class|struct|union)\s+(?:\w+\s+)*?(\w+)(?:\s+final)?\s*(?::[^(]*)?$");
            if (m.Success)
            {
                return (m.Groups[1].Value + m.Groups[2].Value, null);
            }
            m = Regex.Match(head, @"([\w:~]+)\s*\(");
            if (!m.Success || head.Split('(')[0].Contains("=") || Regex.IsMatch(head, @"^(if|for|while|switch|catch|do|else)\b"))
            {
                return (m.Success || head.Contains("=") ? null : "", null);
            }
            string name = string.Join("::", scopes.Reverse().Select(s => s.Name).Where(n => n.Length > 0).Concat(new[] { m.Groups[1].Value }));
            return (null, new Function { FullName = name, Name = name.Substring(name.LastIndexOf(':') + 1), Start = line });
        }
    }
}
