using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.App;
using EzConnectMobile_Droid;
using PanelStandIn;
using Xunit;

namespace EzConnect.Tests
{
    // The app as MainActivity starts it on the stand-in's phone, with its own home folder
    sealed class Phone : IDisposable
    {
        public const string Pin = "1234";

        public Phone(string bluetoothDevices, string home = null)
        {
            // A fresh temporary folder per phone keeps saved files apart, and passing an earlier
            // Home lets a second phone see what the first one stored.
            Home = home ?? Directory.CreateTempSubdirectory("ezconnect").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", bluetoothDevices);
            Host = new Host(typeof(MainActivity).Assembly);
            Screen = Host.Screen();
        }

        // The app connected with the PIN to a panel stand-in in this process, on its Status tab
        public static Phone Connected(Panel panel = null)
        {
            panel = panel ?? new Panel(0, Pin);
            panel.Start();
            var phone = new Phone("EZ Panel|00:11:22:33:44:55|" + panel.Port) { Panel = panel };
            phone.Connect(Pin);
            phone.WaitFor("FirmwareRelease: 1.05");
            return phone;
        }

        public void Connect(string pin)
        {
            Run("tap selectButton");
            Run("tap paired_devices 0");
            WaitFor("-- dialog: Enter PIN");
            Run("enter " + pin);
            Run("press Submit");
        }

        public Panel Panel { get; private set; }
        public string Home { get; private set; }
        public Host Host { get; private set; }
        public string Screen { get; private set; }

        public string Run(string command)
        {
            return Screen = Host.Run(command);
        }

        public string WaitFor(string text)
        {
            WaitUntil(() => (Screen = Host.Screen()).Contains(text), "\"" + text + "\"");
            return Screen;
        }

        public void WaitUntil(Func<bool> done, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // The limit is checked only after a failed poll, so after 30 seconds the test
                // fails with the screen that was showing.
                Assert.True(clock.Elapsed.TotalSeconds < 30, "waited for " + what + " on:\n" + Host.Screen());
                Thread.Sleep(50);
            }
        }

        // The status loop closes the link once more when its last one-second sleep ends
        public void WaitForStatusLoopToEnd()
        {
            // Two seconds covers that one-second sleep with some margin.
            Thread.Sleep(2000);
        }

        public void Dispose()
        {
            if (!Host.Finished)
                Host.Run("quit");
            if (Panel != null)
            {
                Panel.Stop();
                WaitForStatusLoopToEnd();
            }
        }
    }
}
