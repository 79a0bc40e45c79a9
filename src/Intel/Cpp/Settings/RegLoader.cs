using System;
using System.Collections.ObjectModel;

using Microsoft.Win32;

namespace Intel.Cpp.Settings
{
    /// <summary>
    /// Reads what the vendor's installer wrote to the registry; nothing is cached, so every call
    /// sees the registry as it is.
    /// </summary>
    public static class RegLoader
    {
        /// <summary>
        /// The vendor toolsets installed for a registry platform (IA32, EM64T, X86, Android64):
        /// the PlatformToolset values of HKLM\Software\Intel\Suites\(version)\C++\VS16\(platform),
        /// each once, in key order. Empty when none is installed.
        /// </summary>
        public static Collection<string> GetIntelToolsets(string platform)
        {
            Collection<string> toolsets = new Collection<string>();
            if (String.IsNullOrEmpty(platform))
            {
                return toolsets;
            }
            using (RegistryKey suites = Registry.LocalMachine.OpenSubKey(RegEntries.KEY_SUITES))
            {
                if (suites == null)
                {
                    return toolsets;
                }
                foreach (string version in suites.GetSubKeyNames())
                {
                    using (RegistryKey key = suites.OpenSubKey(version + "\\" + RegEntries.SUBKEY_CPP + "\\" + RegEntries.SUBKEY_VS + "\\" + platform))
                    {
                        string toolset = key?.GetValue(RegEntries.VALUE_PLATFORM_TOOLSET) as string;
                        if (!String.IsNullOrEmpty(toolset) && !toolsets.Contains(toolset))
                        {
                            toolsets.Add(toolset);
                        }
                    }
                }
            }
            return toolsets;
        }
    }
}
