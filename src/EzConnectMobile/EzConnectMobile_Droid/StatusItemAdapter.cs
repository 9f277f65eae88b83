/*
 * Turns a list of SettingItem rows into Android list rows, choosing a layout and input handlers by
 * setting type, and records each row's value view in _textViews at the row's position. The list is
 * also read at fixed positions named by LevelSettingsEnum and PumpSettingsEnum, so the limit
 * properties can derive each setpoint's allowed range from its neighbours, the transmitter range,
 * the sensor units and the pumping mode in EzConnectStatus. Those ranges appear in row labels and
 * are enforced through VerifyMinMax when edits are committed, which writes item.Value and reports
 * the change to MainActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Views.InputMethods;

using EzConnectMobile_Base;

namespace EzConnectMobile_Droid
{
    class StatusItemAdapter : BaseAdapter<SettingItem>
    {
        /// <summary>
        /// Lower bound for the stop, start, override and alarm setpoints in the modes where no
        /// neighbouring setpoint bounds them; it always goes through EditValue, so the bound shown
        /// follows the selected sensor units.
        /// </summary>
        const int SensorMinimum = 3;
        List<SettingItem> _items;
        /// <summary>
        /// Value view of each built row, indexed by list position; rows whose layout has no value
        /// view (status header, run time, cycle count and default rows) hold null. GetView pads it
        /// with nulls so any position can be stored, and the FinishEdit methods only run once its
        /// length equals the item count and no slot is null.
        /// </summary>
        List<TextView> _textViews;
        Activity _context;
        /// <summary>
        /// Units in force before a sensor units change: captured when the SensorUnits row is
        /// clicked, before the selection dialog opens, and read by ConvertAllUnits once the row's
        /// text changes to the new units.
        /// </summary>
        UnitsOfMeasureEnum fromUnits;

        public StatusItemAdapter(Activity context, List<SettingItem> items)
        {
            _context = context;
            _items = items;
            // Capacity only; the list starts empty and grows as GetView builds rows.
            _textViews = new List<TextView>(items.Count);
        }

        public override long GetItemId(int position)
        {
            // Row ids are the positions themselves.
            return position;
        }

        double EditValue(object value)
        {
            double doubleValue = Convert.ToDouble(value);

            return EnumHelper.ConvertToUnitsFromInches(doubleValue, (UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value);
        }

        /// <summary>
        /// Formats a limit for a label: one decimal place when the sensor units are TenthsOfInches,
        /// otherwise rounded to a whole number, e.g. 12.46 shows as 12.5 or 12.
        /// </summary>
        string DisplayValue(double value)
        {
            if ((UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value == UnitsOfMeasureEnum.TenthsOfInches)
            {
                return value.ToString("F1");
            }

            return value.ToString("F0");
        }

        public override SettingItem this[int position]
        {
            get { return _items[position]; }
        }

        public override int Count
        {
            get
            {
                if (_items != null)
                {
                    return _items.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns the adapter's own list, not a copy, so changes made through it are seen by
        /// GetView and the limit properties.
        /// </summary>
        public List<SettingItem> Items { get { return _items; } }

        /// <summary>
        /// Gets the operating range.
        /// </summary>
        /// <value>The op range max.</value>
        public double OpRangeMax
        { 
            // Reads the LevelTransmitter_MaxLevel item as a LevelTransmitterEnum and passes it
            // with the sensor units to ParseLevelTransmitterFromEnum; the stop, start and override
            // limits cap each neighbouring setpoint at this value before adding or subtracting
            // one.
            get 
            {
                LevelTransmitterEnum levelTransmitter = (LevelTransmitterEnum)_items[(int)LevelSettingsEnum.LevelTransmitter_MaxLevel].Value;
                return EnumHelper.ParseLevelTransmitterFromEnum(levelTransmitter, (UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value);
                
            }
        }


        /// <summary>
        /// The setpoint limit properties keep the setpoints in strict order, each bound one unit
        /// from its neighbour: pumping Down, stop &lt; start &lt; override, and in the other
        /// direction override &lt; start &lt; stop, with the sensor minimum and the transmitter
        /// range less one at the outer ends. They are recomputed on every read, so they follow the
        /// current item values and EzConnectStatus.
        /// </summary>
        public double StopLevelMax
        {
            get
            {
                double stopLevel;
                if(EzConnectStatus.Instance.Direction == PumpingDirectionEnum.Down)
                {
                    // Stop must stay below start: e.g. start 40 with OpRangeMax 30 is capped to
                    // 30, giving a maximum of 29.
                    stopLevel = Convert.ToDouble(_items[(int)LevelSettingsEnum.StartLevel].Value);
                    if(stopLevel > OpRangeMax)
                    {
                        stopLevel = OpRangeMax;
                    }
                    return stopLevel - 1;
                }
                else
                {
                    // Here stop is the top setpoint, so its ceiling is the transmitter range
                    // converted to the sensor units, less one.
                    double levelTransmitter = EnumHelper.ParseLevelTransmitterFromEnum((LevelTransmitterEnum)_items[(int)LevelSettingsEnum.LevelTransmitter_MaxLevel].Value);
                    return EnumHelper.ConvertToUnitsFromInches(levelTransmitter,(UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value) - 1;
                }
            }
        }

        public double StopLevelMin
        {
            get
            {
                if(EzConnectStatus.Instance.Direction == PumpingDirectionEnum.Down)
                {
                    return EditValue(SensorMinimum);
                }
                else
                {
                    // Stop must stay above start in this direction: start 10 gives a minimum of
                    // 11.
                    double stopLevel = Convert.ToDouble(_items[(int)LevelSettingsEnum.StartLevel].Value);
                    if(stopLevel > OpRangeMax)
                    {
                        stopLevel = OpRangeMax;
                    }
                    return stopLevel + 1;
                }
            }
        }


        public double StartLevelMax
        {
            get
            {
                double startLevel;
                if(EzConnectStatus.Instance.Direction == PumpingDirectionEnum.Down)
                {
                    // In demand simplex mode GetView collapses the override row, so start is
                    // bounded above only by the operating range.
                    if(EzConnectStatus.Instance.IsDemand && EzConnectStatus.Instance.IsSimplex)
                    {
                        return OpRangeMax;
                    }
                    startLevel = Convert.ToDouble(_items[(int)LevelSettingsEnum.OverrideLevel].Value);
                    if(startLevel > OpRangeMax)
                    {
                        startLevel = OpRangeMax;
                    }
                    return startLevel - 1;
                }
                else
                {
                    // When not pumping Down, start stays below stop.
                    double stopLevel = Convert.ToDouble(_items[(int)LevelSettingsEnum.StopLevel].Value);
                    if(stopLevel > OpRangeMax)
                    {
                        stopLevel = OpRangeMax;
                    }
                    return stopLevel - 1;
                }
            }
        }

        public double StartLevelMin
        {
            get
            {
                double startLevel;
                // Pumping Down, start stays above stop; otherwise above override, unless demand
                // simplex mode collapses the override row and the sensor minimum applies.
                if(EzConnectStatus.Instance.Direction == PumpingDirectionEnum.Down)
                {
                    startLevel = Convert.ToDouble(_items[(int)LevelSettingsEnum.StopLevel].Value);
                }
                else
                {
                    if(EzConnectStatus.Instance.IsDemand && EzConnectStatus.Instance.IsSimplex)
                    {
                        return EditValue(SensorMinimum);
                    }
                    startLevel = Convert.ToDouble(_items[(int)LevelSettingsEnum.OverrideLevel].Value);
                }
                // Whichever neighbour was read is capped at OpRangeMax before adding one; e.g.
                // stop 5 gives a minimum of 6.
                if(startLevel > OpRangeMax)
                {
                    startLevel = OpRangeMax;
                }
                return startLevel + 1;
            }
        }

        public double OverrideLevelMax
        {
            get
            {
                // Pumping Down, override is the top setpoint, bounded by the transmitter range
                // less one; otherwise it stays below start.
                if(EzConnectStatus.Instance.Direction == PumpingDirectionEnum.Down)
                {
                    double overrideLevel = EnumHelper.ParseLevelTransmitterFromEnum((LevelTransmitterEnum)_items[(int)LevelSettingsEnum.LevelTransmitter_MaxLevel].Value);
                    return EnumHelper.ConvertToUnitsFromInches(overrideLevel,(UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value) - 1;
                }
                else
                {
                    double overrideLevel = Convert.ToDouble(_items[(int)LevelSettingsEnum.StartLevel].Value);
                    if(overrideLevel > OpRangeMax)
                    {
                        overrideLevel = OpRangeMax;
                    }
                    return overrideLevel - 1;
                }
            }
        }

        public double OverrideLevelMin
        {
            get
            {
                // Pumping Down, override stays above start; otherwise only the sensor minimum
                // bounds it from below.
                if(EzConnectStatus.Instance.Direction == PumpingDirectionEnum.Down)
                {
                    double overrideLevel = Convert.ToDouble(_items[(int)LevelSettingsEnum.StartLevel].Value);
                    if(overrideLevel > OpRangeMax)
                    {
                        overrideLevel = OpRangeMax;
                    }
                    return overrideLevel + 1;
                }
                else
                {
                    return EditValue(SensorMinimum);
                }
            }
        }

        public double AlarmLevelMax
        {
            get
            {
                // Alarm is bounded by the full transmitter range with no offset, and does not
                // depend on the other setpoints or on the pumping direction.
                double alarmLevel = EnumHelper.ParseLevelTransmitterFromEnum((LevelTransmitterEnum)_items[(int)LevelSettingsEnum.LevelTransmitter_MaxLevel].Value);
                return EnumHelper.ConvertToUnitsFromInches(alarmLevel, (UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value);
            }
        }

        public double AlarmLevelMin
        {
            get
            {
                return EditValue(SensorMinimum);
            }
        }

        /// <summary>
        /// Builds a new row on every call without reusing convertView, so each call also attaches
        /// fresh event handlers to the new views. The first switch picks layout and handlers by
        /// SettingItemType and sets textView to the row's value view, if it has one; the second
        /// adjusts the label and visibility by SettingId; the value view is then stored in
        /// _textViews[position].
        /// </summary>
        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            View view;
            var item = _items[position];
            TextView textView = null;
            // Read once here; these flags decide which rows are collapsed below.
            bool demand = EzConnectStatus.Instance.IsDemand;
            bool simplex = EzConnectStatus.Instance.IsSimplex;
            
            switch (item.SettingItemType)
            {
                case SettingTypeEnum.PumpStatus:
                    view = _context.LayoutInflater.Inflate(Resource.Layout.HeaderItem, null);
                    view.FindViewById<TextView>(Resource.Id.statusItemValue).Text = item.StringValue;
                    break;
                case SettingTypeEnum.PumpRunTimeEdit:
                    // Shared by the KeyPress and BeforeTextChanged handlers: KeyPress stores an
                    // accepted digit here and BeforeTextChanged writes it into the text, with -1
                    // meaning no digit is pending.
                    int value = -1;
                    view = _context.LayoutInflater.Inflate(Resource.Layout.StatusItemNumber, null);
                    EditText numberField = view.FindViewById<EditText>(Resource.Id.statusItemNumberTextField);
                    // Run times are held to nine characters; the handlers below treat indexes 2
                    // and 5 as separators, as in the 00:00:00 text checked by
                    // RunTimeField_Changed_process.
                    numberField.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(9) });
                    numberField.Text = item.StringValue;
                    textView = numberField;
                    numberField.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
                    {
                        // Because && binds tighter than ||, this fires on an Enter key event or on
                        // the Done action.
                        if (e.Event != null && e.Event.KeyCode == Keycode.Enter || e.ActionId == ImeAction.Done) // Respond to Enter or Done
                        {
                            RunTimeField_Changed(numberField, item, position);
                        }
                    };

                    numberField.KeyPress += (object sender, View.KeyEventArgs e) =>
                    {
                        int selectionStart = numberField.SelectionStart;
                        // Cursor positions 8 and beyond take no digit.
                        if(selectionStart >= 8)
                        {
                            return;
                        }

                        // Digits typed at index 2 or 5 land one place later (see
                        // BeforeTextChanged), so indexes 2, 3, 5 and 6 all map onto the first
                        // digit of the second and third pairs and are limited to 0-5; every other
                        // position takes 0-9.
                        int maxValue = 9;
                        if(selectionStart == 2 || selectionStart == 5)
                        {
                            maxValue = 5;
                        }
                        if(selectionStart == 3 || selectionStart == 6)
                        {
                            maxValue = 5;
                        }
                        // Non-digit keys give a number outside 0-9 and are rejected, leaving value
                        // at -1; only an accepted digit sets e.Handled to false.
                        value = e.KeyCode - Keycode.Num0;

                        if(value >= 0 && value <= maxValue)
                        {
                            e.Handled = false;
                        }
                        else
                        {
                            value = -1;
                        }

                    };

                    numberField.BeforeTextChanged += (object sender, TextChangedEventArgs e) =>
                    {
                        // Runs only when KeyPress left a digit pending, and overwrites the
                        // character at the cursor instead of inserting. Example: text 01:23:45,
                        // cursor at 2, digit 4: the index moves to 3, giving 01: + 4 + 3:45 =
                        // 01:43:45 with the cursor then at 4.
                        if(value >= 0)
                        {
                            try
                            {
                                int selectionIndex = numberField.SelectionStart;
                                // Past the last digit the write wraps to the first character.
                                if(selectionIndex > 7)
                                {
                                    selectionIndex = 0;
                                }
                                if(selectionIndex == 2 || selectionIndex == 5)
                                {
                                    selectionIndex++;
                                }

                                string before = numberField.Text.Substring(0, selectionIndex);
                                string after = numberField.Text.Substring(selectionIndex + 1);

                                string modifiedString = before + value.ToString() + after;

                                // Cleared before the Text assignment, which raises
                                // BeforeTextChanged again; with -1 that nested call does nothing
                                // instead of splicing a second time.
                                value = -1;
                                numberField.Text = modifiedString;
                                // Keeps whichever view is stored for this position, possibly one
                                // from a later GetView call, showing the same text.
                                if(_textViews.Count > position)
                                {
                                    _textViews[position].Text = modifiedString;
                                }
                                numberField.SetSelection(selectionIndex + 1);
                            }
                            catch(Exception)
                            {
                                // If the splice fails, e.g. the text is too short for the cursor
                                // index, the stored value is put back.
                                numberField.Text = item.StringValue;
                            }
                        }
                    };
                    break;
                case SettingTypeEnum.PumpRunTime:
                    view = _context.LayoutInflater.Inflate(Resource.Layout.StatusItem, null);
                    view.FindViewById<TextView>(Resource.Id.statusItemValue).Text = item.StringValue;
                    // The row itself is not editable; a long press opens a ConfirmationDialog for
                    // this item.
                    view.LongClick += (sender, e) =>
                    {
                        FragmentTransaction ft = _context.FragmentManager.BeginTransaction();
                        ConfirmationDialog newFragment = new ConfirmationDialog("Erase Pump Run Time","This will permanently erase the pump's runtime. Are you sure you want to erase it?",item);
                        newFragment.Show(ft, "Erase_Pump_Runtime");
                    };
                    break;
                case SettingTypeEnum.PumpCycleCount:
                    view = _context.LayoutInflater.Inflate(Resource.Layout.StatusItem, null);
                    view.FindViewById<TextView>(Resource.Id.statusItemValue).Text = item.StringValue;
                    view.LongClick += (sender, e) =>
                    {
                        FragmentTransaction ft = _context.FragmentManager.BeginTransaction();
                        ConfirmationDialog newFragment = new ConfirmationDialog("Erase Pump Cycle Count","This will permanently erase the pump's cycle count. Are you sure you want to erase it?",item);
                        newFragment.Show(ft, "Erase_Pump_Cycle_Count");
                    };
                    break;

                case SettingTypeEnum.HoaState:
                    {
                        view = _context.LayoutInflater.Inflate(Resource.Layout.StatusItemOffHandAuto, null);
                        textView = view.FindViewById<TextView>(Resource.Id.statusItemValue);
                        textView.Text = item.StringValue;
                        textView.SetTextColor(Color.White);
                        // The item's value, as an integer, indexes MainActivity.bgColorArray, so
                        // it must lie within that array's bounds.
                        int state = Convert.ToInt32(item.Value);
                        textView.SetBackgroundColor(MainActivity.bgColorArray[state]);
                        
                        view.LongClick += (object sender, View.LongClickEventArgs e) =>
                        {
                            FragmentTransaction ft = _context.FragmentManager.BeginTransaction();
                            // The dialog receives this value view and the item.
                            SelectionDialogFragement newFragment = new SelectionDialogFragement(textView, item);
                            newFragment.Show(ft, "dialog_fragment");

                        };
                    }
                    break;
                case SettingTypeEnum.PumpingOperation:
                case SettingTypeEnum.PumpConfiguration:
                case SettingTypeEnum.PumpingDirection:
                case SettingTypeEnum.PumpSequence:
                case SettingTypeEnum.SensorUnits:
                case SettingTypeEnum.LevelTransmitter:
                    view = _context.LayoutInflater.Inflate(Resource.Layout.StatusItem, null);
                    textView = view.FindViewById<TextView>(Resource.Id.statusItemValue);
                    textView.Text = item.StringValue;
                    // A click first commits pending text edits, the level fields for SensorUnits
                    // and LevelTransmitter and the pump time fields otherwise, so they are clamped
                    // before a selection is made; for SensorUnits it also records the current
                    // units in fromUnits before the dialog opens.
                    view.Click += (object sender, EventArgs e) =>
                    {
                        if(item.SettingItemType == SettingTypeEnum.SensorUnits || item.SettingItemType == SettingTypeEnum.LevelTransmitter)
                        {
                            FinishEditLevelSettings();
                        }
                        else
                        {
                            FinishEditPumpSettings();
                        }
                        FragmentTransaction ft = _context.FragmentManager.BeginTransaction();
                        SelectionDialogFragement newFragment = new SelectionDialogFragement(textView, item);
                        if(item.SettingItemType == SettingTypeEnum.SensorUnits)
                        {
                            fromUnits = (UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value;
                        }
                        newFragment.Show(ft, "dialog_fragment");
                    };
                    // The level transmitter item's Units is set to the sensor units each time this
                    // row is built; a text change on the units row then converts every level
                    // value, while any other selection re-clamps all rows through UpdateAllViews.
                    if(item.SettingItemType == SettingTypeEnum.SensorUnits)
                    {
                        _items[(int)LevelSettingsEnum.LevelTransmitter_MaxLevel].Units = (UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value;
                        textView.AfterTextChanged += textView_AfterTextChangedSensorUnits;
                    }
                    else
                    {
                        textView.AfterTextChanged += textView_AfterTextChanged;
                    }
                    break;
                case SettingTypeEnum.SensorNumber:
                    view = _context.LayoutInflater.Inflate(Resource.Layout.StatusItemNumber, null);
                    numberField = view.FindViewById<EditText>(Resource.Id.statusItemNumberTextField);
                    numberField.InputType = Android.Text.InputTypes.ClassNumber;
                    // Decimal entry is allowed only in TenthsOfInches, matching the one-decimal
                    // format used by VerifyMinMax.
                    if((UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value == UnitsOfMeasureEnum.TenthsOfInches)
                    {
                        numberField.InputType |= Android.Text.InputTypes.NumberFlagDecimal;
                        numberField.Text = item.StringValue;
                    }
                    else
                    {
                        numberField.Text = item.StringValue;
                    }
                    textView = numberField;
                    numberField.SetSelectAllOnFocus(true);
                    numberField.Tag = 0;

                    numberField.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
                    {
                        if (e.Event != null && e.Event.KeyCode == Keycode.Enter || e.ActionId == ImeAction.Done) // Respond to Enter or Done
                        {
                            // Commits this field and all level fields, then UpdateAllViews
                            // re-clamps every built row against the updated limits.
                            NumberField_Changed(numberField, item, position);
                            UpdateAllViews();
                        }
                    };
                    break;
                default:
                    view = _context.LayoutInflater.Inflate(Resource.Layout.StatusItem, null);
                    view.FindViewById<TextView>(Resource.Id.statusItemValue).Text = item.StringValue;
                    break;
            }

            // Every layout must contain statusItemLabel; the item's label is the default, and
            // range settings replace it with their current allowed range.
            TextView tv = view.FindViewById<TextView>(Resource.Id.statusItemLabel);
            tv.Text = item.Label;
            switch (item.SettingId)
            {
                // 0 - x
                case SettingIdEnum.OpRange:
                    {
                        // Example: OpRangeMax 120 in whole units gives Gauge Range (0 - 120).
                        tv.Text = "Gauge Range (0 - " + DisplayValue(OpRangeMax) + ")";
                    }
                    break;

                case SettingIdEnum.StopLevel:
                    {
                        tv.Text = EzConnectStatus.Instance.GetModifiedLabel(item.SettingId);
                        tv.Text += " Setpoint (" + DisplayValue(StopLevelMin) + " - " + DisplayValue(StopLevelMax) + ")";
                    }
                    break;

                // StartLevel - x
                case SettingIdEnum.StartLevel:
                    {
                        tv.Text = EzConnectStatus.Instance.GetModifiedLabel(item.SettingId);
                        tv.Text += " Setpoint (" + DisplayValue(StartLevelMin) + " - " + DisplayValue(StartLevelMax) + ")";
                    }
                    break;

                // MaxRuntime - xxx
                case SettingIdEnum.OverrideLevel:
                    {
                        tv.Text = EzConnectStatus.Instance.GetModifiedLabel(item.SettingId);
                        // Demand + Simplex
                        if(demand && simplex)
                        {
                            // In demand simplex mode the override row is collapsed to zero height
                            // rather than removed, so the list positions stay unchanged.
                            tv.LayoutParameters.Height = 0;
                            textView.LayoutParameters.Height = 0;
                        }
                        else
                        {
                            tv.Text += " Setpoint";
                            tv.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                            textView.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                        }
                        tv.Text += " (" + DisplayValue(OverrideLevelMin) + " - " + DisplayValue(OverrideLevelMax) + ")";
                    }
                    break;

                case SettingIdEnum.AlarmLevel:
                    tv.Text = "Alarm Setpoint (" + DisplayValue(AlarmLevelMin) + " - " + DisplayValue(AlarmLevelMax) + ")";
                    break;

                case SettingIdEnum.PumpSequence:
                    {
                        // Collapsed in simplex mode, shown at wrap-content height otherwise.
                        if(simplex)
                        {
                            tv.LayoutParameters.Height = 0;
                            textView.LayoutParameters.Height = 0;
                        }
                        else
                        {
                            tv.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                            textView.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                        }
                    }
                    break;

                case SettingIdEnum.TimeDoseOnTime:
                case SettingIdEnum.TimeDoseOffTime:
                case SettingIdEnum.OverrideTDOnTime:
                case SettingIdEnum.OverrideTDOffTime:
                    // Both Demand and Simplex
                    if(demand)
                    {
                        tv.LayoutParameters.Height = 0;
                        if(textView != null)
                        {
                            textView.LayoutParameters.Height = 0;
                        }
                    }
                    else
                    {
                        tv.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                        if(textView != null)
                        {
                            textView.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                        }
                    }
                    break;
            }
            // Pads with nulls so the row can be stored at its position even when rows are built
            // out of order.
            while (_textViews.Count <= position)
            {
                _textViews.Add(null);
            }
            _textViews[position] = textView;

            // Label and value text size is set here for every row, overriding the layout.
            tv.TextSize = 18f;
            if(textView != null)
            {
                textView.TextSize = 18f;
            }

            return view;
        }

        /// <summary>
        /// Commits each time-dose field from TimeDoseOnTime through OverrideTDOffTime; those
        /// positions must hold EditText views, and nothing happens until every row has been built
        /// with a value view.
        /// </summary>
        public void FinishEditPumpSettings()
        {
            if (_textViews.Count == _items.Count && !_textViews.Contains(null))
            { 
                for(int i = (int)PumpSettingsEnum.TimeDoseOnTime; i <= (int)PumpSettingsEnum.OverrideTDOffTime; i++)
                {
                    RunTimeField_Changed_process((EditText)_textViews[i],_items[i],i);
                }
            }
        }

        /// <summary>
        /// Commits every level field from Gauge_OpRange through StopLevel in enum order; each
        /// commit can move the limits of the fields processed after it, since the limits read the
        /// stored values.
        /// </summary>
        public void FinishEditLevelSettings()
        {
            if (_textViews.Count == _items.Count && !_textViews.Contains(null))
            { 
                for(int i = (int)LevelSettingsEnum.Gauge_OpRange; i <= (int)LevelSettingsEnum.StopLevel; i++)
                {
                    NumberField_Changed_Process((EditText)_textViews[i], _items[i], i);
                }
            }
        }

        /// <summary>
        /// Hides the keyboard if a view has focus, commits this field, then commits all level
        /// fields again, since the new value shifts its neighbours' ranges.
        /// </summary>
        void NumberField_Changed(EditText numberField, SettingItem item, int position)
        {
            InputMethodManager imm = (InputMethodManager)_context.GetSystemService(Context.InputMethodService);
            View view = _context.CurrentFocus;
            if (view != null)
            {
                imm.HideSoftInputFromWindow(view.WindowToken, 0);
            }
            NumberField_Changed_Process(numberField,_items[position],position);
            FinishEditLevelSettings();
        }

        /// <summary>
        /// Clamps and formats the text through VerifyView and stores it only when it differs from
        /// item.StringValue; e.g. an alarm entry of 250 against a range of 3 to 100 becomes 100, is
        /// written to the item and the field, and marks the settings changed.
        /// </summary>
        void NumberField_Changed_Process(EditText numberField, SettingItem item, int position)
        {
            string changedText = numberField.Text;
            VerifyView(ref changedText,item);
            if(changedText.CompareTo(item.StringValue) != 0)
            {
                item.Value = numberField.Text = changedText;
                if(_textViews.Count > position)
                {
                    _textViews[position].Text = numberField.Text;
                }
                MainActivity.currentMainActivity.SettingsChanged(true);
            }
        }

        /// <summary>
        /// Hides the keyboard and commits all time-dose fields together through
        /// FinishEditPumpSettings.
        /// </summary>
        void RunTimeField_Changed(EditText numberField, SettingItem item, int position)
        {
            InputMethodManager imm = (InputMethodManager)_context.GetSystemService(Context.InputMethodService);
            View view = _context.CurrentFocus;
            if (view != null)
            {
                imm.HideSoftInputFromWindow(view.WindowToken, 0);
            }
            FinishEditPumpSettings();
        }

        void RunTimeField_Changed_process(EditText numberField, SettingItem item, int position)
        {
            string changedText = numberField.Text;
            // An all-zero time is refused: the field goes back to the stored value and nothing is
            // saved.
            if(changedText == "00:00:00")
            {
                numberField.Text = item.StringValue;
                if(_textViews.Count > position)
                {
                    _textViews[position].Text = numberField.Text;
                }
                return;
            }
            
            // Other text is stored as typed, with no range check, and the settings are marked
            // changed.
            if(changedText.CompareTo(item.StringValue) != 0)
            {
                item.Value = numberField.Text;
                MainActivity.currentMainActivity.SettingsChanged(true);
            }
        }

        /// <summary>
        /// Since the limits depend on the other items and on EzConnectStatus, any other selection
        /// change re-clamps every built row.
        /// </summary>
        void textView_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            UpdateAllViews();
        }

        /// <summary>
        /// Runs after the units row shows the new units: sets the transmitter item's Units to them,
        /// then converts all level values from fromUnits.
        /// </summary>
        void textView_AfterTextChangedSensorUnits(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            _items[(int)LevelSettingsEnum.LevelTransmitter_MaxLevel].Units = (UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value;
            ConvertAllUnits(_items[(int)LevelSettingsEnum.LevelTransmitter_MaxLevel].Units);
        }

        /// <summary>
        /// Writes back only rows whose value had to be clamped; an in-range value that would merely
        /// be reformatted, e.g. 7 shown as 7.0, is left as typed.
        /// </summary>
        public void UpdateAllViews()
        {
            for(int i = 0; i < _items.Count && i < _textViews.Count; ++i)
            {
                if(_textViews[i] != null)
                {
                    string changedText = _textViews[i].Text;
                    if(VerifyView(ref changedText,_items[i]))
                    {
                        _items[i].Value = _textViews[i].Text = changedText;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the text was clamped; setting ids without a range leave the text
        /// untouched and return false.
        /// </summary>
        bool VerifyView(ref string changedText, SettingItem item)
        {
            bool updated = false;

            switch(item.SettingId)
            {
                case SettingIdEnum.OpRange:
                    {
                        updated = VerifyMinMax(ref changedText, 0, OpRangeMax);
                    }
                    break;

                case SettingIdEnum.StopLevel:
                    {
                        updated = VerifyMinMax(ref changedText, StopLevelMin, StopLevelMax);
                    }
                    break;

                case SettingIdEnum.StartLevel:
                    {
                        updated = VerifyMinMax(ref changedText, this.StartLevelMin, this.StartLevelMax);
                    }
                    break;

                case SettingIdEnum.OverrideLevel: 
                    {
                        updated = VerifyMinMax(ref changedText, OverrideLevelMin, OverrideLevelMax);
                    }
                    break;

                case SettingIdEnum.AlarmLevel:
                    updated = VerifyMinMax(ref changedText,AlarmLevelMin,AlarmLevelMax);
                    break;
            }

            return updated;
        }


        /// <summary>
        /// Clamps a typed number into min to max and rewrites changedText in the units' format. If
        /// min exceeds max, which the limit properties allow when neighbours are too close, both
        /// checks fire and max wins: value 10 with min 11 and max 9 gives 9. In-range values are
        /// only reformatted and return false.
        /// </summary>
        bool VerifyMinMax(ref string changedText, double min, double max)
        {
            string format = "F0";
            UnitsOfMeasureEnum unit = (UnitsOfMeasureEnum)_items[(int)LevelSettingsEnum.SensorUnits].Value;
            if(unit == UnitsOfMeasureEnum.TenthsOfInches)
            {
                format = "F1";
            }

            // Check min and max values
            bool updated = false;  
            // A cleared or non-numeric field counts as 0, then is held within min and max
            double value;
            Double.TryParse(changedText, out value);
            if(value < min)
            {
                changedText = min.ToString(format);
                updated = true;
            }

            if(value > max)
            {
                changedText = max.ToString(format);
                updated = true;
            }
            
            if(!updated)
            {
                changedText = value.ToString(format);
            }

            return updated;
        }

        void ConvertAllUnits(UnitsOfMeasureEnum toUnits)
        {
            // Walks from Gauge_OpRange to the end of the list, converting each text from fromUnits
            // to toUnits; only results that EnumHelper.ConvertUnits reports as converted are
            // stored in the item and shown.
            for(int i = (int)LevelSettingsEnum.Gauge_OpRange; i < _items.Count; ++i)
            {
                // A row not shown yet converts its setting's value
                TextView textView = i < _textViews.Count ? _textViews[i] : null;
                string changedText = textView != null ? textView.Text : _items[i].StringValue;
                if(EnumHelper.ConvertUnits(ref changedText, fromUnits, toUnits))
                {
                    _items[i].Value = changedText;
                    if(textView != null)
                    {
                        textView.Text = changedText;
                    }
                }
            }
        }
    }
}
