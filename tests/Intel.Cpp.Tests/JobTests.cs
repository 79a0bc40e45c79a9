/*
 * Tests the package's commands, events and dialogs through Host, each test building its own
 * project and checking toolsets, ClCompile settings, recorded dialogs, output text, builds and
 * help requests. The active configuration is always the last spec unless a test sets
 * ActiveConfiguration, and several expectations depend on it. Dialogs are answered in the order
 * they open by the functions handed to Host.Run.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using StandIn;
using Xunit;
using Std2K = Microsoft.VisualStudio.VSConstants.VSStd2KCmdID;

namespace Intel.Cpp.Tests
{
    /// <summary>
    /// One test a job of the package, driven as the example host drives it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The QueryStatus result for a command id the package does not handle.
        /// </summary>
        private const int NotSupported = (int)Constants.OLECMDERR_E_NOTSUPPORTED;

        [Fact]
        public void LoadRegistersCommandTargetAndEngineEventsUntilClosed()
        {
            // The active configuration here is Debug|x64, the last spec, and both configurations
            // start on the vendor toolset.
            using (var host = new Host(new[] { "Release|x64:" + Host.Vendor + ":Application:Optimization=MaxSpeedHighLevel", "Debug|x64:" + Host.Vendor + ":Application:Optimization=MaxSpeedHighLevel" }))
            {
                // The instrument command is reported but hidden while the active configuration
                // uses the vendor toolset.
                Assert.Equal(VSConstants.S_OK, host.Vs.QueryStatus(VSConstants.CMDSETID.StandardCommandSet2K_guid, (uint)Std2K.ECMD_OTB_PGO_INSTRUMENT, out bool _, out bool visible, out string _));
                Assert.False(visible);

                // Switching Release|x64 to v142 while the package is loaded strips the
                // Optimization value that the new toolset cannot use, leaving it empty.
                host.SetGeneral("Release|x64", "PlatformToolset", "v142");
                Assert.Equal("", host.Cl("Release|x64", "Optimization"));

                // After Close the same toolset change on Debug|x64 keeps MaxSpeedHighLevel, so the
                // settings are no longer removed.
                host.Vs.Close();
                host.SetGeneral("Debug|x64", "PlatformToolset", "v142");
                Assert.Equal("MaxSpeedHighLevel", host.Cl("Debug|x64", "Optimization"));

                // Once Vs is disposed, the same query reports the instrument command as visible.
                host.Vs.Dispose();
                host.Vs.QueryStatus(VSConstants.CMDSETID.StandardCommandSet2K_guid, (uint)Std2K.ECMD_OTB_PGO_INSTRUMENT, out bool _, out visible, out string _);
                Assert.True(visible);
            }
        }

        [Fact]
        public void UpgradeSetsTheNewestVendorToolset()
        {
            using (var host = new Host())
            {
                Assert.True(host.Query("cmdidUpgradeProject").Enabled);
                // A single Ok answers the only dialog, and Exec returns S_OK.
                Assert.Equal(VSConstants.S_OK, host.Run("cmdidUpgradeProject", Host.Ok));

                // The one recorded dialog names the toolset that both configurations then evaluate
                // to, including Debug|Win32, which started on v142; the output reports each
                // platform separately.
                Assert.Contains("ICX 2021", host.Shown.Single());
                Assert.Equal("ICX 2021", host.Toolset("Debug|Win32"));
                Assert.Equal("ICX 2021", host.Toolset("Release|x64"));
                Assert.Contains("'Win32' successfully changed to Intel", host.Vs.OutputText);
                Assert.Contains("'x64' successfully changed to Intel", host.Vs.OutputText);
            }
        }

        [Fact]
        public void UpgradeWithoutVendorToolsetWarnsAndChangesNothing()
        {
            // Opening with toolsets false leaves the vendor toolset unavailable, so the command
            // stays enabled but only shows a warning that names the active configuration and
            // platform.
            using (var host = new Host(toolsets: false))
            {
                Assert.True(host.Query("cmdidUpgradeProject").Enabled);
                host.Run("cmdidUpgradeProject", Host.Ok);

                Assert.Contains("Compiler not installed! No toolset for configuration 'Release|x64' (platform 'x64')", host.Shown.Single());
                Assert.Equal("v142", host.Toolset("Debug|Win32"));
                Assert.Equal(Host.Vendor, host.Toolset("Release|x64"));
            }
        }

        [Fact]
        public void RevertSetsVisualCppToolset()
        {
            // Reverting the active Release|x64 sets it to v142, and the output reports the x64
            // platform.
            using (var host = new Host())
            {
                Assert.True(host.Query("cmdidRevertProject").Enabled);
                host.Run("cmdidRevertProject", Host.Ok);

                Assert.Equal("v142", host.Toolset("Release|x64"));
                Assert.Contains("'x64' successfully changed to Microsoft", host.Vs.OutputText);
            }
        }

        [Fact]
        public void RevertAndroidSetsGccAndSkipsUnsupportedPlatforms()
        {
            // Debug|x86 is active; only it is changed to Gcc_4_9, while the ARM configuration
            // keeps Clang_3_8.
            using (var host = new Host(new[] { "Debug|ARM:Clang_3_8:Application", "Debug|x86:" + Host.Vendor + ":Application" }, applicationType: "Android"))
            {
                Assert.True(host.Query("cmdidRevertProjectAndroid").Enabled);
                host.Run("cmdidRevertProjectAndroid", Host.Ok);

                Assert.Equal("Gcc_4_9", host.Toolset("Debug|x86"));
                Assert.Equal("Clang_3_8", host.Toolset("Debug|ARM"));
                Assert.Contains("'x86' successfully changed to GCC", host.Vs.OutputText);
            }
        }

        [Fact]
        public void ToolsetCommandsAreShownWhileTheirToolsetIsAvailable()
        {
            using (var host = new Host())
            {
                Assert.True(host.Query("cmdidUpgradeProject").Enabled);
                Assert.True(host.Query("cmdidRevertProject").Enabled);
                Assert.True(host.Query("cmdidRevertProjectAndroid").Enabled);
                // Id 0x0200 in the package's command set is answered as not supported.
                Assert.Equal(NotSupported, host.Vs.QueryStatus(GuidList.guidEldaZoCmdSet_PE, 0x0200, out bool _, out bool _, out string _));
            }
        }

        [Fact]
        public void PgoMenuIsHiddenForVendorToolsetAndNonApplicationProjects()
        {
            // Release|x64, the vendor configuration, is active first, then the test switches to a
            // Utility configuration and to a v142 Application configuration.
            using (var host = new Host(new[] { "Debug|Win32:v142:Application", "Release|Win32:v142:Utility", "Release|x64:" + Host.Vendor + ":Application" }))
            {
                Guid set = VSConstants.CMDSETID.StandardCommandSet2K_guid;
                Assert.Equal(VSConstants.S_OK, host.Vs.QueryStatus(set, (uint)Std2K.ECMD_OTB_PGO_RUNSCENARIO, out bool _, out bool visible, out string _));
                Assert.False(visible);

                host.Vs.ActiveConfiguration = "Release|Win32";
                Assert.Equal(VSConstants.S_OK, host.Vs.QueryStatus(set, (uint)Std2K.ECMD_OTB_PGO_OPT, out bool _, out visible, out string _));
                Assert.False(visible);

                host.Vs.ActiveConfiguration = "Debug|Win32";
                host.Vs.QueryStatus(set, (uint)Std2K.ECMD_OTB_PGO_INSTRUMENT, out bool enabled, out visible, out string _);
                Assert.True(enabled);
                // The id just past ECMD_OTB_PGO_RUNSCENARIO is not handled and returns not
                // supported.
                Assert.Equal(NotSupported, host.Vs.QueryStatus(set, (uint)Std2K.ECMD_OTB_PGO_RUNSCENARIO + 1, out bool _, out visible, out string _));
            }
        }

        [Fact]
        public void ProjectAnalysisRebuildsWithTheDialogsOptions()
        {
            using (var host = new Host())
            {
                // With Release|x64 active the command text reports that project P cannot be
                // analyzed, yet Run below still opens the dialog.
                Assert.Equal("Unable to analyze project 'P'", host.Query("cmdidIntelGAP_ProjRunAnalysis").Text);
                // The first answer fills the options dialog and the second answers the end dialog.
                host.Run("cmdidIntelGAP_ProjRunAnalysis", dialog =>
                {
                    Host.Find<ComboBox>(dialog, "comboBoxLevel").SelectedIndex = 1;
                    Host.Find<TextBox>(dialog, "textBoxMessageIds").Text = " 30534 ";
                    Host.Find<CheckBox>(dialog, "checkBoxSuppressWarn").Checked = true;
                    Host.Find<CheckBox>(dialog, "checkBoxRemarksToFile").Checked = true;
                    Host.Find<TextBox>(dialog, "textBoxRemarksFile").Text = "\"r.txt\" ";
                    return DialogResult.OK;
                }, Host.Ok);

                Build build = host.Vs.Builds.Single();
                Assert.Equal("TOB_ReBuild", build.Action);
                Assert.Equal("Release|x64", build.Configuration);
                Assert.Equal("GAPProjOptions", build.Property);
                // Traced from the answers: index 1 gives /Qguide=2, " 30534 " is trimmed to
                // /Qdiag-disable:30534, the suppress box gives /W0, and the file name keeps its
                // quotes without the trailing space; each option ends with "<?>".
                Assert.Equal("/Qguide=2<?>/Qdiag-disable:30534<?>/W0<?>/Qguide-file:\"r.txt\"<?>", build.Value);
                Assert.Matches("^GapEndDialog: .*'r.txt'", host.Shown.Last());
            }
        }

        [Fact]
        public void FileConversionToVendorCompilerSetsToolsetUseMsvcAndPch()
        {
            // A single v142 configuration with a.cpp selected, converted with one Ok.
            using (var host = new Host(new[] { "Debug|Win32:v142:Application" }))
            {
                host.Vs.SelectFiles("a.cpp");
                Assert.True(host.Query("cmdidUseIntelCompilerDialog").Enabled);
                host.Run("cmdidUseIntelCompilerDialog", Host.Ok);

                Assert.Equal(Host.Vendor, host.Toolset("Debug|Win32"));
                // The project keeps UseMSVC true while only the selected a.cpp gets false, b.cpp
                // inherits true, a.cpp stops using the precompiled header and stdafx.cpp still
                // creates it.
                Assert.Equal("true", host.Cl("Debug|Win32", "UseMSVC"));
                Assert.Equal("false", host.Cl("Debug|Win32", "UseMSVC", "a.cpp"));
                Assert.Equal("true", host.Cl("Debug|Win32", "UseMSVC", "b.cpp"));
                Assert.Equal("NotUsing", host.Cl("Debug|Win32", "PrecompiledHeader", "a.cpp"));
                Assert.Equal("Create", host.Cl("Debug|Win32", "PrecompiledHeader", "stdafx.cpp"));
                // Once the configuration is on the vendor toolset the conversion command is no
                // longer visible.
                Assert.False(host.Query("cmdidUseIntelCompilerDialog").Visible);
            }
            // In the Android variant the toolset is already the vendor one, and a.cpp's explicit
            // UseMSVC=true is turned to false.
            using (var host = new Host(new[] { "Debug|x86:" + Host.Vendor + ":Application" }, new[] { "a.cpp:UseMSVC=true" }, applicationType: "Android"))
            {
                host.Vs.SelectFiles("a.cpp");
                host.Run("cmdidUseIntelCompilerDialogAndroid", Host.Ok);

                Assert.Equal("false", host.Cl("Debug|x86", "UseMSVC", "a.cpp"));
                Assert.Equal(Host.Vendor, host.Toolset("Debug|x86"));
            }
        }

        [Fact]
        public void ToolsetChangeRemovesSettingsTheNewToolsetCannotUse()
        {
            // Two settings are set, and both are emptied when the toolset becomes v142.
            using (var host = new Host(new[] { "Release|x64:" + Host.Vendor + ":Application:Optimization=MaxSpeedHighLevel;WarningLevel=Level5" }))
            {
                host.SetGeneral("Release|x64", "PlatformToolset", "v142");

                Assert.Equal("", host.Cl("Release|x64", "Optimization"));
                Assert.Equal("", host.Cl("Release|x64", "WarningLevel"));
            }
        }

        [Fact]
        public void ExampleHostPrintsTheOptionsRootName()
        {
            using (var host = new Host())
            {
                var output = new StringWriter();
                TextWriter stdout = Console.Out;
                // Console output is redirected to capture what Main prints, and restored in
                // finally even when the invocation throws.
                Console.SetOut(output);
                try
                {
                    // Program.Main of the Example assembly is private and static, so it is found
                    // and called through reflection with the project path and "OptionsRoot".
                    MethodInfo main = Assembly.Load("Example").GetType("Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                    Assert.Equal(0, main.Invoke(null, new object[] { new[] { host.ProjectFile, "OptionsRoot" } }));
                }
                finally
                {
                    Console.SetOut(stdout);
                }
                Assert.Contains("Options root: C++ Compiler Integration", output.ToString());
            }
        }

        [Fact]
        public void F1InTheConversionDialogAsksForHelp()
        {
            using (var host = new Host(new[] { "Debug|Win32:v142:Application" }))
            {
                host.Vs.SelectFiles("a.cpp");
                host.Run("cmdidUseIntelCompilerDialog", dialog =>
                {
                    // OnKeyDown is protected on Control, so F1 is raised through reflection; the
                    // dialog is then cancelled, which leaves the toolset on v142.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { new KeyEventArgs(Keys.F1) });
                    return DialogResult.Cancel;
                });

                Assert.Equal("intel.cpp.bldaps_dialog_use_intelcpp_vs10", host.Vs.HelpKeywords.Single());
                Assert.Equal("v142", host.Toolset("Debug|Win32"));
            }
        }

        [Fact]
        public void BadProjectFileShowsTheMessage()
        {
            // The edit drops the closing quote after Debug|Win32 in the PropertyGroup condition,
            // leaving the project file with unbalanced quotes.
            using (var host = new Host(new[] { "Debug|Win32:v142:Application" }, edit: xml => xml.Replace("=='Debug|Win32'\" Label", "=='Debug|Win32\" Label")))
            {
                // Two answers are queued, and the last dialog recorded must mention unbalanced
                // quotes.
                host.Run("cmdidRevertProject", Host.Ok, Host.Ok);

                Assert.Contains("unbalanced quotes", host.Shown.Last());
            }
        }
    }
}
