/*
 * Drives the whole app against a Panel listening on a loopback port, through a Phone that takes
 * text commands and gives back the screen as text. Each test reads both sides: what the screen
 * shows and, through phone.Panel, the values, clock and service count the panel holds afterwards.
 * Expected numbers come from the Panel constructor's defaults, kept as tenths of an inch and
 * minutes, and from its per-connection PIN check.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EzConnectMobile_Base;
using PanelStandIn;
using Xunit;

namespace EzConnect.Tests
{
    // Jobs with the panel stand-in at the far end of the link: connect, status, panel commands, log
    public class PanelJobsTests
    {
        [Fact]
        public void ConnectWithPinLoadsTheSettingsAndPollsTheStatus()
        {
            using (var phone = Phone.Connected())
            {
                Assert.Contains("tabs: Panel Connection | [Status] |", phone.Screen);
                Assert.Contains("ControlBoardId: 104233", phone.Screen);
                Assert.Contains("DeviceTime: 01/01/2026 00:00:", phone.Screen);
                Assert.Contains("SoftwareRelease: 1.0\n", phone.Screen);
                // Panel levels are tenths of an inch: stop 100, start 200, override 250 and alarm
                // 300 show as 10, 20, 25 and 30 in, and the current level 152 shows rounded as 15
                // in.
                Assert.Contains("Stop | Level: 10 in | Start | Level: 20 in | Override | Level: 25 in | Alarm | Setpoint: 30 in | 15 in", phone.Screen);
                // The pump lists are filled by the first status poll
                phone.WaitFor("  2) Run Time (hh:mm) | 12:34\n  3) Cycle Count | 1520");
                // The one PIN login of this connection wrote one service record.
                Assert.Equal(1, phone.Panel.ServiceCount);
                // Bit 4 of OperatingMode, set on the panel directly, reaches the screen at a later
                // poll as a C Level Error row.
                phone.Panel.Set(SettingIdEnum.OperatingMode, 1 << 4);
                phone.WaitFor("| C Level Error |");

                phone.Run("tab 0");
                phone.WaitFor("packetsSucceededTextView: 3");
                Assert.Contains("packetsFailedTextView: 0", phone.Screen);
            }
        }

        [Theory]
        [InlineData("9999", "-- dialog: Connection Error\n   Incorrect PIN")]
        [InlineData(null, "-- dialog: Connection Error\n   Unable to connect to EZ Panel")]
        public void WrongPinOrNoPanelEndsOnTheFirstTab(string pin, string shown)
        {
            var panel = new Panel(0, Phone.Pin);
            panel.Start();
            int port = panel.Port;
            // In the null case nothing listens on the port once Stop runs; otherwise 9999 differs
            // from the panel's PIN, so its login write gets the wrong-PIN error.
            if (pin == null)
                panel.Stop();
            using (var phone = new Phone("EZ Panel|00:11:22:33:44:55|" + port))
            {
                phone.Connect(pin ?? Phone.Pin);
                phone.WaitFor(shown);
                Assert.Contains("tabs: [Panel Connection] |", phone.Screen);
                Assert.Contains("disconnectButton: Disconnect (disabled)", phone.Screen);
            }
            panel.Stop();
        }

        [Fact]
        public void SilentPanelEndsOnTheFirstTab()
        {
            // This listener never accepts or answers, so the connection opens but no request gets
            // a reply.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using (var phone = new Phone("EZ Panel|00:11:22:33:44:55|" + ((IPEndPoint)silent.LocalEndpoint).Port))
            {
                phone.Connect(Phone.Pin);
                phone.WaitFor("-- dialog: Connection Error");
                Assert.Contains("tabs: [Panel Connection] |", phone.Screen);
            }
            silent.Stop();
        }

        [Theory]
        [InlineData("press Cancel")]
        [InlineData("back")]
        public void CancelAtThePinPromptEndsOnTheFirstTab(string cancel)
        {
            // Nothing listens on this port; the test ends at the PIN prompt and only checks that
            // every dialog closes.
            using (var phone = new Phone("EZ Panel|00:11:22:33:44:55|7001"))
            {
                phone.Run("tap selectButton");
                phone.Run("tap paired_devices 0");
                phone.WaitFor("-- dialog: Enter PIN");
                phone.Run(cancel);
                phone.WaitUntil(() => !phone.Run("show").Contains("dialog"), "the prompts to close");
                Assert.Contains("tabs: [Panel Connection] |", phone.Screen);
            }
        }

        [Fact]
        public void LostPanelEndsInAnErrorAndADisconnect()
        {
            using (var phone = Phone.Connected())
            {
                // Stop closes the listener and every open connection, so the next status poll
                // fails.
                phone.Panel.Stop();
                phone.WaitFor("-- dialog: Error Communicating with Panel\n   Unable to get current data: EZ Panel");
                Assert.Contains("tabs: [Panel Connection] |", phone.Screen);
                Assert.Contains("connectButton: Connect\n", phone.Screen);
            }
        }

        [Fact]
        public void DisconnectStopsPollingAndEnablesConnect()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tab 0");
                phone.Run("tap disconnectButton");
                phone.WaitFor("disconnectButton: Disconnect (disabled)");
                Assert.Contains("connectButton: Connect\nrenameButton: Rename (disabled)", phone.Screen);
            }
        }

        [Fact]
        public void RenameIsShownAndListedForThePanel()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tab 0");
                phone.Run("tap renameButton");
                Assert.Contains("field: EZ Panel", phone.Screen);
                phone.Run("enter Tank B");
                // Ok shows the new name at once, and after a disconnect the device list keeps that
                // name with the same address.
                Assert.Contains("SelectedPanel: Tank B", phone.Run("press Ok"));
                phone.Run("tap disconnectButton");
                phone.WaitFor("connectButton: Connect\n");
                Assert.Contains("0) Tank B\n     00:11:22:33:44:55", phone.Run("tap selectButton"));
            }
        }

        [Fact]
        public void SyncClockSetsThePanelClock()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tap syncClockButton");
                phone.WaitFor("DeviceTime: " + DateTime.Now.ToString("MM/dd/yyyy"));
                // The panel clock changes only through a write of CurrentDateTime, which sets a
                // new offset from the host clock, so a date matching today shows the sync reached
                // it.
                Assert.Equal(DateTime.Now.Date, phone.Panel.Clock.Date);
            }
        }

        [Fact]
        public void DownloadLogHandsTheFileToTheMailChooser()
        {
            using (var phone = Phone.Connected())
            {
                // Syncing first gives the panel exactly one event record, the CurrentDateTime
                // write, next to the service record from the PIN login.
                phone.Run("tap syncClockButton");
                phone.WaitFor("DeviceTime: " + DateTime.Now.ToString("MM/dd/yyyy"));
                phone.Run("tap downloadLogButton");
                phone.WaitFor("android.intent.extra.STREAM = file://");
                string file = Path.Combine(phone.Home, "Documents", "Tfr_EZ Panel_" + DateTime.Now.ToString("yyyyMMdd") + ".EZI");
                Assert.Contains("extra.TEXT = The log file for panel: EZ Panel", phone.Screen);
                Assert.Contains(file, phone.Screen);

                // Header, one event record (the clock set) and one service record (the PIN login), 50 bytes each
                byte[] log = File.ReadAllBytes(file);
                Assert.Equal(150, log.Length);
                Assert.Equal("@EZI", System.Text.Encoding.ASCII.GetString(log, 0, 4));
                Assert.Equal(104233, log[4] << 24 | log[5] << 16 | log[6] << 8 | log[7]);
                // Byte 43 of each record holds its type; for the event it is the field that was
                // written, CurrentDateTime.
                Assert.Equal((int)SettingIdEnum.CurrentDateTime, log[50 + 43]);
                // The panel sends dates packed as in its PackedClock, so the app rearranges the
                // fields into the file's layout.
                Assert.Equal(25, log[100 + 43]);
                // Dates as hour << 11 | day << 6 | year-2000, then second << 10 | minute << 4 | month
                Assert.Equal(DateTime.Now.Day, (log[50 + 44] << 8 | log[50 + 45]) >> 6 & 31);
                Assert.Equal(DateTime.Now.Month, log[50 + 47] & 15);
                // The service record was written at login, before the sync, so its year is the
                // panel's starting year less 2000.
                Assert.Equal(26, log[100 + 45] & 63);
                // The screen is kept on during the download; the test waits for that to end before
                // the phone is disposed.
                phone.WaitUntil(() => !phone.Run("show").Contains("(screen kept on)"), "the screen to be let go");
            }
        }

        [Fact]
        public void DownloadFailureIsShown()
        {
            using (var phone = Phone.Connected())
            {
                phone.Panel.Stop();
                phone.Run("tap downloadLogButton");
                phone.WaitFor("Unable to download the log file.");
            }
        }

        [Fact]
        public void PumpStatusListsBothPumpsAndLeavesOutPumpTwoForSimplex()
        {
            // Pump 2's 698 run minutes show as 11:38.
            using (var phone = Phone.Connected())
                Assert.Contains("Pump2ListView:\n  0) Pump 2 | IDLE\n  1) HOA State | AUTO\n  2) Run Time (hh:mm) | 11:38", phone.Run("tab 2"));

            var simplex = new Panel(0, Phone.Pin);
            simplex.Set(SettingIdEnum.PumpConfig, (int)PumpConfigurationEnum.Simplex);
            using (var phone = Phone.Connected(simplex))
            {
                string screen = phone.Run("tab 2");
                Assert.Contains("Pump1ListView:\n  0) Pump 1 | IDLE", screen);
                Assert.DoesNotContain("Pump 2", screen);

                // Pages made while simplex show pump 2 once the settings are duplex
                phone.Run("rotate");
                phone.Run("tab 3");
                phone.Run("tap PumpSettingsListView 1");
                phone.Run("pick 1");
                Assert.Contains("Pump2ListView:\n  0) Pump 2 | IDLE", phone.Run("tab 2"));
            }
        }

        [Fact]
        public void LongPressSetsHoaAfterAskingAndErasesAfterConfirming()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tab 2");
                phone.Run("hold Pump1ListView 1");
                Assert.Contains("0) OFF\n   1) HAND\n   2) AUTO", phone.Screen);
                // Row 1 is the HOA state; choice 1 is HAND, which the app asks to confirm before
                // sending.
                phone.Run("pick 1");
                Assert.Contains("Are you sure you want to turn the pump on continuously?", phone.Screen);
                phone.Run("press Yes");
                Assert.Contains("Pump1ListView:\n  0) Pump 1 | IDLE\n  1) HOA State | HAND", phone.Screen);
                // The panel takes both HOA states in one Pump1HOA write, pump 1 in the high byte
                // and pump 2 in the low, so pump 2 staying Auto shows its state was sent along
                // unchanged.
                phone.WaitUntil(() => phone.Panel.Get(SettingIdEnum.Pump1HOA) == (int)PumpHoaEnum.Hand, "the panel to take HAND");
                Assert.Equal((int)PumpHoaEnum.Auto, phone.Panel.Get(SettingIdEnum.Pump2HOA));

                phone.Run("hold Pump2ListView 3");
                // Row 3, the cycle count, is answered No, so nothing is erased; the count is still
                // 1498 below.
                phone.Run("press No");
                phone.Run("hold Pump2ListView 2");
                Assert.Contains("permanently erase the pump's runtime", phone.Screen);
                phone.Run("press Yes");
                // Erasing the runtime sets the panel's Pump2RunMinutes to 0 and leaves its cycle
                // count alone.
                phone.WaitFor("2) Run Time (hh:mm) | 00:00");
                Assert.Equal(0, phone.Panel.Get(SettingIdEnum.Pump2RunMinutes));
                Assert.Equal(1498, phone.Panel.Get(SettingIdEnum.Pump2CycleCount));
            }
        }

        [Fact]
        public void PauseStopsPollingAndResumeReconnectsWithoutThePin()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tab 0");
                phone.Run("pause");
                phone.WaitForStatusLoopToEnd();
                phone.Run("resume");
                Assert.DoesNotContain("Enter PIN", phone.WaitFor("tabs: Panel Connection | [Status] |"));
                phone.Run("tab 0");
                phone.WaitFor("disconnectButton: Disconnect\n");
                // No PIN prompt appears on resume, yet a second service record shows that the app
                // logged in again with a PIN write of its own.
                Assert.Equal(2, phone.Panel.ServiceCount);
            }
        }
    }
}
