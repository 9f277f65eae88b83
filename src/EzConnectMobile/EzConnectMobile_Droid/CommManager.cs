/*
 * Exchanges framed requests with a panel over a Bluetooth RFCOMM socket and mirrors its registers
 * in RegisterValues, indexed by SettingIdEnum value. Read, Write, WritePin and ReadEEPROM all pass
 * through Transfer. Transfer builds the frame with its CRC, reads the reply under CommLock and
 * returns the payload or null, so requests from different threads never interleave. ReadAll reads
 * each field in SettingFields, and TranslateRegistryToSetting turns the raw integers into display
 * values on EzConnectStatus's settings; Write takes the reverse path through ToWire. SetDevice
 * must run before ConnectDevice, and ConnectDevice before any transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using EzConnectMobile_Base;
using Java.Util;

namespace EzConnectMobile_Droid
{
    // The panel link: Modbus-RTU style frames over the Bluetooth serial port profile
    public class CommManager
    {
        const string SPP_UUID = "00001101-0000-1000-8000-00805F9B34FB";
        const string ENTERED_NAME_KEY = "EnteredName_";
        /// <summary>
        /// Every request starts with this address, and Transfer rejects a reply that carries a
        /// different one.
        /// </summary>
        const byte SLAVE_ADDRESS = 1;
        const byte READ_FIELD = 0x03;
        const byte WRITE_FIELD = 0x10;
        /// <summary>
        /// Error replies echo the function code with 0x80 set.
        /// </summary>
        const byte READ_LOG_PAGE = 0x41;
        /// <summary>
        /// A log-page reply is read as one page-number byte followed by this many data bytes.
        /// </summary>
        const int LOG_PAGE_SIZE = 512;
        /// <summary>
        /// In milliseconds; it is used both as the stream read timeout and as the delay of the
        /// timer that closes the socket.
        /// </summary>
        const int RESPONSE_TIMEOUT = 2000;

        /// <summary>
        /// ReadAll follows this order. SensorUnits comes first because the level fields after it
        /// are converted using the units held in RegisterValues.
        /// </summary>
        static readonly SettingIdEnum[] SettingFields =
        {
            SettingIdEnum.SensorUnits, SettingIdEnum.ProductID, SettingIdEnum.SerialNumber, SettingIdEnum.RevisionNbr,
            SettingIdEnum.CurrentDateTime, SettingIdEnum.CurrentData, SettingIdEnum.MaxLevel, SettingIdEnum.OpRange,
            SettingIdEnum.AlarmLevel, SettingIdEnum.OverrideLevel, SettingIdEnum.StartLevel, SettingIdEnum.StopLevel,
            SettingIdEnum.Dosing, SettingIdEnum.PumpConfig, SettingIdEnum.PumpDirection, SettingIdEnum.PumpSequence,
            SettingIdEnum.TimeDoseOnTime, SettingIdEnum.TimeDoseOffTime, SettingIdEnum.OverrideTDOnTime, SettingIdEnum.OverrideTDOffTime
        };

        /// <summary>
        /// Created lazily by Instance, with no locking.
        /// </summary>
        static CommManager _instance;
        BluetoothSocket _socket;

        public readonly object CommLock = new object();
        public readonly int[] RegisterValues = new int[(int)SettingIdEnum.MaxSettingIDEnum];
        /// <summary>
        /// Length of each field in 16-bit words; Write sends twice this many bytes.
        /// </summary>
        public readonly int[] aFieldLen = new int[(int)SettingIdEnum.MaxSettingIDEnum];
        /// <summary>
        /// Counts failed reads in a row; a successful Read or a new connection resets it to zero.
        /// </summary>
        public int readErrors;

        public static CommManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new CommManager();
                return _instance;
            }
        }

        public static bool HasInstance()
        {
            return _instance != null;
        }

        public static bool IsConnected
        {
            // False until Instance has been read at least once.
            get { return _instance != null && _instance._socket != null && _instance._socket.IsConnected; }
        }

        public string Name { get; set; }
        public string Address { get; private set; }
        public string ActivePIN { get; set; }
        public bool LoadingData { get; set; }
        public bool SendHOA { get; set; }
        public bool SyncClock { get; set; }
        public int ErasePumpValue { get; set; }
        public int Pump1HOAToWrite { get; set; }
        public int Pump2HOAToWrite { get; set; }

        // Data of the last log page read
        public byte[] Response { get; private set; }

        CommManager()
        {
            ActivePIN = "";
            // Every field defaults to one word; the lines below lengthen the fields that span
            // more.
            for (int i = 0; i < aFieldLen.Length; i++)
                aFieldLen[i] = 1;
            // The current data block holds Pump1RunMinutes .. OperatingMode and both HOA states in its last word
            aFieldLen[(int)SettingIdEnum.CurrentData] = 14;
            aFieldLen[(int)SettingIdEnum.SerialNumber] = 2;
            aFieldLen[(int)SettingIdEnum.CurrentDateTime] = 2;
            aFieldLen[(int)SettingIdEnum.TimeDoseOnTime] = 2;
            aFieldLen[(int)SettingIdEnum.TimeDoseOffTime] = 2;
            aFieldLen[(int)SettingIdEnum.OverrideTDOnTime] = 2;
            aFieldLen[(int)SettingIdEnum.OverrideTDOffTime] = 2;
            aFieldLen[(int)SettingIdEnum.ModbusPassword] = 3;
        }

        static ISharedPreferences Preferences
        {
            // Fetched again on each access; ActiveName and FindEnteredName share this store.
            get { return Application.Context.GetSharedPreferences("EZ Connect", FileCreationMode.Private); }
        }

        // The name the user gave the panel, else its own
        public string ActiveName
        {
            get { return FindEnteredName(Name); }
            // Stored under the prefix plus the device's own name, so Name must be set through
            // SetDevice before an entered name can be saved or found.
            set { Preferences.Edit().PutString(ENTERED_NAME_KEY + Name, value).Commit(); }
        }

        public string FindEnteredName(string name)
        {
            // Returns the saved entered name, or the given name when none was saved; null gives
            // null.
            return name == null ? null : Preferences.GetString(ENTERED_NAME_KEY + name, name);
        }

        public void SetDevice(string address, string name, bool bRestore)
        {
            Address = address;
            // The device list names a renamed panel by its entered name
            Name = bRestore || address == null ? name : BluetoothAdapter.DefaultAdapter.GetRemoteDevice(address).Name;
            // Each newly chosen device starts with no PIN.
            ActivePIN = "";
        }

        public void ConnectDevice()
        {
            // Address must be set first. Connect blocks until the link is up and throws on
            // failure, which leaves _socket pointing at the unconnected socket.
            _socket = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(Address).CreateRfcommSocketToServiceRecord(UUID.FromString(SPP_UUID));
            _socket.Connect();
            readErrors = 0;
        }

        public void Close()
        {
            // The field is cleared before closing, so IsConnected turns false at once and later
            // transfers return null instead of using the closed socket.
            var socket = _socket;
            _socket = null;
            if (socket != null)
                socket.Close();
        }

        public bool WritePin(string pin)
        {
            // Each character becomes one byte, so characters above 255 lose their high bits;
            // "1234" goes out as four bytes with a count of 4.
            return Send((int)SettingIdEnum.ModbusPassword, pin.Select(c => (byte)c).ToArray());
        }

        public bool ReadAll()
        {
            // Stops at the first failed read; fields read before it keep their new values.
            foreach (var field in SettingFields)
            {
                if (!Read((int)field))
                    return false;
                TranslateRegistryToSetting((int)field);
                // CurrentData also fills the registers after it. With aFieldLen at 14, the loop
                // translates the 15 ids from CurrentData+1 through CurrentData+15.
                if (field == SettingIdEnum.CurrentData)
                    for (int i = (int)field + 1; i < (int)field + 2 + aFieldLen[(int)field]; i++)
                        TranslateRegistryToSetting(i);
            }
            return true;
        }

        public bool Read(int field)
        {
            // The request payload is just the field number. The reply payload is the field number,
            // a byte count, then that many data bytes.
            byte[] answer = Transfer(READ_FIELD, new[] { (byte)field });
            if (answer == null || answer[0] != field)
            {
                readErrors++;
                return false;
            }
            readErrors = 0;

            // Example: a count of 28 bytes is 14 words.
            int words = answer[1] / 2;
            int first = 0;
            if (field == (int)SettingIdEnum.CurrentData)
            {
                // Every word but the last goes to one register after CurrentData. With 14 words,
                // the first 13 fill CurrentData+1 to CurrentData+13 and the last is handled below
                // as the HOA word.
                for (; first < words - 1; first++)
                    RegisterValues[field + 1 + first] = answer[2 + 2 * first] << 8 | answer[3 + 2 * first];
                field = (int)SettingIdEnum.Pump1HOA;
            }
            int value = 0;
            // Joins the words high first, each shifting the earlier ones up 16 bits: words 0x0001
            // and 0x0002 give 65538. For CurrentData only the last word is used, since first is
            // already words - 1.
            for (int i = first; i < words; i++)
                value = value << 16 | answer[2 + 2 * i] << 8 | answer[3 + 2 * i];
            RegisterValues[field] = value;
            // The HOA word holds pump 1 in its high byte and pump 2 in its low byte, so 0x0102
            // gives 1 and 2. This applies to a direct Pump1HOA read and to the last word of
            // CurrentData.
            if (field == (int)SettingIdEnum.Pump1HOA)
            {
                RegisterValues[field] = value >> 8;
                RegisterValues[(int)SettingIdEnum.Pump2HOA] = value & 0xFF;
            }
            return true;
        }

        public bool Write(int field, object value)
        {
            int wire = ToWire((SettingIdEnum)field, value);
            // Sends the value high byte first across 2 * aFieldLen bytes, dropping bits above that
            // width. Example: 3600 in a two-word field goes out as 00 00 0E 10.
            var data = new byte[2 * aFieldLen[field]];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(wire >> 8 * (data.Length - 1 - i));
            if (!Send(field, data))
                return false;
            // The cache takes the wire value only after the panel confirms the write.
            RegisterValues[field] = wire;
            return true;
        }

        public bool ReadEEPROM(int page)
        {
            // The page number goes out as one byte, so pages above 255 wrap. Response keeps its
            // old contents when the read fails.
            byte[] answer = Transfer(READ_LOG_PAGE, new[] { (byte)page });
            if (answer == null || answer[0] != page)
                return false;
            Response = answer.Skip(1).ToArray();
            return true;
        }

        // Ends a log transfer, back to polling
        public void ResetOperatingMode()
        {
            // Skips the round trip when the register already holds zero; the result of the write
            // is not checked.
            if (RegisterValues[(int)SettingIdEnum.ReadEvent] != 0)
                Write((int)SettingIdEnum.ReadEvent, 0);
        }

        public void TranslateRegistryToSetting(int field)
        {
            var setting = EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum((SettingIdEnum)field);
            int raw = RegisterValues[field];
            var units = (UnitsOfMeasureEnum)RegisterValues[(int)SettingIdEnum.SensorUnits];

            // Runs before the null check, so the HOA values to write follow the panel on every
            // read. While SendHOA is true, reads leave the pending values alone.
            if (field == (int)SettingIdEnum.Pump1HOA && !SendHOA)
                Pump1HOAToWrite = raw;
            if (field == (int)SettingIdEnum.Pump2HOA && !SendHOA)
                Pump2HOAToWrite = raw;
            if (setting == null)
                return;

            switch ((SettingIdEnum)field)
            {
                case SettingIdEnum.RevisionNbr:
                    // The high byte is the major number and the low byte a two-digit minor: 0x0105
                    // shows as "1.05".
                    setting.Value = (raw >> 8) + "." + (raw & 0xFF).ToString("00");
                    break;

                case SettingIdEnum.CurrentDateTime:
                    // Bits 26 to 31 hold the year minus 2000, 21 to 25 the day, 16 to 20 the hour,
                    // 12 to 15 the month, 6 to 11 the minute and 0 to 5 the second. The date is
                    // shown month first, and ToWire packs the clock the same way.
                    setting.Value = string.Format("{0:00}/{1:00}/{2} {3:00}:{4:00}:{5:00}", raw >> 12 & 15, raw >> 21 & 31,
                                                  (raw >> 26 & 63) + 2000, raw >> 16 & 31, raw >> 6 & 63, raw & 63);
                    break;

                case SettingIdEnum.Pump1RunMinutes:
                case SettingIdEnum.Pump2RunMinutes:
                    // A count of minutes: 125 shows as "02:05".
                    setting.Value = (raw / 60).ToString("00") + ":" + (raw % 60).ToString("00");
                    break;

                case SettingIdEnum.TimeDoseOnTime:
                case SettingIdEnum.TimeDoseOffTime:
                case SettingIdEnum.OverrideTDOnTime:
                case SettingIdEnum.OverrideTDOffTime:
                    // A count of seconds shown as hh:mm:ss, the inverse of doFormatTextToSeconds:
                    // 3661 shows as "01:01:01".
                    setting.Value = (raw / 3600).ToString("00") + ":" + (raw / 60 % 60).ToString("00") + ":" + (raw % 60).ToString("00");
                    break;

                // The gauge takes the current level in tenths when the units are tenths of inches
                case SettingIdEnum.CLevelFreq:
                    setting.Value = units == UnitsOfMeasureEnum.TenthsOfInches ? raw : FromTenths(raw, units);
                    break;

                case SettingIdEnum.OpRange:
                case SettingIdEnum.AlarmLevel:
                case SettingIdEnum.OverrideLevel:
                case SettingIdEnum.StartLevel:
                case SettingIdEnum.StopLevel:
                    // Levels arrive in tenths of an inch and are converted by FromTenths.
                    setting.Value = FromTenths(raw, units);
                    break;

                case SettingIdEnum.MaxLevel:
                    // The raw value is kept, with the current units attached to the setting.
                    setting.Value = raw;
                    setting.Units = units;
                    break;

                default:
                    setting.Value = raw;
                    break;
            }
        }

        static object FromTenths(int tenths, UnitsOfMeasureEnum units)
        {
            // Example: 205 tenths gives 20.5 in tenths mode and 21 on the last line, since 20.5
            // rounds away from zero; 204 gives 20. The centimetre result is truncated to a whole
            // number.
            switch (units)
            {
                case UnitsOfMeasureEnum.TenthsOfInches:
                    return tenths / 10.0;
                case UnitsOfMeasureEnum.Centimeters:
                    return (int)EnumHelper.ConvertToUnitsFromInches(tenths / 10.0, units);
            }
            return (int)Math.Round(tenths / 10.0, MidpointRounding.AwayFromZero);
        }

        int ToWire(SettingIdEnum field, object value)
        {
            switch (field)
            {
                case SettingIdEnum.Pump1HOA:
                    // Ignores the passed value and sends both pending HOA values in one word, pump
                    // 1 high: 3 and 1 give 0x0301, which is 769.
                    return Pump1HOAToWrite << 8 | Pump2HOAToWrite;

                case SettingIdEnum.CurrentDateTime:
                    // Ignores the value and sends the phone's local clock in the layout
                    // TranslateRegistryToSetting reads.
                    var now = DateTime.Now;
                    return (now.Year - 2000) << 26 | now.Day << 21 | now.Hour << 16 | now.Month << 12 | now.Minute << 6 | now.Second;

                case SettingIdEnum.TimeDoseOnTime:
                case SettingIdEnum.TimeDoseOffTime:
                case SettingIdEnum.OverrideTDOnTime:
                case SettingIdEnum.OverrideTDOffTime:
                    return doFormatTextToSeconds(value.ToString());

                case SettingIdEnum.OpRange:
                case SettingIdEnum.AlarmLevel:
                case SettingIdEnum.OverrideLevel:
                case SettingIdEnum.StartLevel:
                case SettingIdEnum.StopLevel:
                    // Turns a displayed level back into tenths of an inch. Twenty inches gives
                    // 200; 50 centimetres is 50 / 2.54 = 19.685 inches, or 196.85 tenths, rounded
                    // to 197. The units tested are the ones last read from the panel.
                    double inches = Convert.ToDouble(value);
                    if ((UnitsOfMeasureEnum)RegisterValues[(int)SettingIdEnum.SensorUnits] == UnitsOfMeasureEnum.Centimeters)
                        inches /= 2.54;
                    return (int)Math.Round(inches * 10);
            }
            // Any other field must hold a value that Convert.ToInt32 accepts, or the call throws.
            return Convert.ToInt32(value);
        }

        // Bits of a field's value, lowest first; -1 stands for the operating mode
        public short[] ParseBytes(int field)
        {
            int value = RegisterValues[field < 0 ? (int)SettingIdEnum.OperatingMode : field];
            // Always 16 entries: a value of 5 gives 1, 0, 1 and then zeros.
            return Enumerable.Range(0, 16).Select(bit => (short)(value >> bit & 1)).ToArray();
        }

        public int doFormatTextToSeconds(string text)
        {
            string[] parts = text.Split(':');
            // Needs at least three colon-separated numbers or an exception is thrown; "00:30:00"
            // gives 1800.
            return int.Parse(parts[0]) * 3600 + int.Parse(parts[1]) * 60 + int.Parse(parts[2]);
        }

        // CRC-16/Modbus, one byte at a time
        public void CalcCRC(ushort crc, byte data, out ushort result)
        {
            // Crc starts from 0xFFFF and feeds each byte through here in order.
            crc ^= data;
            for (int i = 0; i < 8; i++)
                crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            result = crc;
        }

        bool Send(int field, byte[] data)
        {
            // The payload is the field number, the data length as one byte, then the data.
            var request = new List<byte>() { (byte)field, (byte)data.Length };
            request.AddRange(data);
            byte[] answer = Transfer(WRITE_FIELD, request.ToArray());
            return answer != null && answer[0] == field;
        }

        // One request and its answer; the answer's payload, or null on an error answer or a failed link
        byte[] Transfer(byte function, byte[] payload)
        {
            lock (CommLock)
            {
                try
                {
                    // The CRC covers address, function and payload, and is appended low byte
                    // first.
                    var frame = new List<byte>() { SLAVE_ADDRESS, function };
                    frame.AddRange(payload);
                    ushort crc = Crc(frame);
                    frame.Add((byte)crc);
                    frame.Add((byte)(crc >> 8));
                    // If the socket is missing or failing, the exception is caught below and the
                    // call returns null.
                    _socket.OutputStream.Write(frame.ToArray(), 0, frame.Count);

                    Stream input = _socket.InputStream;
                    if (input.CanTimeout)
                        input.ReadTimeout = RESPONSE_TIMEOUT;
                    // A stream that cannot time out (Android's Bluetooth one) is ended by closing the link
                    var socket = _socket;
                    // If the reply is not complete in time, the timer closes this socket and the
                    // blocked read throws, so the call returns null. The link then stays closed
                    // until ConnectDevice runs again. Disposing at the end of the block stops the
                    // timer once the reply is in.
                    using var timer = input.CanTimeout ? null : new System.Threading.Timer(state => socket.Close(), null, RESPONSE_TIMEOUT, System.Threading.Timeout.Infinite);
                    var answer = new List<byte>(ReadBytes(input, 2));
                    // An error reply carries one exception byte, and its function byte fails the
                    // check below, so it returns null. A read reply has the field number and byte
                    // count, then the data. A write reply echoes only the field number. A log page
                    // reply has the page number and the page data.
                    if (answer[1] == (function | 0x80))
                        answer.AddRange(ReadBytes(input, 1));
                    else if (function == READ_FIELD)
                    {
                        answer.AddRange(ReadBytes(input, 2));
                        answer.AddRange(ReadBytes(input, answer[3]));
                    }
                    else
                        answer.AddRange(ReadBytes(input, function == READ_LOG_PAGE ? 1 + LOG_PAGE_SIZE : 1));
                    // The two-byte trailer is checked against a CRC over everything received
                    // before it.
                    crc = Crc(answer);
                    byte[] received = ReadBytes(input, 2);
                    if (answer[0] != SLAVE_ADDRESS || answer[1] != function || received[0] != (byte)crc || received[1] != (byte)(crc >> 8))
                        return null;
                    // Drops the address and function, leaving the payload that callers index from
                    // 0.
                    return answer.Skip(2).ToArray();
                }
                catch (Exception)
                {
                    // Timeouts, ended streams and a missing socket all end up here.
                    return null;
                }
            }
        }

        ushort Crc(IEnumerable<byte> bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
                CalcCRC(crc, b, out crc);
            return crc;
        }

        static byte[] ReadBytes(Stream input, int count)
        {
            var bytes = new byte[count];
            // Read may return fewer bytes than requested, so this loops. A result of zero or less
            // means the stream ended and raises EndOfStreamException, which Transfer turns into
            // null.
            for (int read = 0; read < count; )
            {
                int n = input.Read(bytes, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return bytes;
        }
    }
}
