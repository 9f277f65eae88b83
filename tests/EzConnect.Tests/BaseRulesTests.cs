/*
 * Checks the app's base rules with no panel involved: unit conversion and unit names, how a
 * SettingItem prints each setting type, Settings replacing by id, the EzConnectStatus edit lists
 * with the mode answers and labels read from them, and XML round trips of those lists. Every test
 * works on the one EzConnectStatus.Instance. After each test Dispose calls SettingsUpdated, which,
 * as EditListsAreOrderedCopies shows, refills the edit lists from the stored settings, so one
 * test's edits don't reach the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using EzConnectMobile_Base;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EzConnect.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards; with parallel runs
    /// turned off for the assembly, no other test edits EzConnectStatus.Instance while one runs.
    /// </summary>
    public class BaseRulesTests : IDisposable
    {
        EzConnectStatus Status { get { return EzConnectStatus.Instance; } }

        public void Dispose()
        {
            Status.SettingsUpdated();
        }

        static string Printed(SettingTypeEnum type, object value, UnitsOfMeasureEnum units = UnitsOfMeasureEnum.Inches)
        {
            return new SettingItem() { SettingItemType = type, Value = value, Units = units }.StringValue;
        }

        [Fact]
        public void UnitConversionsRoundAndKeepZero()
        {
            string text = "10";
            // ConvertUnits rewrites the text in place: 10 in is 25.4 cm, shown rounded as 25, and
            // 25 cm back is about 9.84 in, shown as 10, so this value survives the round trip.
            Assert.True(EnumHelper.ConvertUnits(ref text, UnitsOfMeasureEnum.Inches, UnitsOfMeasureEnum.Centimeters));
            Assert.Equal("25", text);
            Assert.True(EnumHelper.ConvertUnits(ref text, UnitsOfMeasureEnum.Centimeters, UnitsOfMeasureEnum.Inches));
            Assert.Equal("10", text);
            // Tenths of an inch are still shown in inches with one decimal, so 10 becomes 10.0,
            // not 100.
            Assert.True(EnumHelper.ConvertUnits(ref text, UnitsOfMeasureEnum.Inches, UnitsOfMeasureEnum.TenthsOfInches));
            Assert.Equal("10.0", text);

            text = "0";
            // For zero the call returns false and leaves the text as it was.
            Assert.False(EnumHelper.ConvertUnits(ref text, UnitsOfMeasureEnum.Inches, UnitsOfMeasureEnum.Centimeters));
            Assert.Equal("0", text);

            // LT_100 in centimetres prints as 254, which is 100 × 2.54.
            Assert.Equal("254", EnumHelper.ParseLevelTransmitterStringFromEnum(LevelTransmitterEnum.LT_100, UnitsOfMeasureEnum.Centimeters));
            Assert.Equal(40.0, EnumHelper.ParseLevelTransmitterFromEnum(LevelTransmitterEnum.LT_40, UnitsOfMeasureEnum.TenthsOfInches));
        }

        [Fact]
        public void UnitNamesParseBackAndUnknownIsInches()
        {
            Assert.Equal(UnitsOfMeasureEnum.Centimeters, EnumHelper.ParseUnitOfMeasureEnumFromString("Centimeters"));
            Assert.Equal(UnitsOfMeasureEnum.TenthsOfInches, EnumHelper.ParseUnitOfMeasureEnumFromString("TenthsOfInches"));
            // A name that isn't a unit falls back to Inches instead of throwing.
            Assert.Equal(UnitsOfMeasureEnum.Inches, EnumHelper.ParseUnitOfMeasureEnumFromString("furlongs"));
        }

        [Fact]
        public void StringValuePrintsEachSettingType()
        {
            Assert.Equal("RUNNING", Printed(SettingTypeEnum.PumpStatus, 1));
            Assert.Equal("IDLE", Printed(SettingTypeEnum.PumpStatus, 0));
            Assert.Equal(new[] { "OFF", "HAND", "AUTO" }, new[] { 0, 1, 2 }.Select(v => Printed(SettingTypeEnum.HoaState, v)));
            Assert.Equal("42", Printed(SettingTypeEnum.PumpCycleCount, 42));
            // SensorUnits prints TenthsOfInches with spaces added, unlike the bare enum name that
            // ParseUnitOfMeasureEnumFromString takes.
            Assert.Equal("Tenths Of Inches", Printed(SettingTypeEnum.SensorUnits, 2));
            Assert.Equal("Simplex", Printed(SettingTypeEnum.PumpConfiguration, 0));
            Assert.Equal("Up", Printed(SettingTypeEnum.PumpingDirection, 1));
            Assert.Equal("Timed Dose", Printed(SettingTypeEnum.PumpingOperation, 1));
            Assert.Equal(new[] { "Alternate", "2-1", "1-2" }, new[] { 0, 1, 2 }.Select(v => Printed(SettingTypeEnum.PumpSequence, v)));
            Assert.Equal("01:30:00", Printed(SettingTypeEnum.PumpRunTimeEdit, "01:30:00"));
            Assert.Equal("254", Printed(SettingTypeEnum.LevelTransmitter, 1, UnitsOfMeasureEnum.Centimeters));
            // A Number whose value doesn't parse prints as an empty string, not an exception.
            Assert.Equal(string.Empty, Printed(SettingTypeEnum.Number, "not a number"));
        }

        [Fact]
        public void SensorNumbersFollowTheEditedUnits()
        {
            Assert.Equal("12.5", Printed(SettingTypeEnum.SensorNumber, "12.5"));
            // CLevelSettings[0] is the SensorUnits edit, as EditListsAreOrderedCopies checks. A
            // SensorNumber prints by that edit, not by its own Units, which Printed left at
            // Inches, so 12 becomes 12.0.
            Status.CLevelSettings[0].Value = (int)UnitsOfMeasureEnum.TenthsOfInches;
            Assert.Equal("12.0", Printed(SettingTypeEnum.SensorNumber, 12));
        }

        [Fact]
        public void AddSettingReplacesAField()
        {
            var settings = new Settings();
            settings.AddSetting(new SettingItem() { SettingId = SettingIdEnum.StopLevel, Value = 1 });
            settings.AddSetting(new SettingItem() { SettingId = SettingIdEnum.StopLevel, Value = 2 });

            // A second item with the same SettingId replaces the first, so the list keeps one
            // entry holding the newer value; an id never added gives null.
            Assert.Single(settings.SettingsList);
            Assert.Equal(2, settings.GetSettingByRegisterEnum(SettingIdEnum.StopLevel).Value);
            Assert.Null(settings.GetSettingByRegisterEnum(SettingIdEnum.StartLevel));
        }

        [Fact]
        public void EditListsAreOrderedCopies()
        {
            // The other tests index these lists by LevelSettingsEnum and PumpSettingsEnum, so this
            // order is what makes those indexes reach the intended setting.
            Assert.Equal(new[] { SettingIdEnum.SensorUnits, SettingIdEnum.MaxLevel, SettingIdEnum.OpRange, SettingIdEnum.AlarmLevel,
                                 SettingIdEnum.OverrideLevel, SettingIdEnum.StartLevel, SettingIdEnum.StopLevel },
                         Status.CLevelSettings.Select(s => s.SettingId));
            Assert.Equal(new[] { SettingIdEnum.Dosing, SettingIdEnum.PumpConfig, SettingIdEnum.PumpDirection, SettingIdEnum.PumpSequence,
                                 SettingIdEnum.TimeDoseOnTime, SettingIdEnum.TimeDoseOffTime, SettingIdEnum.OverrideTDOnTime, SettingIdEnum.OverrideTDOffTime },
                         Status.PumpSettings.Select(s => s.SettingId));

            // The edit lists hold copies: setting the StopLevel edit to 3 leaves the stored
            // setting still printing 10.
            Status.CLevelSettings[(int)LevelSettingsEnum.StopLevel].Value = "3";
            Assert.Equal("10", Status.GetSetting(SettingIdEnum.StopLevel).StringValue);

            // SettingsUpdated refills the edit lists from the stored settings, dropping the 3, and
            // rebuilds the Pump2Status list in this order.
            Status.SettingsUpdated();
            Assert.Equal("10", Status.CLevelSettings[(int)LevelSettingsEnum.StopLevel].StringValue);
            Assert.Equal(new[] { SettingIdEnum.Pump2Status, SettingIdEnum.Pump2HOA, SettingIdEnum.Pump2RunMinutes, SettingIdEnum.Pump2CycleCount },
                         Status.Pump2Status.Select(s => s.SettingId));
        }

        [Fact]
        public void ModeAnswersFollowThePumpSettingsBeingEdited()
        {
            Assert.True(Status.IsDemand);
            Assert.False(Status.IsSimplex);
            Assert.Equal(PumpingDirectionEnum.Down, Status.Direction);

            // IsDemand and IsSimplex follow the edits in PumpSettings; the direction is set
            // through PumpDirectionChanged instead.
            Status.PumpSettings[(int)PumpSettingsEnum.DosingMode].Value = (int)PumpingOperationEnum.Timed;
            Status.PumpSettings[(int)PumpSettingsEnum.PumpConfig].Value = (int)PumpConfigurationEnum.Simplex;
            Status.PumpDirectionChanged(PumpingDirectionEnum.Up);

            Assert.False(Status.IsDemand);
            Assert.True(Status.IsSimplex);
            Assert.Equal(PumpingDirectionEnum.Up, Status.Direction);
        }

        [Fact]
        public void SetpointLabelsFollowTheMode()
        {
            Assert.Equal("Start Level", Status.GetModifiedLabel(SettingIdEnum.StartLevel));
            Assert.Equal("Stop Level", Status.GetModifiedLabel(SettingIdEnum.StopLevel));
            Assert.Equal("Override Level", Status.GetModifiedLabel(SettingIdEnum.OverrideLevel));
            Assert.Equal("Alarm Setpoint", Status.GetModifiedLabel(SettingIdEnum.AlarmLevel));

            Status.PumpSettings[(int)PumpSettingsEnum.PumpConfig].Value = (int)PumpConfigurationEnum.Simplex;
            Assert.Equal(string.Empty, Status.GetModifiedLabel(SettingIdEnum.OverrideLevel));

            // The Simplex edit above still holds, so these are the labels for Timed with Simplex.
            Status.PumpSettings[(int)PumpSettingsEnum.DosingMode].Value = (int)PumpingOperationEnum.Timed;
            Assert.Equal("Timer Override", Status.GetModifiedLabel(SettingIdEnum.OverrideLevel));
            Assert.Equal("Timer Enable", Status.GetModifiedLabel(SettingIdEnum.StartLevel));
            Assert.Equal("Redundant Off", Status.GetModifiedLabel(SettingIdEnum.StopLevel));
        }

        [Fact]
        public void SettingsFilesRoundTripThroughXml()
        {
            // AlarmLevel now holds a string, while SensorUnits comes back as an int below, so the
            // round trip is checked for both kinds of Value.
            Status.CLevelSettings[(int)LevelSettingsEnum.AlarmLevel].Value = "33.5";
            var levels = RoundTrip(Status.CLevelSettings);
            var pumps = RoundTrip(Status.PumpSettings);

            Assert.Equal(Status.CLevelSettings.Select(s => s.StringValue), levels.Select(s => s.StringValue));
            Assert.Equal(Status.PumpSettings.Select(s => s.StringValue), pumps.Select(s => s.StringValue));
            Assert.IsType<int>(levels[0].Value);
            Assert.Equal(SettingTypeEnum.PumpRunTimeEdit, pumps[(int)PumpSettingsEnum.TimeDoseOnTime].SettingItemType);
        }

        static T RoundTrip<T>(T list)
        {
            // XmlSerializer writes an object-typed Value together with its type, which is how the
            // int comes back as an int; a StringWriter and StringReader keep the whole trip in
            // memory.
            var serializer = new XmlSerializer(typeof(T));
            var writer = new StringWriter();
            serializer.Serialize(writer, list);
            return (T)serializer.Deserialize(new StringReader(writer.ToString()));
        }
    }
}
