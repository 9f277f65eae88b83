// Stands in for Android's Bluetooth (Mono.Android): the paired devices are listed by the setting
// BLUETOOTH_DEVICES = "name|address|port;..." (unset: Bluetooth is off), and an RFCOMM socket to one
// of them is a TCP connection to that port on the loopback address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothAdapter
    {
        static string Devices
        {
            get { return Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES"); }
        }

        /// <summary>
        /// Never null, unlike Android, whose default adapter is null on a device without Bluetooth.
        /// </summary>
        public static BluetoothAdapter DefaultAdapter
        {
            get { return new BluetoothAdapter(); }
        }

        public bool IsEnabled
        {
            get { return Devices != null; }
        }

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                return (Devices ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
                    .Select(d => d.Split('|'))
                    .Select(d => new BluetoothDevice() { Name = d[0], Address = d[1], Port = int.Parse(d[2]) }).ToList();
            }
        }

        /// <summary>
        /// Takes any string, unlike Android, which throws IllegalArgumentException for a malformed
        /// address; an address missing from the setting gets port 0, so connecting to it fails.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            return BondedDevices.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice() { Address = address };
        }
    }

    public class BluetoothDevice
    {
        public string Name { get; internal set; }
        public string Address { get; internal set; }
        internal int Port { get; set; }

        /// <summary>
        /// Ignores the UUID, which Android uses to look up the service record; the port comes from
        /// the setting instead.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid)
        {
            return new BluetoothSocket(Port);
        }
    }

    public class BluetoothSocket
    {
        readonly int _port;
        TcpClient _client;

        internal BluetoothSocket(int port)
        {
            _port = port;
        }

        // As Android's Bluetooth input stream, it cannot time out (a buffer of one byte passes every read straight through)
        public Stream InputStream
        {
            get { return new BufferedStream(_client.GetStream(), 1); }
        }

        public Stream OutputStream
        {
            get { return _client.GetStream(); }
        }

        public bool IsConnected
        {
            get { return _client != null && _client.Connected; }
        }

        public void Connect()
        {
            try
            {
                if (!BluetoothAdapter.DefaultAdapter.IsEnabled || _port == 0)
                    throw new SocketException();
                _client = new TcpClient();
                _client.Connect(IPAddress.Loopback, _port);
            }
            catch (SocketException)
            {
                _client = null;
                throw new Java.IO.IOException("read failed, socket might closed or timeout");
            }
        }

        public void Close()
        {
            if (_client != null)
                _client.Close();
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        string _uri;

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri() { _uri = "file://" + file.Path };
        }

        public override string ToString()
        {
            return _uri;
        }
    }
}

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class File
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public bool IsFile
        {
            get { return System.IO.File.Exists(Path); }
        }

        /// <summary>
        /// Changes no permission and always returns true, where Java returns false when it cannot.
        /// </summary>
        public bool SetReadable(bool readable, bool ownerOnly)
        {
            return true;
        }

        public void DeleteOnExit()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => System.IO.File.Delete(Path);
        }
    }
}

namespace Java.Util
{
    public class UUID
    {
        string _uuid;

        public static UUID FromString(string uuid)
        {
            return new UUID() { _uuid = uuid };
        }

        public override string ToString()
        {
            return _uuid;
        }
    }
}
