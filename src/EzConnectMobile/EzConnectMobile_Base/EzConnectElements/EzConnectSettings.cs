/*
 * Models one device setting and a keyed collection of them. A SettingItem pairs an id, an untyped
 * value, a display type and units. Its Label is picked from the id, and its StringValue formats
 * the value by display type, using EnumHelper for enum text. Settings keeps at most one item per
 * id in a dictionary, replacing on re-add, and offers lookup by id or a freshly built list of all
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EzConnectMobile_Base
{
    public class SettingItem
    {
        public SettingIdEnum SettingId { get; set; }
        /// <summary>
        /// StringValue casts or converts this by SettingItemType, so the stored type must suit that
        /// choice.
        /// </summary>
        public object Value { get; set; }
        public SettingTypeEnum SettingItemType { get; set; }
        /// <summary>
        /// Used only when formatting LevelTransmitter values in StringValue.
        /// </summary>
        public UnitsOfMeasureEnum Units { get; set; }

        /// <summary>
        /// Ids not listed get an empty string. Both pumps share "HOA State", "Run Time (hh:mm)" and
        /// "Cycle Count", and each pump's status and driver ids share one caption.
        /// </summary>
        public string Label
        {
            get
            {
              
                switch (SettingId)
                {
                    case SettingIdEnum.SensorUnits:
                        return "Level Units";

                    case SettingIdEnum.PumpDirection:
                        return "Pumping Direction";

                    case SettingIdEnum.MaxLevel:
                        return "Level Transducer Range";

                    case SettingIdEnum.OpRange:
                        return "Gauge Range";

                    case SettingIdEnum.AlarmLevel:
                        return "Alarm Setpoint";

                    case SettingIdEnum.OverrideLevel:
                        return "Timer Override";

                    case SettingIdEnum.StartLevel:
                        return "Timer Enable";

                    case SettingIdEnum.StopLevel:
                        return "Redundant Off";

                    case SettingIdEnum.Dosing:
                        return "Pumping Operation";

                    case SettingIdEnum.PumpConfig:
                        return "Pump Configuration";

                    case SettingIdEnum.PumpSequence:
                        return "Pumping Sequence";

                    case SettingIdEnum.TimeDoseOnTime:
                        return "Timed Dose On Interval";

                    case SettingIdEnum.TimeDoseOffTime:
                        return "Timed Dose Off Interval";

                    case SettingIdEnum.OverrideTDOnTime:
                        return "Timed Dose Override On Interval";

                    case SettingIdEnum.OverrideTDOffTime:
                        return "Timed Dose Override Off Interval";

                    case SettingIdEnum.Pump2Status:
                    case SettingIdEnum.Pump2Driver:
                        return "Pump 2";

                    case SettingIdEnum.Pump2HOA:
                        return "HOA State";

                    case SettingIdEnum.Pump2RunMinutes:
                        return "Run Time (hh:mm)";

                    case SettingIdEnum.Pump2CycleCount:
                        return "Cycle Count";

                    case SettingIdEnum.Pump1Status:
                    case SettingIdEnum.Pump1Driver:
                        return "Pump 1";

                    case SettingIdEnum.Pump1HOA:
                        return "HOA State";

                    case SettingIdEnum.Pump1RunMinutes:
                        return "Run Time (hh:mm)";

                    case SettingIdEnum.Pump1CycleCount:
                        return "Cycle Count";
                }

                return string.Empty;
            }
        }

        public String StringValue
        {
            get
            {
                // Any exception during conversion, such as an invalid cast or a null Value
                // reaching ToString, is caught and yields an empty string.
                try
                {
                    switch (SettingItemType)
                    {
                        // Text is shown like pump status. Convert.ToInt32 turns Value into a
                        // number: 0 gives IDLE and anything else RUNNING, and a null Value
                        // converts to 0, so it shows IDLE.
                        case SettingTypeEnum.PumpStatus:
                        case SettingTypeEnum.Text:
                            return Convert.ToInt32(Value) == 0 ?
                                    EnumHelper.ParsePumpStatusStringFromEnum(PumpStatusEnum.Idle) :
                                    EnumHelper.ParsePumpStatusStringFromEnum(PumpStatusEnum.Running);

                        case SettingTypeEnum.HoaState:
                            // 0 is OFF, 1 is HAND and any other number is AUTO, matching the
                            // PumpHoaEnum values.
                            return Convert.ToInt32(Value) == 0 ?
                                EnumHelper.ParsePumpHoaStringFromEnum(PumpHoaEnum.Off) :
                                Convert.ToInt32(Value) == 1 ?
                                    EnumHelper.ParsePumpHoaStringFromEnum(PumpHoaEnum.Hand) :
                                    EnumHelper.ParsePumpHoaStringFromEnum(PumpHoaEnum.Auto);

                        case SettingTypeEnum.SensorNumber:
                            // Precision follows the shared sensor-units item in
                            // EzConnectStatus.Instance.CLevelSettings, not this item's Units. With
                            // TenthsOfInches, 12.34 shows as "12.3"; otherwise it shows as
                            // "12.34".
                            if ((UnitsOfMeasureEnum)EzConnectStatus.Instance.CLevelSettings[(int)LevelSettingsEnum.SensorUnits].Value == UnitsOfMeasureEnum.TenthsOfInches)
                            {
                                return Convert.ToDouble(Value).ToString("F1");
                            }
                            else
                            {
                                return Convert.ToDouble(Value).ToString();
                            }

                        case SettingTypeEnum.Number:
                        case SettingTypeEnum.PumpCycleCount:
                            return Convert.ToDouble(Value).ToString();

                       case SettingTypeEnum.SensorUnits:
                            return EnumHelper.ParseUnitOfMeasureStringFromEnum((UnitsOfMeasureEnum)Value);

                        case SettingTypeEnum.PumpConfiguration:
                            return ((PumpConfigurationEnum)Value).ToString();

                        case SettingTypeEnum.PumpingDirection:
                            return ((PumpingDirectionEnum)Value).ToString();

                        case SettingTypeEnum.PumpingOperation:
                            // Gives "Demand Dose" or "Timed Dose".
                            return ((PumpingOperationEnum)Value).ToString() + " Dose";

                        case SettingTypeEnum.PumpSequence:
                            return EnumHelper.ParsePumpSequenceStringFromEnum((PumpSequenceEnum)Value);

                        case SettingTypeEnum.PumpRunTime:
                        case SettingTypeEnum.PumpRunTimeEdit:
                            return Value.ToString();

                        case SettingTypeEnum.LevelTransmitter:
                            // For example, LT_100 with Units of Centimeters shows "254".
                            return EnumHelper.ParseLevelTransmitterStringFromEnum((LevelTransmitterEnum)Value, Units);
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
                // Setting types without a case above display as an empty string.
                return String.Empty;
            }
        }

        /// <summary>
        /// Shallow copy: the new item holds the same Value reference as the original.
        /// </summary>
        public SettingItem Copy()
        {
            return new SettingItem()
            {
                SettingId = this.SettingId,
                Value = this.Value,
                SettingItemType = this.SettingItemType,
                Units = this.Units,
            };
        }
    }

    public class Settings
    {
        /// <summary>
        /// Builds a new list on every read. Adding to or removing from it leaves the dictionary
        /// unchanged, but its items are the stored objects themselves.
        /// </summary>
        public List<SettingItem> SettingsList
        {
            get
            {
                return _dictionary.Select(s => s.Value).ToList();
            }
        }

        public SettingItem GetSettingByRegisterEnum(SettingIdEnum register)
        {
            // A missing id returns null rather than throwing.
            if (!_dictionary.ContainsKey(register)) return null;

            return _dictionary[register];
        }

        public void AddSetting(SettingItem settingItem)
        {
            // A repeated id replaces the earlier item, so each id keeps the last item added. A
            // null item throws when its SettingId is read.
            if (_dictionary.ContainsKey(settingItem.SettingId))
            {
                _dictionary[settingItem.SettingId] = settingItem;
            }
            else
            {
                _dictionary.Add(settingItem.SettingId, settingItem);
            }
        }

        /// <summary>
        /// Each key is expected to equal its item's SettingId; code using this field directly must
        /// keep that pairing.
        /// </summary>
        protected internal Dictionary<SettingIdEnum, SettingItem> _dictionary = new Dictionary<SettingIdEnum, SettingItem>();
    }
}
