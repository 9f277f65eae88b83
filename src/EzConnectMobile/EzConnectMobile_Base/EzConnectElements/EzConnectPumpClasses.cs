/*
 * Enumerations for transmitter range, pump configuration, hand-off-auto state, sequence, status,
 * direction and operation, plus positional names for level and pump settings; EnumHelper and
 * SettingItem.StringValue turn these values into display text.
 */
namespace EzConnectMobile_Base
{
    public enum LevelTransmitterEnum
    {
        LT_40 = 0,
        LT_100 = 1,
    }

    public enum PumpConfigurationEnum
    {
        Simplex = 0,
        Duplex = 1,
    }

    public enum PumpHoaEnum
    {
        Off = 0,
        Hand = 1,
        Auto = 2,
    }

    public enum PumpSequenceEnum
    {
        Alternate = 0,
        TwoAndOne = 1,
        OneAndTwo = 2,
    }

    public enum PumpStatusEnum
    {
        Idle = 0,
        Running = 1,
    }

    public enum PumpingDirectionEnum
    {
        Down = 0,
        Up = 1,
    }

    /// <summary>
    /// Members count up from 0 in this order, and StringValue uses SensorUnits as a list index into
    /// the level settings, so reordering changes which item is read.
    /// </summary>
    public enum  LevelSettingsEnum
    {
      SensorUnits = 0,
      LevelTransmitter_MaxLevel,  
      Gauge_OpRange,

      AlarmLevel,
      OverrideLevel,

      StartLevel,
      StopLevel,
    }

    public enum PumpingOperationEnum
    {
        Demand = 0,
        Timed = 1,
    }

    public enum PumpSettingsEnum
    {
       DosingMode = 0,

        PumpConfig,

        PumpDirection,

        PumpSequence,

        TimeDoseOnTime,

        TimeDoseOffTime,

        OverrideTDOnTime,

        OverrideTDOffTime
    }

}
