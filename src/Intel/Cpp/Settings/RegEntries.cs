/*
 * Holds registry key paths, subkey names and value names as compile-time constants, so registry
 * code can build its paths from one place. Full paths are formed by joining a base key, a subkey
 * and, where needed, a version subkey with backslashes.
 */
namespace Intel.Cpp.Settings {

    class RegEntries {
        // Suites environemnt registry key;

        public const string KEY_SUITES = @"Software\Intel\Suites";
        public const string KEY_1ASUITES = @"Software\Intel\1ASuites";

        /// <summary>
        /// The trailing backslash lets a subkey be appended directly; IDE_VER then SUBKEY_VS then
        /// Converter gives exactly the HKCU_KEY_CONVERTER string.
        /// </summary>
        public const string KEY_IDE_CPP = @"Software\Intel\IDE\C++\";



        //-----------------------------------------------
        // CURRENT IDE VERSION TO which PACKAGES are integratedd - IDE version specification:
        public const string IDE_VER = "192"; // INTEL_CFG_PACK
        //-----------------------------------------------

        // For selecting converter to use
        public const string HKCU_KEY_CONVERTER = @"Software\Intel\IDE\C++\192\VS16\Converter";              // INTEL_CFG_PACK


        // -- default subkeys
        public const string SUBKEY_VS = "VS16"; // INTEL_CFG_PACK
        /// <summary>
        /// Equals KEY_SUITES plus a backslash plus SUBKEY_SELECTED_TOOLS. The converter key above
        /// writes its version and VS16 parts literally, so a change to IDE_VER or SUBKEY_VS must
        /// also be made there by hand.
        /// </summary>
        public const string HKCU_KEY_SELECTED_TOOLS = @"Software\Intel\Suites\SelectedTools\" + SUBKEY_VS;
        /// <summary>
        /// Relative form of the path above, without the KEY_SUITES prefix; the escaped \\ is a
        /// single backslash.
        /// </summary>
        public const string SUBKEY_SELECTED_TOOLS = "SelectedTools\\" + SUBKEY_VS;
        public const string HKLM_KEY_MSBUILD40 = @"Software\Microsoft\MSBuild\ToolsVersions\4.0";
        public const string SUBKEY_CPP = "C++";
        public const string SUBKEY_IPP = "IPP";
        public const string SUBKEY_TBB = "TBB";                
        public const string SUBKEY_MKL = "MKL";
        public const string SUBKEY_DAAL = "DAAL";
        public const string SUBKEY_DEFAULTS = "Defaults";                

        // --- Values
        public const string VALUE_PLATFORM_TOOLSET = "PlatformToolset";
        public const string VALUE_PACKAGEID = "PackageId";
        public const string VALUE_PRODUCTDIR = "ProductDir";
        /// <summary>
        /// Value names must match exactly, including the space in these two.
        /// </summary>
        public const string VALUE_MAJOR_VERSION = "Major Version";
        public const string VALUE_MINOR_VERSION = "Minor Version";
        public const string VALUE_DISPLAY_STRING = "DisplayString";
        public const string VALUE_COMPILER_INFO = "CompilerInfo";
        public const string VALUE_DEFAULT_OPTIONS = "DefaultOptions";
        public const string VALUE_REVISION = "Revision";
        public const string VALUE_VCTARGETPATH = "VCTargetsPath";
        public const string VALUE_RELEASE = "Release";
        public const string VALUE_FULL_VERSION = "FullVersion";
        public const string VALUE_IA32 = "IA32";
        public const string VALUE_EM64T = "EM64T";
        public const string VALUE_EM64T_NATIVE = "EM64T_NATIVE";

        public const string VALUE_X86 = "X86";
        public const string VALUE_ANDROID64 = "Android64";
        public const string VALUE_SUBKEY = "SubKey";
        public const string VALUE_ANDROIDSUBKEY = "AndroidSubKey";
        public const string VALUE_TARGET = "Target";

        /// <summary>
        /// A private constructor stops outside code from creating instances, so the class only
        /// holds constants.
        /// </summary>
        private RegEntries() {
        }
    }
}
