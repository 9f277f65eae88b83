/*
 * Checks what the app does before any connection: the start page and its tabs, remembering the
 * selected panel, the device list for three Bluetooth cases, and keeping the page through rotation
 * and pause. Each test builds its own Phone from a device list string. The test that sets the
 * screen width clears it afterwards, so later phones start with the phone layout.
 */
using System;
using Xunit;

namespace EzConnect.Tests
{
    // Jobs that need no panel: start, tabs, device list errors, rotation, pause
    public class StartJobsTests
    {
        const string Panel = "EZ Panel|00:11:22:33:44:55|7001";

        [Fact]
        public void StartShowsPanelConnectionAndTheTabsForTheScreen()
        {
            using (var phone = new Phone(Panel))
            {
                Assert.Contains("== MainActivity\ntabs: [Panel Connection] | Status | Pump Status | Pump Settings | Level Settings", phone.Screen);
                Assert.Contains("selectButton: Select\nconnectButton: Connect (disabled)", phone.Screen);
            }
            // A smallest width of 600 dp gives the tablet layout, which has no Pump Status tab.
            Environment.SetEnvironmentVariable("SCREEN_SMALLEST_WIDTH_DP", "600");
            try
            {
                using (var tablet = new Phone(Panel))
                    Assert.Contains("tabs: [Panel Connection] | Status | Pump Settings | Level Settings", tablet.Screen);
            }
            finally
            {
                // The variable applies to the whole process, so it is cleared even when the
                // assertion fails.
                Environment.SetEnvironmentVariable("SCREEN_SMALLEST_WIDTH_DP", null);
            }
        }

        [Fact]
        public void LastSelectedPanelIsRememberedAcrossRestarts()
        {
            string home;
            using (var phone = new Phone(Panel))
            {
                home = phone.Home;
                phone.Run("tap selectButton");
                phone.Run("tap paired_devices 0");
                phone.WaitFor("-- dialog: Enter PIN");
                // Cancelling the PIN dialog still stores the selection under this Home, which the
                // second phone reuses.
                phone.Run("press Cancel");
            }
            using (var phone = new Phone(Panel, home))
                Assert.Contains("SelectedPanel: EZ Panel\nselectButton: Select\nconnectButton: Connect\n", phone.Screen);
        }

        [Fact]
        public void WhileNotConnectedSwipesAndTabsStayOnPanelConnection()
        {
            using (var phone = new Phone(Panel))
            {
                Assert.Contains("selectButton", phone.Run("swipe left"));
                Assert.Contains("selectButton", phone.Run("tab 3"));
                Assert.DoesNotContain("PumpSettingsListView", phone.Screen);
            }
        }

        /// <summary>
        /// A null list stands for Bluetooth being off, an empty string for no paired panels, and a
        /// semicolon separates several panels.
        /// </summary>
        [Theory]
        [InlineData(null, "0) Bluetooth module is not enabled")]
        [InlineData("", "0) No panels have been paired")]
        [InlineData(Panel + ";Tank B|00:11:22:33:44:66|7002", "title_paired_devices: Paired Panels\npaired_devices:\n  0) EZ Panel\n     00:11:22:33:44:55\n  1) Tank B")]
        public void DeviceListShowsThePairedPanelsAndBackSelectsNothing(string devices, string shown)
        {
            using (var phone = new Phone(devices))
            {
                Assert.Contains("== DeviceListActivity", phone.Run("tap selectButton"));
                Assert.Contains(shown, phone.Screen);
                // The message rows are not panels, so tapping one leaves the list as it was.
                if (!shown.Contains("Tank B"))
                    Assert.Contains(shown, phone.Run("tap paired_devices 0"));
                // Back from the list returns to the main page without opening the PIN dialog.
                string back = phone.Run("back");
                Assert.Contains("== MainActivity", back);
                Assert.DoesNotContain("dialog", back);
            }
        }

        [Fact]
        public void RotationKeepsThePage()
        {
            using (var phone = new Phone(Panel))
            {
                string before = phone.Screen;
                Assert.Equal(before, phone.Run("rotate"));
            }
        }

        [Fact]
        public void PauseAndResumeKeepThePage()
        {
            using (var phone = new Phone(Panel))
            {
                string before = phone.Screen;
                phone.Run("pause");
                Assert.Equal(before, phone.Run("resume"));
            }
        }
    }
}
