/*
 * Exercises the GDI configuration and missing-parameter dialogs through a TestHost whose message
 * output is read back from test.Text. The first test takes one entry through add, test and remove,
 * and checks that the dialog's Entries and the plugin's GdiEntries settings stay in step. The
 * second checks that a non-assembly is reported and stored nowhere, and that a second add shows
 * only the open-file prompt. The third checks when Done is enabled and how Cancel and Done set
 * Canceled.
 */
using System;
using System.IO;
using Rendario.Applications.Perseus.Plugin.XT.ViewModels;
using Rendario.Types;
using Xunit;

namespace XtPluginTests
{
    public class GdiConfigurationTests
    {
        /// <summary>
        /// The same path is given to TestHost and later compared with the stored AssemblyPath, so
        /// both must resolve identically.
        /// </summary>
        private static string SampleDetectorPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleDetector.dll"); }
        }

        [Fact]
        public void AddTestAndRemoveTheSampleDetector()
        {
            var test = new TestHost(SampleDetectorPath);
            var settings = test.Plugin.AppSettings;
            var configuration = new GdiConfigurationViewModel(settings, test.Host.MessageService);

            configuration.AddCommand.Execute(null);

            var entry = Assert.Single(configuration.Entries);
            Assert.Equal("Sample Detector", entry.Name);
            Assert.Equal(SampleDetectorPath, Assert.Single(settings.GdiEntries).AssemblyPath);
            // A second view model over the same settings must also list one entry, showing that
            // the add lives in the settings and not only in the first view model.
            Assert.Single(new GdiConfigurationViewModel(settings, test.Host.MessageService).Entries);

            entry.TestCommand.Execute(null);
            // A separator that occurs twice splits the text into three parts; the last part holds
            // the sample detector's properties.
            string[] shown = test.Text.Split(new[] { "GDI Properties: " }, StringSplitOptions.None);
            Assert.Equal(3, shown.Length);
            Assert.StartsWith("Company: Sample Detector Works\nName: Sample Detector\nVersion: 1.0.0.0\nType: Secondary electron\nInterface Version: 1.0.0.0", shown[2]);

            entry.RemoveCommand.Execute(null);
            Assert.Empty(configuration.Entries);
            Assert.Empty(settings.GdiEntries);
        }

        [Fact]
        public void AddRefusesAFileThatIsNoAssemblyAndDoesNothingWhenThePromptIsCancelled()
        {
            string notAnAssembly = Path.Combine(Path.GetTempPath(), "x.dll");
            File.WriteAllText(notAnAssembly, "This is text.");
            var test = new TestHost(notAnAssembly, string.Empty);
            var configuration = new GdiConfigurationViewModel(test.Plugin.AppSettings, test.Host.MessageService);

            configuration.AddCommand.Execute(null);
            Assert.Contains("[Error] Error while adding a GDI entry.", test.Text);
            Assert.Empty(configuration.Entries);
            Assert.Empty(test.Plugin.AppSettings.GdiEntries);

            // Only text written after this point is examined, so the earlier error does not count;
            // exactly one non-empty line, the open-file prompt, must follow.
            int before = test.Text.Length;
            configuration.AddCommand.Execute(null);
            string[] shownAfter = test.Text.Substring(before).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("[Open file]", Assert.Single(shownAfter));
            Assert.Empty(test.Plugin.AppSettings.GdiEntries);
            File.Delete(notAnAssembly);
        }

        [Fact]
        public void MissingGdiParametersAreDoneOnlyWithAllThreeValues()
        {
            // Only the horizontal resolution is given; Done needs Hfw and both resolutions, so it
            // stays disabled until all three are set.
            var dialog = new MissingGdiParamsViewModel(null, 1024, null);
            Assert.False(dialog.DoneEnabled);

            dialog.Hfw = new Length(100, LinearUnit.Micrometers);
            Assert.False(dialog.DoneEnabled);
            dialog.VerticalResolution = 884;
            Assert.True(dialog.DoneEnabled);

            dialog.CancelCommand.Execute(null);
            Assert.True(dialog.Canceled);
            // Done clears the Canceled flag that Cancel set just before.
            dialog.DoneCommand.Execute(null);
            Assert.False(dialog.Canceled);

            // Clearing one value again disables Done, so the check follows every change.
            dialog.HorizontalResolution = null;
            Assert.False(dialog.DoneEnabled);
        }
    }
}
