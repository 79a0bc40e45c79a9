using System;

using Intel.Cpp.Settings;

namespace Intel.Misc.Utilities
{
    /// <summary>
    /// Helpers for configuration and platform names.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The platform part of a full configuration name: "Debug|Win32" gives "Win32". A name
        /// without '|' is returned as it is.
        /// </summary>
        public static string GetPlatformName(string fullConfigurationName)
        {
            if (fullConfigurationName == null)
            {
                return String.Empty;
            }
            int bar = fullConfigurationName.LastIndexOf('|');
            return bar < 0 ? fullConfigurationName : fullConfigurationName.Substring(bar + 1);
        }

        /// <summary>
        /// The name the vendor's installer uses for a Visual Studio platform in the registry:
        /// Win32 gives IA32 and x64 gives EM64T; for Android targets x86 (or the old "Android"
        /// platform) gives X86 and x64 gives Android64. Any other platform gives an empty string.
        /// </summary>
        public static string GetICPlatformName(string platform, bool isAndroid)
        {
            switch ((platform ?? String.Empty).ToUpperInvariant())
            {
                case "WIN32":
                    return isAndroid ? String.Empty : RegEntries.VALUE_IA32;
                case "X86":
                    return isAndroid ? RegEntries.VALUE_X86 : RegEntries.VALUE_IA32;
                case "ANDROID":
                    return isAndroid ? RegEntries.VALUE_X86 : String.Empty;
                case "X64":
                    return isAndroid ? RegEntries.VALUE_ANDROID64 : RegEntries.VALUE_EM64T;
                default:
                    return String.Empty;
            }
        }
    }
}
