// Stands in for Visual Studio: the C++ project system over a .vcxproj file. The project is its
// hierarchy (IVsHierarchy, IVsBuildPropertyStorage) and answers as EnvDTE.Project and VCProject;
// configurations, files and their compiler settings are read from and written to the XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Build.Exceptions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace StandIn
{
    public sealed class VcxProject : Com
    {
        internal static readonly XNamespace Ns = "http://schemas.microsoft.com/developer/msbuild/2003";
        private readonly XDocument doc;
        internal readonly VisualStudio Host;

        internal VcxProject(VisualStudio host, string path)
        {
            Host = host;
            FullName = Path.GetFullPath(path);
            Name = Path.GetFileNameWithoutExtension(path);
            doc = XDocument.Load(FullName, LoadOptions.SetLineInfo);
            Cfgs = doc.Descendants(Ns + "ProjectConfiguration").Select(e => new Cfg(this, (string)e.Element(Ns + "Configuration"), (string)e.Element(Ns + "Platform"))).ToList();
            Files = doc.Root.Elements(Ns + "ItemGroup").Elements()
                .Where(e => e.Attribute("Include") != null && !new[] { "ProjectConfiguration", "ProjectReference", "Reference" }.Contains(e.Name.LocalName))
                .Select((e, i) => new FileNode(this, e, (uint)i + 1)).ToList();
            Configurations = new Coll(Cfgs, c => ((Cfg)c).Name);
            ConfigurationManager = new CfgManager(this);
            Active = Cfgs.FirstOrDefault();
        }

        protected override string Types => "EnvDTE.Project " + VC + "VCProject " + SI + "IVsHierarchy " + SI + "IVsBuildPropertyStorage";

        public IReadOnlyList<Cfg> Cfgs { get; }
        public IReadOnlyList<FileNode> Files { get; }
        public Cfg Active { get; internal set; }
        public string FullName { get; }
        public string Name { get; set; }
        public object Object => this;
        public CfgManager ConfigurationManager { get; }
        public object VCProjectEngine => Host.Engine;
        public Coll Configurations { get; }

        public void Save()
        {
            doc.Save(FullName);
        }

        public FileNode File(string name)
        {
            return Files.FirstOrDefault(f => string.Equals(f.UnexpandedRelativePath, name, StringComparison.OrdinalIgnoreCase))
                ?? Files.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static string Cond(string cfg) => "'$(Configuration)|$(Platform)'=='" + cfg + "'";

        /// <summary>
        /// Whether an element applies to the configuration: its condition names it, or it has none.
        /// With exact, only the configuration's own condition counts. A condition with unbalanced
        /// quotes makes the project file invalid, as MSBuild finds when it evaluates it.
        /// </summary>
        internal bool Is(XElement e, string cfg, bool exact = false)
        {
            string c = (string)e.Attribute("Condition");
            if (c != null && c.Count(x => x == '\'') % 2 != 0)
            {
                var at = (IXmlLineInfo)e;
                throw new InvalidProjectFileException(string.Format("{0}({1},{2}): The condition {3} has unbalanced quotes.", FullName, at.LineNumber, at.LinePosition, c));
            }
            // Here a condition matches only if it equals the standard configuration test once
            // spaces are removed, and case counts; MSBuild evaluates any condition expression and
            // compares strings without regard to case, so other valid conditions are treated as
            // not naming the configuration.
            return c == null ? !exact : c.Replace(" ", "") == Cond(cfg).Replace(" ", "");
        }

        /// <summary>
        /// Groups, and through it General and ClCompile, see only elements in the project file
        /// itself and give an empty string when nothing there sets a value; MSBuild also evaluates
        /// imported files, so properties and compiler defaults set in imports read as empty in this
        /// stub.
        /// </summary>
        private IEnumerable<XElement> Groups(string tag, string cfg) => doc.Root.Elements(Ns + tag).Where(g => Is(g, cfg));

        /// <summary>
        /// A property as the project file sets it for the configuration: the last definition wins.
        /// </summary>
        internal string General(string cfg, string name) => Groups("PropertyGroup", cfg).Elements(Ns + name).LastOrDefault()?.Value ?? "";

        internal string ClCompile(string cfg, string name) => Groups("ItemDefinitionGroup", cfg).Elements(Ns + "ClCompile").Elements(Ns + name).LastOrDefault()?.Value ?? "";

        /// <summary>
        /// Writes (or with null deletes) a configuration property and raises the engine's event
        /// when PlatformToolset actually changed.
        /// </summary>
        internal void SetGeneral(Cfg cfg, string name, string value)
        {
            string old = General(cfg.Name, name);
            XElement group = Groups("PropertyGroup", cfg.Name).LastOrDefault(g => (string)g.Attribute("Label") == "Configuration" && Is(g, cfg.Name, true));
            if (value != null && group == null)
            {
                group = new XElement(Ns + "PropertyGroup", new XAttribute("Condition", Cond(cfg.Name)), new XAttribute("Label", "Configuration"));
                (doc.Root.Elements(Ns + "PropertyGroup").LastOrDefault(g => g.Attribute("Label") != null) ?? doc.Root.Elements().First()).AddAfterSelf(group);
            }
            Write(value == null ? Groups("PropertyGroup", cfg.Name).Where(g => Is(g, cfg.Name, true)) : new[] { group }, name, value);
            // In this stub only a PlatformToolset change raises the engine event here, and in
            // SetClCompile only a UseMSVC change does; Visual Studio's engine raises
            // ItemPropertyChange2 for changes of other properties as well.
            if (name == "PlatformToolset" && old != General(cfg.Name, name))
            {
                Host.Engine.Raise(cfg, name);
            }
        }

        /// <summary>
        /// Writes (or deletes) a compiler setting of a configuration or, with file, of one file;
        /// raises the engine's event when UseMSVC actually changed.
        /// </summary>
        internal void SetClCompile(Cfg cfg, FileCfg file, string name, string value)
        {
            string old = file?.Get(name) ?? ClCompile(cfg.Name, name);
            if (file != null)
            {
                IEnumerable<XElement> own = file.File.Item.Elements(Ns + name).Where(e => Is(e, cfg.Name, true));
                if (value != null && !own.Any())
                {
                    file.File.Item.Add(new XElement(Ns + name, new XAttribute("Condition", Cond(cfg.Name))));
                }
                Write(new[] { file.File.Item }, name, value, cfg.Name);
            }
            else
            {
                XElement group = doc.Root.Elements(Ns + "ItemDefinitionGroup").LastOrDefault(g => Is(g, cfg.Name, true));
                if (value != null && group == null)
                {
                    group = new XElement(Ns + "ItemDefinitionGroup", new XAttribute("Condition", Cond(cfg.Name)));
                    (doc.Root.Elements(Ns + "ItemDefinitionGroup").LastOrDefault() ?? doc.Root.Elements(Ns + "PropertyGroup").Last()).AddAfterSelf(group);
                }
                if (value != null && group.Element(Ns + "ClCompile") == null)
                {
                    group.AddFirst(new XElement(Ns + "ClCompile"));
                }
                Write(doc.Root.Elements(Ns + "ItemDefinitionGroup").Where(g => Is(g, cfg.Name, true)).Elements(Ns + "ClCompile"), name, value);
            }
            string now = file?.Get(name) ?? ClCompile(cfg.Name, name);
            if (name == "UseMSVC" && old != now)
            {
                Host.Engine.Raise((Com)file ?? cfg, name);
            }
        }

        /// <summary>
        /// Sets the value in the first parent (creating the element) or deletes it from all; with
        /// cfg, only the elements whose condition names that configuration.
        /// </summary>
        private void Write(IEnumerable<XElement> parents, string name, string value, string cfg = null)
        {
            List<XElement> found = parents.Elements(Ns + name).Where(e => cfg == null || Is(e, cfg, true)).ToList();
            if (value == null)
            {
                found.ForEach(e => e.Remove());
            }
            else if (found.Count > 0)
            {
                found.Last().Value = value;
            }
            else
            {
                parents.First().Add(new XElement(Ns + name, value));
            }
        }

        private FileNode Node(uint itemid) => itemid >= 1 && itemid <= Files.Count ? Files[(int)itemid - 1] : null;

        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            pvar = null;
            FileNode file = Node(itemid);
            if (file == null && itemid != VSConstants.VSITEMID_ROOT)
            {
                return VSConstants.E_INVALIDARG;
            }
            switch ((__VSHPROPID)propid)
            {
                case __VSHPROPID.VSHPROPID_ExtObject:
                    pvar = file?.Proxy ?? Proxy;
                    return VSConstants.S_OK;
                case __VSHPROPID.VSHPROPID_FirstChild:
                    pvar = file == null && Files.Count > 0 ? 1 : -1;
                    return VSConstants.S_OK;
                case __VSHPROPID.VSHPROPID_NextSibling:
                    pvar = file != null && file.Id < Files.Count ? (int)file.Id + 1 : -1;
                    return VSConstants.S_OK;
            }
            return VSConstants.DISP_E_MEMBERNOTFOUND;
        }

        public int GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            pguid = itemid == VSConstants.VSITEMID_ROOT ? VSConstants.UICONTEXT.VCProject_guid : VSConstants.GUID_ItemType_PhysicalFile;
            return propid == (int)__VSHPROPID.VSHPROPID_TypeGuid && (itemid == VSConstants.VSITEMID_ROOT || Node(itemid) != null) ? VSConstants.S_OK : VSConstants.DISP_E_MEMBERNOTFOUND;
        }

        public int GetPropertyValue(string pszPropName, string pszConfigName, uint storage, out string pbstrPropValue)
        {
            // The storage argument is ignored and the project file is always read; Visual Studio
            // uses that argument to choose between the project file and the user file.
            pbstrPropValue = General(pszConfigName, pszPropName);
            return VSConstants.S_OK;
        }

        public int RemoveProperty(string pszPropName, string pszConfigName, uint storage)
        {
            Cfg cfg = Cfgs.FirstOrDefault(c => c.Name == pszConfigName);
            if (cfg == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            SetGeneral(cfg, pszPropName, null);
            return VSConstants.S_OK;
        }
    }

    /// <summary>
    /// A project configuration, as EnvDTE.Configuration and VCConfiguration.
    /// </summary>
    public sealed class Cfg : Com
    {
        internal readonly VcxProject Project;

        internal Cfg(VcxProject project, string configuration, string platform)
        {
            Project = project;
            ConfigurationName = configuration;
            PlatformName = platform;
            Platform = new Plat(platform);
            Tools = new Coll(new[] { new Props(this, null, false) }, c => "VCCLCompilerTool");
            Rules = new Coll(new[] { new Props(this, null, true) }, c => "ConfigurationGeneral");
        }

        protected override string Types => "EnvDTE.Configuration " + VC + "VCConfiguration";

        public string ConfigurationName { get; }
        public string PlatformName { get; }
        public string Name => ConfigurationName + "|" + PlatformName;
        public Plat Platform { get; }
        public Coll Tools { get; }
        public Coll Rules { get; }

        /// <summary>
        /// Expands $(Name) macros: the project's path, the configuration and platform, and the
        /// configuration's properties.
        /// </summary>
        public string Evaluate(string text)
        {
            // Expansion is a single pass over $(Name) forms, so a property value that itself holds
            // $(...) stays unexpanded, and property functions such as $([...]) pass through
            // unchanged; MSBuild expands nested references and evaluates property functions.
            return Regex.Replace(text ?? "", @"\$\((\w+)\)", m =>
            {
                switch (m.Groups[1].Value)
                {
                    case "MSBuildProjectFullPath": return Project.FullName;
                    case "Configuration": return ConfigurationName;
                    case "Platform": return PlatformName;
                    default: return Project.General(Name, m.Groups[1].Value);
                }
            });
        }

        public void BuildWithProperty(int bldType, string bstrPropertyName, string bstrPropertyValue, object callback)
        {
            Project.Host.Build(this, bldType, bstrPropertyName, bstrPropertyValue, callback);
        }
    }

    public sealed class Plat : Com
    {
        internal Plat(string name)
        {
            Name = name;
        }

        protected override string Types => VC + "VCPlatform";

        public string Name { get; }
    }

    /// <summary>
    /// IVCCollection: items by 1-based index or by name.
    /// </summary>
    public sealed class Coll : Com
    {
        private readonly IEnumerable<Com> items;
        private readonly Func<Com, string> key;

        internal Coll(IEnumerable<Com> items, Func<Com, string> key)
        {
            this.items = items;
            this.key = key;
        }

        protected override string Types => VC + "IVCCollection";

        public object Item(object index)
        {
            return index is int i ? items.ElementAtOrDefault(i - 1) : items.FirstOrDefault(c => string.Equals(key(c), index as string, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator() => Each(items);
    }

    /// <summary>
    /// A rule's property storage: the configuration's general properties, its compiler settings
    /// (the ItemDefinitionGroup) or one file's compiler settings.
    /// </summary>
    public sealed class Props : Com
    {
        private readonly Cfg cfg;
        private readonly FileCfg file;
        private readonly bool general;

        internal Props(Cfg cfg, FileCfg file, bool general)
        {
            this.cfg = cfg;
            this.file = file;
            this.general = general;
        }

        protected override string Types => (general ? "" : VC + "VCCLCompilerTool ") + VC + "IVCRulePropertyStorage";

        public string GetUnevaluatedPropertyValue(string name) => general ? cfg.Project.General(cfg.Name, name) : file?.Get(name) ?? cfg.Project.ClCompile(cfg.Name, name);

        public string GetEvaluatedPropertyValue(string name) => cfg.Evaluate(GetUnevaluatedPropertyValue(name));

        public void SetPropertyValue(string name, string value) => Set(name, value);

        public void DeleteProperty(string name) => Set(name, null);

        private void Set(string name, string value)
        {
            if (general)
            {
                cfg.Project.SetGeneral(cfg, name, value);
            }
            else
            {
                cfg.Project.SetClCompile(cfg, file, name, value);
            }
        }
    }

    /// <summary>
    /// A file of the project, as EnvDTE.ProjectItem and VCFile.
    /// </summary>
    public sealed class FileNode : Com
    {
        internal readonly VcxProject Project;
        internal readonly XElement Item;
        internal readonly uint Id;

        internal FileNode(VcxProject project, XElement item, uint id)
        {
            Project = project;
            Item = item;
            Id = id;
            FileConfigurations = new Coll(project.Cfgs.Select(c => new FileCfg(this, c)).ToList(), c => ((FileCfg)c).Cfg.Name);
        }

        protected override string Types => "EnvDTE.ProjectItem " + VC + "VCFile";

        public object Object => this;
        public Coll FileConfigurations { get; }
        public string UnexpandedRelativePath => (string)Item.Attribute("Include");
        public string FullPath => Path.Combine(Path.GetDirectoryName(Project.FullName), UnexpandedRelativePath.Replace('\\', '/'));
        public string Name => Path.GetFileName(FullPath);

        public int FileType
        {
            get
            {
                string ext = Path.GetExtension(Name).ToLowerInvariant();
                return new[] { ".cpp", ".cc", ".cxx", ".c" }.Contains(ext) ? 0 : new[] { ".h", ".hpp", ".hxx" }.Contains(ext) ? 2 : -1;
            }
        }

        public string ItemType
        {
            get { return Item.Name.LocalName; }
            set { Item.Name = VcxProject.Ns + value; }
        }
    }

    public sealed class FileCfg : Com
    {
        internal readonly FileNode File;
        internal readonly Cfg Cfg;

        internal FileCfg(FileNode file, Cfg cfg)
        {
            File = file;
            Cfg = cfg;
            Tool = new Props(cfg, this, false);
        }

        protected override string Types => VC + "VCFileConfiguration";

        public Props Tool { get; }

        /// <summary>
        /// The file's own value for the configuration, else the configuration's.
        /// </summary>
        internal string Get(string name) => File.Item.Elements(VcxProject.Ns + name).LastOrDefault(e => Cfg.Project.Is(e, Cfg.Name))?.Value ?? Cfg.Project.ClCompile(Cfg.Name, name);
    }

    public sealed class CfgManager : Com
    {
        private readonly VcxProject project;

        internal CfgManager(VcxProject project)
        {
            this.project = project;
        }

        protected override string Types => "EnvDTE.ConfigurationManager";

        public object ConfigurationRowNames => project.Cfgs.Select(c => c.ConfigurationName).Distinct().ToArray();
        public object PlatformNames => project.Cfgs.Select(c => c.PlatformName).Distinct().ToArray();
        public Cfg ActiveConfiguration => project.Active;
    }

    /// <summary>
    /// The project engine, one per Visual Studio, which is also its event source.
    /// </summary>
    public sealed class Engine : Com
    {
        private readonly List<Delegate> handlers = new List<Delegate>();

        protected override string Types => VC + "VCProjectEngine " + VC + "VCProjectEngineEvents";

        public object Events => this;

        public void add_ItemPropertyChange2(Delegate handler) => handlers.Add(handler);

        public void remove_ItemPropertyChange2(Delegate handler) => handlers.Remove(handler);

        internal void Raise(Com item, string property)
        {
            foreach (Delegate handler in handlers.ToList())
            {
                handler.DynamicInvoke(item.Proxy, "", "", property);
            }
        }
    }
}
