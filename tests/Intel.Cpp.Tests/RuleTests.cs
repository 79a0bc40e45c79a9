/*
 * Exercises the compiler integration's rules through a Host harness that each test creates in a
 * using block: which toolsets are defaults or valid, how installed toolsets are read from the
 * registry, the guided analysis commands, conversion between the vendor compiler and Visual C++,
 * project upgrade and clean-up, and cancellation. Commands are driven by id with host.Run, and the
 * answers passed to Run go to the dialogs in the order they appear, one per dialog. Afterwards the
 * tests inspect the builds the Host recorded, the project properties, the output text and the list
 * of dialogs shown. Registry entries added with VisualStudio.InstallToolsets are removed again so
 * that later tests start from the Host's own state.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Intel.Cpp.Settings;
using Intel.Misc.Utilities.Cpp;
using Microsoft.VisualStudio;
using Microsoft.Win32;
using StandIn;
using Xunit;

namespace Intel.Cpp.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on, grouped by part.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Registry text with a single key, for suite 18.0 under VS16 and IA32, whose
        /// PlatformToolset is "ICL 18.0"; installing it gives Win32 a vendor toolset while x64
        /// still has none from this key.
        /// </summary>
        private const string Only18OnIA32 = "[HKEY_LOCAL_MACHINE\\Software\\Intel\\Suites\\18.0\\C++\\VS16\\IA32]\n\"PlatformToolset\"=\"ICL 18.0\"\n";

        [Fact]
        public void DefaultToolsetsFollowWhatIsInstalled()
        {
            using (new Host())
            {
                Assert.Equal("ICX 2021", Toolsets.DefaultIntelPlatformToolset);
                Assert.Equal("v142", Toolsets.DefaultVCPlatformToolset);
                // Installing the fragment replaces the default with "ICL 18.0", and removing it
                // leaves "" rather than "ICX 2021", so the default is read from the registry as it
                // stands at each call.
                VisualStudio.InstallToolsets(Only18OnIA32);
                Assert.Equal("ICL 18.0", Toolsets.DefaultIntelPlatformToolset);
                VisualStudio.RemoveToolsets(Only18OnIA32);
                Assert.Equal("", Toolsets.DefaultIntelPlatformToolset);
            }
        }

        [Fact]
        public void ToolsetValidityDependsOnFamilyPlatformAndProjectKind()
        {
            using (new Host())
            {
                // The vendor toolset is accepted for x64 and x86 but not ARM, whatever the two
                // flags are.
                Assert.True(Toolsets.ToolsetIsValid(Host.Vendor, "x64", true, false));
                Assert.True(Toolsets.ToolsetIsValid(Host.Vendor, "x86", true, true));
                Assert.False(Toolsets.ToolsetIsValid(Host.Vendor, "ARM", true, true));
                // The same toolset and platform can pass or fail on the flags alone: "ICX 2021" on
                // Win32 is refused only while the third argument is true, and Gcc_4_9 on x86 is
                // accepted only while the fourth is true.
                Assert.False(Toolsets.ToolsetIsValid("ICX 2021", "Win32", true, false));
                Assert.True(Toolsets.ToolsetIsValid("ICX 2021", "Win32", false, false));
                Assert.False(Toolsets.ToolsetIsValid("ICL 18.0", "x64", false, true));
                Assert.False(Toolsets.ToolsetIsValid("v142", "x64", false, true));
                Assert.False(Toolsets.ToolsetIsValid("Gcc_4_9", "x86", false, false));
                Assert.True(Toolsets.ToolsetIsValid("Gcc_4_9", "x86", false, true));
                // "ICL 19.0" is reported as not enabled, while the vendor toolset is reported as
                // enabled.
                Assert.False(Toolsets.ToolsetEnabled("ICL 19.0", false));
                Assert.True(Toolsets.ToolsetEnabled(Host.Vendor, false));
            }
        }

        [Fact]
        public void RegistryListsTheToolsetsOfOnePlatform()
        {
            // Only the 8.0 key can count: the 7.0 key has no PlatformToolset value and the 9.0 key
            // sits under VS15, so EM64T yields just "T8" and IA32, which has no key, yields
            // nothing.
            string reg = "[HKEY_LOCAL_MACHINE\\Software\\Intel\\Suites\\7.0\\C++\\VS16\\EM64T]\n\"Other\"=\"x\"\n"
                + "[HKEY_LOCAL_MACHINE\\Software\\Intel\\Suites\\8.0\\C++\\VS16\\EM64T]\n\"PlatformToolset\"=\"T8\"\n"
                + "[HKEY_LOCAL_MACHINE\\Software\\Intel\\Suites\\9.0\\C++\\VS15\\EM64T]\n\"PlatformToolset\"=\"T9\"\n";
            using (new Host())
            {
                VisualStudio.InstallToolsets(reg);
                Assert.Equal(new[] { "T8" }, RegLoader.GetIntelToolsets("EM64T"));
                Assert.Empty(RegLoader.GetIntelToolsets("IA32"));
                VisualStudio.RemoveToolsets(reg);
            }
        }

        [Fact]
        public void FileAnalysisNamesTheFileAndItsPrecompiledHeader()
        {
            using (var host = new Host())
            {
                // With only a file selected, the file command's text names b.cpp and the loop
                // command is hidden; the file run answers two dialogs with Ok.
                host.Vs.SelectFiles("b.cpp");
                Assert.Equal("Unable to analyze file 'b.cpp'", host.Query("cmdidIntelGAP_FileRunAnalysis").Text);
                Assert.False(host.Query("cmdidIntelGAP_LoopRunAnalysis").Visible);
                host.Run("cmdidIntelGAP_FileRunAnalysis", Host.Ok, Host.Ok);
                host.Vs.SelectFiles("a.cpp");
                host.Run("cmdidIntelGAP_FileRunAnalysis", Host.Ok, Host.Ok);

                // Each file run records one build of GAPFileOptions whose value joins the options
                // with "<?>", trailing separator included, starting with /Qguide=1.
                Assert.Equal(new[] { "GAPFileOptions", "GAPFileOptions" }, host.Vs.Builds.Select(b => b.Property));
                // Only b.cpp's build gets /Qguide-use-pch, which ties that option to the
                // precompiled-header setting of the file being analysed.
                Assert.Equal("/Qguide=1<?>/Qguide-source-file:b.cpp<?>/Qguide-use-pch<?>", host.Vs.Builds[0].Value);
                Assert.Equal("/Qguide=1<?>/Qguide-source-file:a.cpp<?>", host.Vs.Builds[1].Value);
            }
        }

        [Fact]
        public void LoopAnalysisTakesTheRoutineAtTheCaretOrTheSelectedLines()
        {
            using (var host = new Host())
            {
                host.Vs.OpenEditor("a.cpp", 5);
                Assert.Equal("Unable to analyze routine 'n::sum'", host.Query("cmdidIntelGAP_LoopRunAnalysis").Text);
                host.Run("cmdidIntelGAP_LoopRunAnalysis", Host.Ok, Host.Ok);
                host.Vs.OpenEditor("a.cpp", 4, 5);
                Assert.Equal("Unable to analyze range '4-5'", host.Query("cmdidIntelGAP_LoopRunAnalysis").Text);
                host.Run("cmdidIntelGAP_LoopRunAnalysis", Host.Ok, Host.Ok);
                host.Vs.OpenEditor("a.cpp", 1);
                Assert.False(host.Query("cmdidIntelGAP_LoopRunAnalysis").Visible);

                Assert.Equal("/Qguide=1<?>/Qguide-source-file:a.cpp<?>/Qguide-opts:a.cpp,3-6<?>", host.Vs.Builds[0].Value);
                Assert.Equal("/Qguide=1<?>/Qguide-source-file:a.cpp<?>/Qguide-opts:a.cpp,4-5<?>", host.Vs.Builds[1].Value);
            }
        }

        [Fact]
        public void AnalysisIsHiddenOffTheVendorToolsetAndRefusedWithoutOptimization()
        {
            // Each configuration string reads "Name|Platform:Toolset:Kind:Properties", with
            // properties separated by semicolons.
            using (var host = new Host(new[] { "Debug|Win32:v142:Application:Optimization=MaxSpeed", "Debug|x64:" + Host.Vendor + ":Application:Optimization=Disabled" }))
            {
                // While the vendor-toolset configuration is active the project command is enabled,
                // but with Optimization=Disabled it shows one message and builds nothing.
                Assert.True(host.Query("cmdidIntelGAP_ProjRunAnalysis").Enabled);
                host.Run("cmdidIntelGAP_ProjRunAnalysis", Host.Ok);
                // Switching to the v142 configuration hides the command instead of disabling it.
                host.Vs.ActiveConfiguration = "Debug|Win32";
                Assert.False(host.Query("cmdidIntelGAP_ProjRunAnalysis").Visible);

                Assert.Contains("Run generation of configuration files", host.Shown.Single());
                Assert.Empty(host.Vs.Builds);
            }
        }

        [Fact]
        public void AnalysisWithoutTheDialogTakesThePageSettings()
        {
            // Options-page values are written under the current user before the Host is created,
            // so the page loads them; the finally block deletes the key so other tests still see
            // the dialogs.
            const string key = "Software\\Microsoft\\VisualStudio\\14.0\\DialogPage\\Intel.Cpp.GAPPage";
            using (RegistryKey page = Registry.CurrentUser.CreateSubKey(key))
            {
                page.SetValue("ShowGapDialog", "False");
                page.SetValue("ShowGapEndDialog", "False");
                page.SetValue("GapLevel", "Extreme");
                page.SetValue("GapSuppressRemarkIds", "1, 2");
                page.SetValue("SuppressCompilerWarn", "True");
            }
            try
            {
                using (var host = new Host())
                {
                    // Both dialogs are turned off, so Run takes no answers and nothing is shown.
                    host.Run("cmdidIntelGAP_ProjRunAnalysis");

                    // "Extreme" maps to /Qguide=4, the ids "1, 2" lose their spaces in
                    // /Qdiag-disable:1,2, and SuppressCompilerWarn adds /W0, in that order.
                    Assert.Equal("/Qguide=4<?>/Qdiag-disable:1,2<?>/W0<?>", host.Vs.Builds.Single().Value);
                    Assert.Empty(host.Shown);
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void ConversionMenuIsOfferedForFilesTheTargetCompilerDoesNotBuildYet()
        {
            // b.cpp already has UseMSVC=true, so only conversion to the vendor compiler is offered
            // for it, and only conversion to Visual C++ for a.cpp.
            using (var host = new Host(files: new[] { "a.cpp", "b.cpp:UseMSVC=true" }))
            {
                host.Vs.SelectFiles("a.cpp");
                Assert.False(host.Query("cmdidUseIntelCompilerDialog").Visible);
                Assert.True(host.Query("cmdidUseMSVCCompilerDialog").Enabled);
                host.Vs.SelectFiles("b.cpp");
                Assert.True(host.Query("cmdidUseIntelCompilerDialog").Enabled);
                Assert.False(host.Query("cmdidUseIntelCompilerDialogAndroid").Visible);
                Assert.False(host.Query("cmdidUseMSVCCompilerDialog").Visible);
                // With the project selected instead of files, the per-file Visual C++ command is
                // hidden.
                host.Vs.SelectProject();
                Assert.False(host.Query("cmdidUseMSVCCompilerDialog").Visible);
            }
            // An Android application swaps in the Android variant of the vendor command and hides
            // the plain one.
            using (var host = new Host(new[] { "Debug|x86:" + Host.Vendor + ":Application" }, new[] { "a.cpp:UseMSVC=true" }, applicationType: "Android"))
            {
                host.Vs.SelectFiles("a.cpp");
                Assert.True(host.Query("cmdidUseIntelCompilerDialogAndroid").Enabled);
                Assert.False(host.Query("cmdidUseIntelCompilerDialog").Visible);
            }
        }

        [Fact]
        public void ConversionToVisualCppTakesOnlyTheFilesNotOnItAndKeepsTheToolsetWhileOneIs()
        {
            // a.cpp is already on Visual C++, so only b.cpp is converted: it gets UseMSVC=true and
            // PrecompiledHeader=Use, while a.cpp's PrecompiledHeader stays empty.
            using (var host = new Host(files: new[] { "a.cpp:UseMSVC=true", "b.cpp", "c.cpp:UseMSVC=false", "stdafx.cpp:PrecompiledHeader=Create" }))
            {
                host.Vs.SelectFiles("a.cpp", "b.cpp");
                host.Run("cmdidUseMSVCCompilerDialog", Host.Ok);

                Assert.Equal("", host.Cl("Release|x64", "PrecompiledHeader", "a.cpp"));
                Assert.Equal("true", host.Cl("Release|x64", "UseMSVC", "b.cpp"));
                Assert.Equal("Use", host.Cl("Release|x64", "PrecompiledHeader", "b.cpp"));
                // c.cpp and stdafx.cpp are still built by the vendor compiler, so the
                // configuration keeps the vendor toolset.
                Assert.Equal(Host.Vendor, host.Toolset("Release|x64"));
            }
            // Here the header-creating stdafx.cpp stays on the vendor compiler, so the converted
            // a.cpp is set to NotUsing instead of Use.
            using (var host = new Host(files: new[] { "a.cpp", "stdafx.cpp:PrecompiledHeader=Create;UseMSVC=false" }))
            {
                host.Vs.SelectFiles("a.cpp");
                host.Run("cmdidUseMSVCCompilerDialog", Host.Ok);

                Assert.Equal("NotUsing", host.Cl("Release|x64", "PrecompiledHeader", "a.cpp"));
                Assert.Equal(Host.Vendor, host.Toolset("Release|x64"));
            }
            // When the only file is converted, nothing is left on the vendor compiler and the
            // toolset falls back to v142.
            using (var host = new Host(files: new[] { "a.cpp" }))
            {
                host.Vs.SelectFiles("a.cpp");
                host.Run("cmdidUseMSVCCompilerDialog", Host.Ok);

                Assert.Equal("v142", host.Toolset("Release|x64"));
            }
        }

        [Fact]
        public void ConversionOfAllConfigurationsSummarizesEachPlatform()
        {
            using (var host = new Host(new[] { "Debug|Win32:v142:Application", "Debug|x64:v142:Application" }))
            {
                VisualStudio.InstallToolsets(Only18OnIA32);
                host.Vs.SelectFiles("a.cpp");
                // This Run overload takes a callback that sets controls on the dialog and returns
                // its result; checking radioBtnConfigAll applies the conversion to every
                // configuration.
                host.Run("cmdidUseIntelCompilerDialog", dialog =>
                {
                    Host.Find<RadioButton>(dialog, "radioBtnConfigAll").Checked = true;
                    return DialogResult.OK;
                });

                // Only IA32 has an installed toolset, so Win32 changes to "ICL 18.0", x64 keeps
                // v142, and the output reports each platform on its own.
                Assert.Equal("ICL 18.0", host.Toolset("Debug|Win32"));
                Assert.Equal("v142", host.Toolset("Debug|x64"));
                Assert.Contains("'Win32' successfully changed to Intel", host.Vs.OutputText);
                Assert.Contains("update failed for platform 'x64'", host.Vs.OutputText);
            }
        }

        [Fact]
        public void UpgradeReportsAPlatformWithoutTheToolsetAsFailed()
        {
            using (var host = new Host(new[] { "Debug|Win32:v142:Application", "Debug|x64:v142:Application" }))
            {
                VisualStudio.InstallToolsets(Only18OnIA32);
                // Upgrading follows the same per-platform lookup: Win32 succeeds and x64 is
                // reported as failed.
                host.Run("cmdidUpgradeProject", Host.Ok);

                Assert.Equal("ICL 18.0", host.Toolset("Debug|Win32"));
                Assert.Equal("v142", host.Toolset("Debug|x64"));
                Assert.Contains("update failed for platform 'x64'", host.Vs.OutputText);
            }
        }

        [Fact]
        public void CleanUpRemovesOffloadMicFrom18OnAndKeepsVendorSettings()
        {
            using (var host = new Host(new[] { "Debug|x64:v142:Application:OffloadArch=OffloadMIC;WarningLevel=Level5", "Release|x64:v142:Application:OffloadArch=OffloadMIC" }))
            {
                // Setting the toolset is what triggers clean-up: OffloadArch=OffloadMIC is removed
                // for both "ICL 18.0" and the vendor toolset, while WarningLevel Level5 is kept.
                host.SetGeneral("Debug|x64", "PlatformToolset", "ICL 18.0");
                host.SetGeneral("Release|x64", "PlatformToolset", Host.Vendor);

                Assert.Equal("", host.Cl("Debug|x64", "OffloadArch"));
                Assert.Equal("Level5", host.Cl("Debug|x64", "WarningLevel"));
                Assert.Equal("", host.Cl("Release|x64", "OffloadArch"));
            }
        }

        [Fact]
        public void CancellingADialogChangesNothing()
        {
            using (var host = new Host(files: new[] { "a.cpp:InterproceduralOptimization=MultiFile", "b.cpp" }))
            {
                // Saving first puts the current state on disk, so the comparison below is against
                // the file as it was before any dialog was opened.
                host.Vs.Save();
                string before = File.ReadAllText(host.ProjectFile);
                host.Run("cmdidUpgradeProject", Host.Cancel);
                host.Run("cmdidRevertProject", Host.Cancel);
                host.Run("cmdidRevertProjectAndroid", Host.Cancel);
                host.Run("cmdidIntelGAP_ProjRunAnalysis", Host.Cancel);
                host.Vs.SelectFiles("a.cpp");
                host.Run("cmdidIntelGAP_FileRunAnalysis", Host.Cancel);
                host.Run("cmdidUseMSVCCompilerDialog", Host.Cancel);
                host.Vs.Save();

                // Each of the six commands shows exactly one dialog; the last dialog whose name
                // starts with "Gap" comes from the file analysis on a.cpp, which has
                // InterproceduralOptimization=MultiFile.
                Assert.Equal(6, host.Shown.Count);
                Assert.StartsWith("GapIpoDialog", host.Shown.Last(s => s.StartsWith("Gap")));
                Assert.Empty(host.Vs.Builds);
                // After a second save the project file is unchanged, and no build was started.
                Assert.Equal(before, File.ReadAllText(host.ProjectFile));
            }
        }
    }
}
