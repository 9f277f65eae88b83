using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.App;
using EzConnectMobile_Droid;
using Xunit;

namespace EzConnect.Tests
{
    // The app as MainActivity starts it on the stand-in's phone, with its own home folder
    sealed class Phone : IDisposable
    {
        public Phone(string bluetoothDevices, string home = null)
        {
            Home = home ?? Directory.CreateTempSubdirectory("ezconnect").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", bluetoothDevices);
            Host = new Host(typeof(MainActivity).Assembly);
            Screen = Host.Screen();
        }

        public string Home { get; private set; }
        public Host Host { get; private set; }
        public string Screen { get; private set; }

        public string Run(string command)
        {
            return Screen = Host.Run(command);
        }

        public string WaitFor(string text)
        {
            var clock = Stopwatch.StartNew();
            while (!(Screen = Host.Screen()).Contains(text))
            {
                Assert.True(clock.Elapsed.TotalSeconds < 30, "waited for \"" + text + "\" on:\n" + Screen);
                Thread.Sleep(50);
            }
            return Screen;
        }

        public void Dispose()
        {
            if (!Host.Finished)
                Host.Run("quit");
        }
    }
}
