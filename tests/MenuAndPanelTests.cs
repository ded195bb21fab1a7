/*
 * Checks that the main menu writes its end-of-run and lens-mode switches into the app settings and
 * raises PropertyChanged once per real change, and that the panel's close command raises Closed
 * once.
 */
using System.Collections.Generic;
using Xunit;

namespace XtPluginTests
{
    public class MenuAndPanelTests
    {
        [Fact]
        public void EndOfRunOptionsAndLensModePermissionChangeTheSettingsAndNotifyOncePerChange()
        {
            var test = new TestHost();
            var menu = test.Plugin.MainMenu;
            var settings = test.Plugin.AppSettings;
            var changed = new List<string>();
            menu.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            menu.RetractDetectorsWhenDone = true;
            // Repeating the same value must not notify again, which is why
            // RetractDetectorsWhenDone appears only once in the expected list.
            menu.RetractDetectorsWhenDone = true;
            menu.PumpWhenDone = true;
            menu.MicroscopeSleepWhenDone = true;
            menu.TurnOffBeamsWhenDone = true;
            menu.CanChangeLensMode = true;
            // Both lens-mode assignments are real changes, so CanChangeLensMode is expected twice
            // and the setting ends false.
            menu.CanChangeLensMode = false;

            Assert.True(settings.RetractDetectorsWhenDone && settings.PumpWhenDone && settings.MicroscopeSleepWhenDone && settings.TurnOffBeamsWhenDone);
            Assert.False(settings.CanChangeLensMode);
            Assert.Equal(new[] { "RetractDetectorsWhenDone", "PumpWhenDone", "MicroscopeSleepWhenDone", "TurnOffBeamsWhenDone", "CanChangeLensMode", "CanChangeLensMode" }, changed);
        }

        [Fact]
        public void PanelCloseRaisesClosed()
        {
            var panel = new TestHost().Plugin.Panel;
            int closed = 0;
            panel.Closed += (sender, e) => closed++;

            panel.CloseCommand.Execute(null);

            Assert.Equal(1, closed);
        }
    }
}
