using System;
using System.IO;
using EzConnectMobile_Base;
using Xunit;

namespace EzConnect.Tests
{
    // Jobs on the Pump Settings and Level Settings tabs: edits, Apply, Cancel, settings files
    public class SettingsJobsTests
    {
        [Fact]
        public void PumpSettingsEditsShowTheirRowsAndTheWarning()
        {
            using (var phone = Phone.Connected())
            {
                string screen = phone.Run("tab 3");
                Assert.Contains("3) Pumping Sequence | Alternate\nloadSettingsButton: Load Settings", screen);
                // A freshly connected panel with no edits shows no warning bar, and the bar
                // appears with the first change.
                Assert.DoesNotContain("WarningBar", screen);

                phone.Run("tap PumpSettingsListView 0");
                // Choosing Timed Dose adds the timed dose rows and replaces the Load Settings
                // button with Cancel and Apply.
                screen = phone.Run("pick 1");
                Assert.Contains("WarningBar: Settings have changed", screen);
                Assert.Contains("0) Pumping Operation | Timed Dose", screen);
                Assert.Contains("7) Timed Dose Override Off Interval | 00:30:00\ncancelSettingsButton: Cancel\napplySettingsButton: Apply", screen);

                phone.Run("tap PumpSettingsListView 4");
                // The key command enters digits as hh:mm:ss, so 000230 becomes 2 minutes 30
                // seconds, which Apply later sends as 150.
                phone.Run("key statusItemNumberTextField 000230");
                Assert.Contains("4) Timed Dose On Interval | 00:02:30", phone.Run("done statusItemNumberTextField"));
                phone.Run("tap PumpSettingsListView 5");
                // An all-zero interval and a three-digit entry both leave the previous value of
                // 01:00:00 in place.
                phone.Run("key statusItemNumberTextField 000000");
                Assert.Contains("5) Timed Dose Off Interval | 01:00:00", phone.Run("done statusItemNumberTextField"));
                phone.Run("key statusItemNumberTextField 009");
                Assert.Contains("5) Timed Dose Off Interval | 01:00:00", phone.Run("done statusItemNumberTextField"));

                phone.Run("tap PumpSettingsListView 1");
                // Simplex removes the Pumping Sequence row, so row 2 is followed by row 4, and the
                // later rows keep their numbers.
                screen = phone.Run("pick 0");
                Assert.Contains("1) Pump Configuration | Simplex\n  2) Pumping Direction | Down\n  4) Timed Dose On Interval", screen);

                phone.Run("tap PumpSettingsListView 2");
                screen = phone.Run("pick 1");
                // After the new Pumping Direction is picked, the app is on Level Settings, where a
                // Timer Override Setpoint row now shows.
                Assert.Contains("[Level Settings]", screen);
                Assert.Contains("Timer Override Setpoint", screen);
            }
        }

        [Fact]
        public void LevelUnitsConvertAndSetpointsAreClampedToTheirRanges()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tab 4");
                phone.Run("tap CLevelSettingsListView 0");
                Assert.Contains("0) Inches\n   1) Centimeters\n   2) Tenths Of Inches", phone.Screen);
                string screen = phone.Run("pick 1");
                // Switching to centimeters converts the stored level values and relabels the
                // ranges, giving a transducer range of 102 and an alarm setpoint of 76.
                Assert.Contains("0) Level Units | Centimeters\n  1) Level Transducer Range | 102\n  2) Gauge Range (0 - 102) | 102\n  3) Alarm Setpoint (8 - 102) | 76", screen);

                phone.Run("tap CLevelSettingsListView 1");
                // A larger transducer range raises the gauge range bound to 254 but leaves the
                // gauge value at 102.
                Assert.Contains("1) Level Transducer Range | 254\n  2) Gauge Range (0 - 254) | 102", phone.Run("pick 1"));

                phone.Run("tap CLevelSettingsListView 2");
                // Entries outside the range are clamped on done: 300 falls to the upper bound of
                // 254, 1 rises to the lower bound of 8, and an empty entry also gives 8.
                phone.Run("type statusItemNumberTextField 300");
                Assert.Contains("2) Gauge Range (0 - 254) | 254", phone.Run("done statusItemNumberTextField"));
                phone.Run("tap CLevelSettingsListView 6");
                phone.Run("type statusItemNumberTextField 1");
                Assert.Contains("6) Stop Level Setpoint (8 - 50) | 8", phone.Run("done statusItemNumberTextField"));
                phone.Run("tap CLevelSettingsListView 3");
                phone.Run("type statusItemNumberTextField");
                Assert.Contains("3) Alarm Setpoint (8 - 254) | 8", phone.Run("done statusItemNumberTextField"));
            }
        }

        [Fact]
        public void ApplyWritesTheChangesAndReadsThemBack()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tab 3");
                phone.Run("tap PumpSettingsListView 0");
                phone.Run("pick 1");
                phone.Run("tap PumpSettingsListView 4");
                phone.Run("key statusItemNumberTextField 000230");
                phone.Run("done statusItemNumberTextField");
                phone.Run("tab 4");
                phone.Run("tap CLevelSettingsListView 0");
                phone.Run("pick 2");
                // The edits span both tabs and are sent in one Apply, and waiting for Load
                // Settings waits for the tab to leave its edited state.
                phone.Run("tap applySettingsButton");
                phone.WaitFor("loadSettingsButton: Load Settings");

                Assert.Equal((int)PumpingOperationEnum.Timed, phone.Panel.Get(SettingIdEnum.Dosing));
                Assert.Equal(150, phone.Panel.Get(SettingIdEnum.TimeDoseOnTime));
                Assert.Equal((int)UnitsOfMeasureEnum.TenthsOfInches, phone.Panel.Get(SettingIdEnum.SensorUnits));
                // In tenths of inches the alarm setpoint is stored as 300, which the Status tab
                // shows as 30.0 in.
                Assert.Equal(300, phone.Panel.Get(SettingIdEnum.AlarmLevel));
                Assert.Contains("0) Level Units | Tenths Of Inches", phone.Screen);
                Assert.Contains("Setpoint: 30.0 in | 15.2 in", phone.Run("tab 1"));
            }
        }

        [Fact]
        public void ApplyFailureIsShown()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tab 3");
                phone.Run("tap PumpSettingsListView 3");
                phone.Run("pick 2");
                phone.Panel.Stop();
                phone.Run("tap applySettingsButton");
                phone.WaitFor("-- dialog: Apply Setting Changes\n   Error sending settings to panel.");
            }
        }

        [Fact]
        public void CancelDropsTheEdits()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tab 3");
                phone.Run("tap PumpSettingsListView 3");
                phone.Run("pick 2");
                string screen = phone.Run("tap cancelSettingsButton");
                Assert.Contains("3) Pumping Sequence | Alternate\nloadSettingsButton: Load Settings", screen);
                Assert.DoesNotContain("WarningBar", screen);
                // The panel still holds Alternate because the edit was never applied.
                Assert.Equal((int)PumpSequenceEnum.Alternate, phone.Panel.Get(SettingIdEnum.PumpSequence));
            }
        }

        [Fact]
        public void SaveAsksTheNameAndBeforeOverwriting()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tab 3");
                phone.Run("tap saveSettingsButton");
                // The dialog offers a default name built from today's date in yyyyMMdd form.
                Assert.Contains("-- dialog: Save Settings\n   File name:\n   field: 1 " + DateTime.Now.ToString("yyyyMMdd"), phone.Screen);
                phone.Run("enter tank a");
                phone.Run("press Save");
                string documents = Path.Combine(phone.Home, "Documents");
                // One name produces two files, one per tab, with _PumpSettings.EZI and
                // _CLevelSettings.EZI suffixes holding XML setting entries.
                Assert.Contains("<SettingId>Dosing</SettingId>", File.ReadAllText(Path.Combine(documents, "tank a_PumpSettings.EZI")));
                Assert.Contains("<SettingId>StopLevel</SettingId>", File.ReadAllText(Path.Combine(documents, "tank a_CLevelSettings.EZI")));

                phone.Run("tap saveSettingsButton");
                phone.Run("enter tank a");
                // Saving under the same name again asks before overwriting, and Yes leaves no
                // dialog open.
                Assert.Contains("The file: tank aalready exists. Do you want to overwrite it?", phone.Run("press Save"));
                Assert.DoesNotContain("dialog", phone.Run("press Yes"));
            }
        }

        [Fact]
        public void LoadPutsAFileInTheEditsAndDeleteRemovesIt()
        {
            using (var phone = Phone.Connected())
            {
                phone.Run("tab 3");
                phone.Run("tap loadSettingsButton");
                // With no .EZI files in Documents, the load list is empty and a message is shown
                // instead.
                Assert.Contains("No settings files to load.", phone.Screen);
                phone.Run("press Ok");

                phone.Run("tap saveSettingsButton");
                phone.Run("enter tank_a");
                phone.Run("press Save");
                // The saved file keeps Alternate while the panel is changed to 2-1, so loading the
                // file afterwards shows a real difference.
                phone.Run("tap PumpSettingsListView 3");
                phone.Run("pick 1");
                phone.Run("tap applySettingsButton");
                phone.WaitFor("3) Pumping Sequence | 2-1\nloadSettingsButton");

                phone.Run("tap loadSettingsButton");
                phone.Run("pick 0");
                string screen = phone.Run("press Load");
                // Loaded values go into the edits rather than to the panel, so the warning bar
                // stays until Cancel.
                Assert.Contains("3) Pumping Sequence | Alternate", screen);
                Assert.Contains("WarningBar: Settings have changed", screen);
                phone.Run("tap cancelSettingsButton");

                phone.Run("tap loadSettingsButton");
                phone.Run("pick 0");
                phone.Run("press Delete");
                Assert.Contains("Are you sure you want to delete the file: tank_a", phone.Screen);
                phone.Run("press Yes");
                Assert.False(File.Exists(Path.Combine(phone.Home, "Documents", "tank_a_PumpSettings.EZI")));

                // A file that is not XML makes Load report the XML reader's error in a dialog.
                File.WriteAllText(Path.Combine(phone.Home, "Documents", "bad_CLevelSettings.EZI"), "not xml");
                phone.Run("tap loadSettingsButton");
                phone.Run("pick 0");
                Assert.Contains("-- dialog: Load Settings Error\n   Error There is an error in XML document", phone.Run("press Load"));
            }
        }
    }
}
