using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using EnvDTE;
using Intel.Cpp.Settings;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VCProjectEngine;

namespace Intel.Misc.Utilities.Cpp
{
    /// <summary>
    /// The platform toolsets the package switches between: Visual C++, GCC for Android and the
    /// vendor's toolsets, whose installation is read from the registry on every call.
    /// </summary>
    public static class Toolsets
    {
        /// <summary>
        /// Toolset kinds; the vendor's ones are ordered from oldest to newest.
        /// </summary>
        public enum EToolsetType
        {
            NONE,
            MSVC,
            GCC,
            ICL_18_0,
            ICL_19_0,
            ICL_19_1,
            ICX_2021,
        }

        private const string IcxToolsetName = "ICX 2021";

        /// <summary>
        /// The vendor's classic (ICL) toolsets and their names, oldest first.
        /// </summary>
        public static readonly IReadOnlyDictionary<EToolsetType, string> IntelIclToolsetsMap = new SortedDictionary<EToolsetType, string>
        {
            { EToolsetType.ICL_18_0, "ICL 18.0" },
            { EToolsetType.ICL_19_0, "ICL 19.0" },
            { EToolsetType.ICL_19_1, "ICL 19.1" },
        };

        /// <summary>
        /// The registry platforms a vendor toolset may be installed for: Windows, then Android.
        /// </summary>
        private static readonly string[] WindowsPlatforms = { RegEntries.VALUE_IA32, RegEntries.VALUE_EM64T };
        private static readonly string[] AndroidPlatforms = { RegEntries.VALUE_X86, RegEntries.VALUE_ANDROID64 };

        /// <summary>
        /// The toolset name of a kind; MSVC and GCC give the default ones, NONE an empty string.
        /// </summary>
        public static string GetToolsetNameByType(EToolsetType type)
        {
            string name;
            if (IntelIclToolsetsMap.TryGetValue(type, out name))
            {
                return name;
            }
            switch (type)
            {
                case EToolsetType.ICX_2021: return IcxToolsetName;
                case EToolsetType.MSVC: return DefaultVCPlatformToolset;
                case EToolsetType.GCC: return DefaultAndroidPlatformToolset;
                default: return String.Empty;
            }
        }

        /// <summary>
        /// The kind of a toolset name: a vendor name, Visual C++ ("v142", "v141_xp"...), GCC
        /// ("Gcc_4_9"...); anything else, an empty name included, is NONE.
        /// </summary>
        public static EToolsetType GetToolsetTypeByName(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return EToolsetType.NONE;
            }
            foreach (KeyValuePair<EToolsetType, string> toolset in IntelIclToolsetsMap)
            {
                if (String.Equals(toolset.Value, name, StringComparison.OrdinalIgnoreCase))
                {
                    return toolset.Key;
                }
            }
            if (String.Equals(name, IcxToolsetName, StringComparison.OrdinalIgnoreCase))
            {
                return EToolsetType.ICX_2021;
            }
            if (Regex.IsMatch(name, @"^v\d{2,3}(_xp)?$", RegexOptions.IgnoreCase))
            {
                return EToolsetType.MSVC;
            }
            return name.StartsWith("Gcc_", StringComparison.OrdinalIgnoreCase) ? EToolsetType.GCC : EToolsetType.NONE;
        }

        public static bool IsIntelToolset(EToolsetType type)
        {
            return type >= EToolsetType.ICL_18_0;
        }

        /// <summary>
        /// Whether a toolset name is one of the vendor's (ICL or ICX).
        /// </summary>
        public static bool IsIntelToolset(string name)
        {
            return IsIntelToolset(GetToolsetTypeByName(name));
        }

        public static bool IsIntelIcxToolset(EToolsetType type)
        {
            return type == EToolsetType.ICX_2021;
        }

        /// <summary>
        /// The newest vendor toolset installed for any supported platform, or an empty string when
        /// none is installed.
        /// </summary>
        public static string DefaultIntelPlatformToolset
        {
            get
            {
                EToolsetType newest = EToolsetType.NONE;
                foreach (string platform in WindowsPlatforms.Concat(AndroidPlatforms))
                {
                    foreach (string name in RegLoader.GetIntelToolsets(platform))
                    {
                        EToolsetType type = GetToolsetTypeByName(name);
                        if (IsIntelToolset(type) && type > newest)
                        {
                            newest = type;
                        }
                    }
                }
                return GetToolsetNameByType(newest);
            }
        }

        /// <summary>
        /// The Visual C++ toolset of the Visual Studio version RegEntries targets (VS16 gives
        /// "v142").
        /// </summary>
        public static string DefaultVCPlatformToolset
        {
            get
            {
                int version = Int32.Parse(RegEntries.SUBKEY_VS.Substring(2), System.Globalization.CultureInfo.InvariantCulture);
                return "v" + (version < 14 ? version * 10 : version == 14 ? 140 : 126 + version);
            }
        }

        /// <summary>
        /// The GCC toolset Visual Studio uses for Android projects.
        /// </summary>
        public static string DefaultAndroidPlatformToolset
        {
            get { return "Gcc_4_9"; }
        }

        /// <summary>
        /// Whether a switch to the toolset can be offered: a vendor toolset must be installed for
        /// some platform (only Android platforms with androidOnly). An empty name is the vendor
        /// default when none is installed: the switch is offered, and running it tells the user so.
        /// </summary>
        public static bool ToolsetEnabled(string toolset, bool androidOnly)
        {
            return String.IsNullOrEmpty(toolset) || !IsIntelToolset(toolset) ||
                (androidOnly ? AndroidPlatforms : WindowsPlatforms.Concat(AndroidPlatforms)).Any(p => RegLoader.GetIntelToolsets(p).Contains(toolset));
        }

        /// <summary>
        /// Whether the toolset can build a Visual Studio platform of a project: a vendor toolset
        /// (of the ICL family with useIclToolsets) must be installed for that platform; Visual C++
        /// serves non-Android projects and GCC Android ones. Unsupported platforms are never valid.
        /// </summary>
        public static bool ToolsetIsValid(string toolset, string platform, bool useIclToolsets, bool isAndroidTarget)
        {
            EToolsetType type = GetToolsetTypeByName(toolset);
            string icPlatform = Utilities.GetICPlatformName(platform, isAndroidTarget);
            if (IsUnsupportedPlatform(platform) || String.IsNullOrEmpty(toolset))
            {
                return false;
            }
            if (IsIntelToolset(type))
            {
                return (!useIclToolsets || IntelIclToolsetsMap.ContainsKey(type)) &&
                    icPlatform.Length > 0 && RegLoader.GetIntelToolsets(icPlatform).Contains(toolset);
            }
            if (type == EToolsetType.MSVC)
            {
                return !isAndroidTarget;
            }
            return !IsAndroidTargetVSToolset(toolset) || isAndroidTarget;
        }

        /// <summary>
        /// Whether the package leaves a Visual Studio platform alone: only Win32, x86, x64 and
        /// Android are supported (ARM and others are not).
        /// </summary>
        public static bool IsUnsupportedPlatform(string platformName)
        {
            return Utilities.GetICPlatformName(platformName, false).Length == 0 &&
                Utilities.GetICPlatformName(platformName, true).Length == 0;
        }

        /// <summary>
        /// Whether a project targets Android: its active configuration's ApplicationType is
        /// "Android".
        /// </summary>
        public static bool IsAndroidTargetProject(Project project)
        {
            VCConfiguration configuration = DteUtilities.GetVCConfiguration(project, null);
            IVCRulePropertyStorage general = configuration?.Rules?.Item("ConfigurationGeneral") as IVCRulePropertyStorage;
            return String.Equals(general?.GetEvaluatedPropertyValue("ApplicationType"), "Android", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether a toolset is one of Visual Studio's own Android toolsets (GCC or Clang).
        /// </summary>
        public static bool IsAndroidTargetVSToolset(string toolset)
        {
            return toolset != null &&
                (toolset.StartsWith("Gcc_", StringComparison.OrdinalIgnoreCase) || toolset.StartsWith("Clang_", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The PlatformToolset a configuration ("Debug|Win32") sets in the project file itself,
        /// or an empty string.
        /// </summary>
        public static string GetPlatformToolsetPropertyValue(IVsHierarchy hierarchy, string configuration)
        {
            string value;
            IVsBuildPropertyStorage storage = hierarchy as IVsBuildPropertyStorage;
            if (storage == null || ErrorHandler.Failed(storage.GetPropertyValue("PlatformToolset", configuration, (uint)_PersistStorageType.PST_PROJECT_FILE, out value)))
            {
                return String.Empty;
            }
            return value ?? String.Empty;
        }

        /// <summary>
        /// Sets a configuration's PlatformToolset through its ConfigurationGeneral rule and
        /// returns whether the value changed.
        /// </summary>
        /// <exception cref="InvalidOperationException">The toolset cannot serve the configuration's platform.</exception>
        public static bool SetPlatformToolsetProperty(VCConfiguration configuration, string toolset, bool isAndroid)
        {
            IVCRulePropertyStorage general = configuration?.Rules?.Item("ConfigurationGeneral") as IVCRulePropertyStorage;
            if (general == null || !ToolsetIsValid(toolset, configuration.Platform?.Name, false, isAndroid))
            {
                throw new InvalidOperationException("Can't set Platform Toolset property.");
            }
            if (general.GetUnevaluatedPropertyValue("PlatformToolset") == toolset)
            {
                return false;
            }
            general.SetPropertyValue("PlatformToolset", toolset);
            return true;
        }
    }
}
