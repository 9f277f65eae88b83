/*
 * Checks CommManager's helpers: the CRC step, hh:mm:ss text to seconds, and register values
 * translated into settings in the chosen units. The settings in Touched are saved when xUnit
 * builds the class for a test and put back in Dispose, which also zeroes RegisterValues, so the
 * translation test leaves no trace.
 */
using System;
using System.Linq;
using EzConnectMobile_Base;
using EzConnectMobile_Droid;
using Xunit;

namespace EzConnect.Tests
{
    public class CommManagerRulesTests : IDisposable
    {
        static readonly SettingIdEnum[] Touched = { SettingIdEnum.SensorUnits, SettingIdEnum.StopLevel, SettingIdEnum.CLevelFreq, SettingIdEnum.MaxLevel };
        readonly object[] _values = Touched.Select(id => EzConnectStatus.Instance.GetSetting(id).Value).ToArray();
        CommManager Comm { get { return CommManager.Instance; } }

        public void Dispose()
        {
            for (int i = 0; i < Touched.Length; i++)
                EzConnectStatus.Instance.GetSetting(Touched[i]).Value = _values[i];
            Array.Clear(Comm.RegisterValues);
        }

        [Fact]
        public void CrcMatchesAKnownModbusFrame()
        {
            ushort crc = 0xFFFF;
            foreach (byte b in new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A })
                Comm.CalcCRC(crc, b, out crc);
            Assert.Equal(0xCDC5, crc);
        }

        [Fact]
        public void IntervalTextBecomesSeconds()
        {
            // 1×3600 + 2×60 + 3 = 3723; hours aren't capped at 24, so 99:59:59 gives 359999.
            Assert.Equal(3723, Comm.doFormatTextToSeconds("01:02:03"));
            Assert.Equal(359999, Comm.doFormatTextToSeconds("99:59:59"));
        }

        [Theory]
        [InlineData(UnitsOfMeasureEnum.Inches, "13", "13")]
        [InlineData(UnitsOfMeasureEnum.Centimeters, "32", "32")]
        [InlineData(UnitsOfMeasureEnum.TenthsOfInches, "12.5", "125")]
        public void LevelsAreTranslatedFromTenthsIntoTheChosenUnits(UnitsOfMeasureEnum units, string stopLevel, string currentLevel)
        {
            Comm.RegisterValues[(int)SettingIdEnum.SensorUnits] = (int)units;
            // 125 tenths is 12.5 in, shown as 13 in inches, as 32 in centimetres (31.75 rounded)
            // and as 12.5 in tenths.
            Comm.RegisterValues[(int)SettingIdEnum.StopLevel] = 125;
            Comm.RegisterValues[(int)SettingIdEnum.CLevelFreq] = 125;
            Comm.RegisterValues[(int)SettingIdEnum.MaxLevel] = (int)LevelTransmitterEnum.LT_100;
            foreach (var id in Touched)
                Comm.TranslateRegistryToSetting((int)id);

            Assert.Equal(stopLevel, EzConnectStatus.Instance.GetSetting(SettingIdEnum.StopLevel).StringValue);
            Assert.Equal(currentLevel, EzConnectStatus.Instance.GetSetting(SettingIdEnum.CLevelFreq).StringValue);
            Assert.Equal(units, EzConnectStatus.Instance.GetSetting(SettingIdEnum.MaxLevel).Units);
        }
    }
}
