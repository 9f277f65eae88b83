/*
 * Keeps one shared table of panel settings, seeded with defaults, and serves pump status lists and
 * pump configuration flags drawn from it. The constructor fills EzConnectSettings through Add,
 * then CopySettings snapshots the level and pump settings into CLevelSettings and PumpSettings
 * using each setting's Copy(). IsSimplex, IsDemand and Direction read those snapshots, not the
 * table. They change only when SettingsUpdated runs CopySettings again, which it does before
 * raising StatusChanged. DataUpdated raises DataChanged with the two pump null flags set while its
 * handlers run.
 */
using System;
using System.Collections.Generic;

namespace EzConnectMobile_Base
{
    public class EzConnectStatus
    {
        /// <summary>
        /// Created during type initialization; the constructor is private, so this is the only
        /// instance.
        /// </summary>
        static readonly EzConnectStatus _instance = new EzConnectStatus();

        public static EzConnectStatus Instance
        {
            get { return _instance; }
        }

        public event EventHandler StatusChanged;
        public event EventHandler DataChanged;

        public Settings EzConnectSettings { get; private set; }
        public CLevelSettingsClass CLevelSettings { get; private set; }
        public PumpSettingsClass PumpSettings { get; private set; }

        /// <summary>
        /// True only while DataUpdated is running the DataChanged handlers.
        /// </summary>
        public bool Pump1StatusIsNull { get; private set; }
        public bool Pump2StatusIsNull { get; private set; }

        public List<SettingItem> Pump1Status
        {
            // Builds a new list on every call, ordered status, HOA, run minutes, cycle count,
            // holding whatever GetSetting returns for each id.
            get { return StatusList(SettingIdEnum.Pump1Status, SettingIdEnum.Pump1HOA, SettingIdEnum.Pump1RunMinutes, SettingIdEnum.Pump1CycleCount); }
        }

        public List<SettingItem> Pump2Status
        {
            get { return StatusList(SettingIdEnum.Pump2Status, SettingIdEnum.Pump2HOA, SettingIdEnum.Pump2RunMinutes, SettingIdEnum.Pump2CycleCount); }
        }

        public bool IsSimplex
        {
            // PumpSettingsEnum values serve as positions in the order CopySettings adds the pump
            // settings: Dosing first, then PumpConfig, PumpDirection, PumpSequence and the four
            // dose times.
            get { return Convert.ToInt32(PumpSettings[(int)PumpSettingsEnum.PumpConfig].Value) == (int)PumpConfigurationEnum.Simplex; }
        }

        public bool IsDemand
        {
            get { return Convert.ToInt32(PumpSettings[(int)PumpSettingsEnum.DosingMode].Value) == (int)PumpingOperationEnum.Demand; }
        }

        public PumpingDirectionEnum Direction
        {
            get { return (PumpingDirectionEnum)Convert.ToInt32(PumpSettings[(int)PumpSettingsEnum.PumpDirection].Value); }
        }

        EzConnectStatus()
        {
            EzConnectSettings = new Settings();
            Add(SettingIdEnum.ProductID, SettingTypeEnum.Number, 0);
            Add(SettingIdEnum.SerialNumber, SettingTypeEnum.Number, 0);
            Add(SettingIdEnum.RevisionNbr, SettingTypeEnum.Text, string.Empty);
            Add(SettingIdEnum.CurrentDateTime, SettingTypeEnum.Text, string.Empty);
            Add(SettingIdEnum.CLevelFreq, SettingTypeEnum.Number, 0);
            Add(SettingIdEnum.Pump1Status, SettingTypeEnum.PumpStatus, (int)PumpStatusEnum.Idle);
            Add(SettingIdEnum.Pump2Status, SettingTypeEnum.PumpStatus, (int)PumpStatusEnum.Idle);
            Add(SettingIdEnum.Pump1HOA, SettingTypeEnum.HoaState, (int)PumpHoaEnum.Auto);
            Add(SettingIdEnum.Pump2HOA, SettingTypeEnum.HoaState, (int)PumpHoaEnum.Auto);
            // Run times are hh:mm text, the form CommManager produces from a minute count (125
            // minutes shows as "02:05").
            Add(SettingIdEnum.Pump1RunMinutes, SettingTypeEnum.PumpRunTime, "00:00");
            Add(SettingIdEnum.Pump2RunMinutes, SettingTypeEnum.PumpRunTime, "00:00");
            Add(SettingIdEnum.Pump1CycleCount, SettingTypeEnum.PumpCycleCount, 0);
            Add(SettingIdEnum.Pump2CycleCount, SettingTypeEnum.PumpCycleCount, 0);

            Add(SettingIdEnum.SensorUnits, SettingTypeEnum.SensorUnits, (int)UnitsOfMeasureEnum.Inches);
            Add(SettingIdEnum.MaxLevel, SettingTypeEnum.LevelTransmitter, (int)LevelTransmitterEnum.LT_40);
            // The level defaults descend from operating range to stop level: 40, 30, 25, 20, 10.
            Add(SettingIdEnum.OpRange, SettingTypeEnum.SensorNumber, 40);
            Add(SettingIdEnum.AlarmLevel, SettingTypeEnum.SensorNumber, 30);
            Add(SettingIdEnum.OverrideLevel, SettingTypeEnum.SensorNumber, 25);
            Add(SettingIdEnum.StartLevel, SettingTypeEnum.SensorNumber, 20);
            Add(SettingIdEnum.StopLevel, SettingTypeEnum.SensorNumber, 10);

            Add(SettingIdEnum.Dosing, SettingTypeEnum.PumpingOperation, (int)PumpingOperationEnum.Demand);
            Add(SettingIdEnum.PumpConfig, SettingTypeEnum.PumpConfiguration, (int)PumpConfigurationEnum.Duplex);
            Add(SettingIdEnum.PumpDirection, SettingTypeEnum.PumpingDirection, (int)PumpingDirectionEnum.Down);
            Add(SettingIdEnum.PumpSequence, SettingTypeEnum.PumpSequence, (int)PumpSequenceEnum.Alternate);
            // Dose times are hh:mm:ss text, which CommManager turns into seconds when writing
            // ("01:00:00" becomes 3600).
            Add(SettingIdEnum.TimeDoseOnTime, SettingTypeEnum.PumpRunTimeEdit, "00:01:00");
            Add(SettingIdEnum.TimeDoseOffTime, SettingTypeEnum.PumpRunTimeEdit, "01:00:00");
            Add(SettingIdEnum.OverrideTDOnTime, SettingTypeEnum.PumpRunTimeEdit, "00:01:00");
            Add(SettingIdEnum.OverrideTDOffTime, SettingTypeEnum.PumpRunTimeEdit, "00:30:00");

            // This call must stay last, because CopySettings looks up every level and pump setting
            // added above.
            CopySettings();
        }

        void Add(SettingIdEnum id, SettingTypeEnum type, object value)
        {
            EzConnectSettings.AddSetting(new SettingItem() { SettingId = id, SettingItemType = type, Value = value });
        }

        /// <summary>
        /// Both collections are filled before they are assigned, so readers keep the previous
        /// snapshots until the swap. The id order here fixes each item's index in CLevelSettings
        /// and PumpSettings.
        /// </summary>
        void CopySettings()
        {
            var levels = new CLevelSettingsClass();
            foreach (var id in new[] { SettingIdEnum.SensorUnits, SettingIdEnum.MaxLevel, SettingIdEnum.OpRange, SettingIdEnum.AlarmLevel,
                                       SettingIdEnum.OverrideLevel, SettingIdEnum.StartLevel, SettingIdEnum.StopLevel })
                levels.Add(GetSetting(id).Copy());

            var pumps = new PumpSettingsClass();
            foreach (var id in new[] { SettingIdEnum.Dosing, SettingIdEnum.PumpConfig, SettingIdEnum.PumpDirection, SettingIdEnum.PumpSequence,
                                       SettingIdEnum.TimeDoseOnTime, SettingIdEnum.TimeDoseOffTime, SettingIdEnum.OverrideTDOnTime, SettingIdEnum.OverrideTDOffTime })
                pumps.Add(GetSetting(id).Copy());

            CLevelSettings = levels;
            PumpSettings = pumps;
        }

        List<SettingItem> StatusList(params SettingIdEnum[] ids)
        {
            var list = new List<SettingItem>();
            foreach (var id in ids)
                list.Add(GetSetting(id));
            return list;
        }

        public SettingItem GetSetting(SettingIdEnum id)
        {
            return EzConnectSettings.GetSettingByRegisterEnum(id);
        }

        /// <summary>
        /// In demand mode, start and stop levels get fixed labels, and the override level gets an
        /// empty label on a simplex pump. Every other case, including time-dose mode, falls back to
        /// the Label of a fresh SettingItem that holds only the id. Example: demand, simplex and
        /// OverrideLevel give "".
        /// </summary>
        public string GetModifiedLabel(SettingIdEnum id)
        {
            if (IsDemand)
            {
                switch (id)
                {
                    case SettingIdEnum.StartLevel:
                        return "Start Level";

                    case SettingIdEnum.StopLevel:
                        return "Stop Level";

                    case SettingIdEnum.OverrideLevel:
                        return IsSimplex ? string.Empty : "Override Level";
                }
            }

            return new SettingItem() { SettingId = id }.Label;
        }

        public void PumpDirectionChanged(PumpingDirectionEnum direction)
        {
            // Changes only the snapshot in PumpSettings, not EzConnectSettings. The next
            // CopySettings, run by SettingsUpdated, replaces this change with the table's
            // direction.
            PumpSettings[(int)PumpSettingsEnum.PumpDirection].Value = (int)direction;
        }

        public void SettingsUpdated()
        {
            // Copies first, so StatusChanged handlers already see the refreshed snapshots.
            CopySettings();
            if (StatusChanged != null)
                StatusChanged(this, EventArgs.Empty);
        }

        // The pages rebind their pump lists while the flags are set
        public void DataUpdated()
        {
            // The flags are set before DataChanged is raised and cleared after it, so handlers
            // that run synchronously here see both flags as true.
            Pump1StatusIsNull = Pump2StatusIsNull = true;
            if (DataChanged != null)
                DataChanged(this, EventArgs.Empty);
            Pump1StatusIsNull = Pump2StatusIsNull = false;
        }
    }
}
