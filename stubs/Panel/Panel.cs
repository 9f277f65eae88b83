// Stands in for the EZ Series control panel at the far end of the Bluetooth link: listens on a loopback
// TCP port, keeps every field's value, answers reads and takes writes (Modbus-RTU style frames), checks
// the PIN, and logs what it takes as event records and each PIN login as a service record. No pump simulation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EzConnectMobile_Base;

namespace PanelStandIn
{
    /// <summary>
    /// Start runs an accept loop on a background thread that gives each connection a Serve thread,
    /// which reads address, function and field, plus count and data for writes, then a
    /// low-byte-first CRC, and silently drops frames for another address or with a bad CRC. Answer
    /// runs under the lock that Get, Set and Stop share, and login is kept per connection, so each
    /// new link must write a matching PIN before any other request gets more than an error. Log
    /// pages are always 512 bytes, padded with 0xFF; the clock is an offset from the host clock,
    /// reset by CurrentDateTime writes.
    /// </summary>
    public class Panel
    {
        const byte SLAVE_ADDRESS = 1;
        const byte READ_FIELD = 0x03;
        const byte WRITE_FIELD = 0x10;
        const byte READ_LOG_PAGE = 0x41;
        const byte PIN_NOT_GIVEN = 1;
        const byte UNKNOWN_FIELD = 2;
        const byte WRONG_PIN = 3;
        const int PIN_LENGTH = 6;
        const int EVENT_PAGES = 255;
        const int SERVICE_RECORDS = 128;

        readonly object _lock = new object();
        readonly int[] _values = new int[(int)SettingIdEnum.MaxSettingIDEnum];
        readonly List<byte[]> _events = new List<byte[]>();
        readonly List<byte[]> _services = new List<byte[]>();
        readonly List<TcpClient> _clients = new List<TcpClient>();
        readonly string _pin;
        readonly TcpListener _listener;
        TimeSpan _clockOffset;

        public Panel(int port, string pin)
        {
            _pin = pin;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _clockOffset = new DateTime(2026, 1, 1) - DateTime.Now;
            Set(SettingIdEnum.ProductID, 1);
            Set(SettingIdEnum.SerialNumber, 104233);
            Set(SettingIdEnum.RevisionNbr, 1 << 8 | 5);
            Set(SettingIdEnum.Pump1RunMinutes, 754);
            Set(SettingIdEnum.Pump2RunMinutes, 698);
            Set(SettingIdEnum.Pump1CycleCount, 1520);
            Set(SettingIdEnum.Pump2CycleCount, 1498);
            Set(SettingIdEnum.AlarmCount, 3);
            Set(SettingIdEnum.OverrideCount, 1);
            Set(SettingIdEnum.CLevelFreq, 152);
            Set(SettingIdEnum.PORCount, 12);
            Set(SettingIdEnum.NonPORCount, 2);
            Set(SettingIdEnum.Pump1HOA, (int)PumpHoaEnum.Auto);
            Set(SettingIdEnum.Pump2HOA, (int)PumpHoaEnum.Auto);
            Set(SettingIdEnum.SensorUnits, (int)UnitsOfMeasureEnum.Inches);
            Set(SettingIdEnum.MaxLevel, (int)LevelTransmitterEnum.LT_40);
            Set(SettingIdEnum.OpRange, 400);
            Set(SettingIdEnum.AlarmLevel, 300);
            Set(SettingIdEnum.OverrideLevel, 250);
            Set(SettingIdEnum.StartLevel, 200);
            Set(SettingIdEnum.StopLevel, 100);
            Set(SettingIdEnum.Dosing, (int)PumpingOperationEnum.Demand);
            Set(SettingIdEnum.PumpConfig, (int)PumpConfigurationEnum.Duplex);
            Set(SettingIdEnum.TimeDoseOnTime, 60);
            Set(SettingIdEnum.TimeDoseOffTime, 3600);
            Set(SettingIdEnum.OverrideTDOnTime, 60);
            Set(SettingIdEnum.OverrideTDOffTime, 1800);
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: dotnet run --project stubs/Panel -- PORT PIN");
                return;
            }
            var panel = new Panel(int.Parse(args[0]), args[1]);
            panel.Taken += Console.WriteLine;
            panel.Start();
            Console.WriteLine("EZ panel on 127.0.0.1:" + panel.Port + ", PIN " + args[1]);
            foreach (SettingIdEnum field in Enum.GetValues(typeof(SettingIdEnum)))
                if (field < SettingIdEnum.MaxSettingIDEnum && panel.Get(field) != 0)
                    Console.WriteLine("  " + field + " = " + panel.Get(field));
            Thread.Sleep(Timeout.Infinite);
        }

        // A line for each request the panel takes
        public event Action<string> Taken;

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public DateTime Clock
        {
            get { return DateTime.Now + _clockOffset; }
        }

        public int ServiceCount
        {
            get { lock (_lock) return _services.Count; }
        }

        public int Get(SettingIdEnum field)
        {
            lock (_lock)
                return _values[(int)field];
        }

        public void Set(SettingIdEnum field, int value)
        {
            lock (_lock)
                _values[(int)field] = value;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = _listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        // Ends the link, as a panel out of reach
        public void Stop()
        {
            _listener.Stop();
            lock (_lock)
                foreach (var client in _clients)
                    client.Close();
        }

        void Serve(TcpClient client)
        {
            lock (_lock)
                _clients.Add(client);
            bool loggedIn = false;
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    while (true)
                    {
                        var frame = new List<byte>(ReadBytes(stream, 3));
                        if (frame[1] == WRITE_FIELD)
                        {
                            frame.AddRange(ReadBytes(stream, 1));
                            frame.AddRange(ReadBytes(stream, frame[3]));
                        }
                        byte[] crc = ReadBytes(stream, 2);
                        if (frame[0] != SLAVE_ADDRESS || Crc(frame) != (crc[0] | crc[1] << 8))
                            continue;
                        byte[] answer = Answer(frame[1], frame.Skip(2).ToArray(), ref loggedIn);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
            }
        }

        byte[] Answer(byte function, byte[] payload, ref bool loggedIn)
        {
            int field = payload[0];
            var answer = new List<byte>() { SLAVE_ADDRESS, function, payload[0] };
            lock (_lock)
            {
                if (function == WRITE_FIELD && field == (int)SettingIdEnum.ModbusPassword)
                {
                    string pin = _pin.PadRight(PIN_LENGTH, '\0');
                    loggedIn = payload.Skip(2).Select(b => (char)b).SequenceEqual(pin.Take(payload[1]));
                    if (!loggedIn)
                        return Error(function, WRONG_PIN);
                    Log(_services, SERVICE_RECORDS, ClockBytes());
                    Report("PIN login");
                }
                else if (!loggedIn)
                    return Error(function, PIN_NOT_GIVEN);
                else if (function == READ_LOG_PAGE)
                {
                    var records = field < EVENT_PAGES ? _events.Skip(16 * field).Take(16) : _services;
                    var page = records.SelectMany(r => r).ToList();
                    answer.AddRange(page.Concat(Enumerable.Repeat((byte)0xFF, 512 - page.Count)));
                }
                else if (field >= (int)SettingIdEnum.MaxSettingIDEnum || (function != READ_FIELD && function != WRITE_FIELD))
                    return Error(function, UNKNOWN_FIELD);
                else if (function == READ_FIELD)
                {
                    var words = Words(field);
                    answer.Add((byte)(2 * words.Count));
                    foreach (int word in words)
                        answer.AddRange(new[] { (byte)(word >> 8), (byte)word });
                }
                else
                    Take((SettingIdEnum)field, payload.Skip(2).ToArray());
            }
            return Framed(answer);
        }

        // The words a read answers with: the current data block is Pump1RunMinutes .. OperatingMode and both HOA states
        List<int> Words(int field)
        {
            var words = new List<int>();
            if (field == (int)SettingIdEnum.CurrentData)
            {
                for (var f = SettingIdEnum.Pump1RunMinutes; f <= SettingIdEnum.OperatingMode; f++)
                    words.Add(_values[(int)f] & 0xFFFF);
                words.Add(_values[(int)SettingIdEnum.Pump1HOA] << 8 | _values[(int)SettingIdEnum.Pump2HOA]);
                return words;
            }
            int value = field == (int)SettingIdEnum.CurrentDateTime ? PackedClock() : _values[field];
            for (int i = WordCount((SettingIdEnum)field) - 1; i >= 0; i--)
                words.Add(value >> 16 * i & 0xFFFF);
            return words;
        }

        static int WordCount(SettingIdEnum field)
        {
            switch (field)
            {
                case SettingIdEnum.SerialNumber:
                case SettingIdEnum.CurrentDateTime:
                case SettingIdEnum.TimeDoseOnTime:
                case SettingIdEnum.TimeDoseOffTime:
                case SettingIdEnum.OverrideTDOnTime:
                case SettingIdEnum.OverrideTDOffTime:
                    return 2;
            }
            return 1;
        }

        void Take(SettingIdEnum field, byte[] data)
        {
            int value = 0;
            foreach (byte b in data)
                value = value << 8 | b;

            if (field == SettingIdEnum.Pump1HOA)
            {
                _values[(int)SettingIdEnum.Pump1HOA] = value >> 8;
                _values[(int)SettingIdEnum.Pump2HOA] = value & 0xFF;
            }
            else if (field == SettingIdEnum.CurrentDateTime)
                _clockOffset = new DateTime((value >> 26 & 63) + 2000, value >> 12 & 15, value >> 21 & 31,
                                            value >> 16 & 31, value >> 6 & 63, value & 63) - DateTime.Now;
            else
                _values[(int)field] = value;

            if (field == SettingIdEnum.ReadEvent)
                return;
            Log(_events, 16 * EVENT_PAGES, EventRecord(field));
            Report(field + " = " + value);
        }

        byte[] EventRecord(SettingIdEnum type)
        {
            var record = new List<byte>() { (byte)type, (byte)_values[(int)SettingIdEnum.OperatingMode] };
            foreach (var f in new[] { SettingIdEnum.CLevelFreq, SettingIdEnum.CLevelErrorCount, SettingIdEnum.NonPORCount, SettingIdEnum.Pump1RunMinutes,
                                      SettingIdEnum.Pump1CycleCount, SettingIdEnum.PORCount, SettingIdEnum.Pump2RunMinutes, SettingIdEnum.Pump2CycleCount,
                                      SettingIdEnum.OverrideCount, SettingIdEnum.AlarmCount })
            {
                int bytes = f == SettingIdEnum.Pump1RunMinutes || f == SettingIdEnum.Pump2RunMinutes ? 4 : 2;
                for (int i = bytes - 1; i >= 0; i--)
                    record.Add((byte)(_values[(int)f] >> 8 * i));
            }
            // Redundant stop float count: the stand-in has no floats
            record.AddRange(new byte[] { 0, 0 });
            return record.Concat(ClockBytes()).ToArray();
        }

        static void Log(List<byte[]> log, int size, byte[] record)
        {
            if (log.Count == size)
                log.RemoveAt(0);
            log.Add(record);
        }

        // year-2000 << 10 | day << 5 | hour, then month << 12 | minute << 6 | second
        int PackedClock()
        {
            var now = Clock;
            return ((now.Year - 2000) << 10 | now.Day << 5 | now.Hour) << 16 | now.Month << 12 | now.Minute << 6 | now.Second;
        }

        byte[] ClockBytes()
        {
            return BitConverter.GetBytes(PackedClock()).Reverse().ToArray();
        }

        void Report(string taken)
        {
            var taker = Taken;
            if (taker != null)
                taker(Clock.ToString("MM/dd/yyyy HH:mm:ss") + " " + taken);
        }

        static byte[] Error(byte function, byte code)
        {
            return Framed(new List<byte>() { SLAVE_ADDRESS, (byte)(function | 0x80), code });
        }

        static byte[] Framed(List<byte> frame)
        {
            ushort crc = Crc(frame);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            return frame.ToArray();
        }

        static byte[] ReadBytes(Stream input, int count)
        {
            var bytes = new byte[count];
            input.ReadExactly(bytes, 0, count);
            return bytes;
        }

        // CRC-16/Modbus
        static ushort Crc(IEnumerable<byte> bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
