/*
 * Shows a pick-one list for a single setting row and writes the chosen index back to the
 * SettingItem and its TextView. OnCreateDialog calls SetDialogType, which chooses the title and
 * choice strings from the item's type. A tap then either asks for confirmation (Hand for HOA) or
 * applies the choice at once. HOA changes are queued on CommManager for writing. Other types
 * signal MainActivity that settings changed, and pumping direction also advances the tab.
 */
using System;
using System.Text;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using EzConnectMobile_Base;

namespace EzConnectMobile_Droid
{
    public class SelectionDialogFragement : DialogFragment
    {
        TextView _textView;
        SettingItem _item;
        string _title;
        string[] _selectionArray;

        /// <summary>
        /// When built through this constructor, _textView and _item stay null. OnCreate then
        /// dismisses the dialog before OnCreateDialog can use them.
        /// </summary>
        public SelectionDialogFragement()
        {
        }

        public SelectionDialogFragement(TextView textView, SettingItem item)
        {
            _textView = textView;
            _item = item;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Rebuilt by the system without the row it edits: nothing to select for
            if (_item == null)
            {
                ShowsDialog = false;
                Dismiss();
            }
        }

        /// <summary>
        /// A type with no case here leaves _title and _selectionArray unset.
        /// </summary>
        private void SetDialogType()
        {
            switch (_item.SettingItemType)
            {
                case SettingTypeEnum.HoaState:
                    _title = Resources.GetString(Resource.String.hoa_state_select);
                    _selectionArray = Resources.GetStringArray(Resource.Array.hoa_state_array);
                    break;
                case SettingTypeEnum.PumpingOperation:
                    _title = Resources.GetString(Resource.String.pump_operation_select);
                    _selectionArray = Resources.GetStringArray(Resource.Array.pump_operation);
                    break;
                case SettingTypeEnum.PumpingDirection:
                    _title = Resources.GetString(Resource.String.pump_direction_select);
                    _selectionArray = Resources.GetStringArray(Resource.Array.pump_direction);
                    break;
                case SettingTypeEnum.PumpConfiguration:
                    _title = Resources.GetString(Resource.String.pump_configuration_select);
                    _selectionArray = Resources.GetStringArray(Resource.Array.pump_configuration);
                    break;
                case SettingTypeEnum.PumpSequence:
                    _title = Resources.GetString(Resource.String.pump_sequence_select);
                    _selectionArray = Resources.GetStringArray(Resource.Array.pump_sequence);
                    break;
                case SettingTypeEnum.SensorUnits:
                    _title = Resources.GetString(Resource.String.units_of_measure_select);
                    _selectionArray = Resources.GetStringArray(Resource.Array.units_of_measure);
                    break;
                case SettingTypeEnum.LevelTransmitter:
                    _title = Resources.GetString(Resource.String.level_transmitter_select);
                    _selectionArray = Resources.GetStringArray(Resource.Array.level_transmitter);

                    // The first two transmitter choices are stored in inches and converted in
                    // place to the item's units. The array is reloaded each time the dialog is
                    // built.
                    EnumHelper.ConvertUnits(ref _selectionArray[0], UnitsOfMeasureEnum.Inches, _item.Units);
                    EnumHelper.ConvertUnits(ref _selectionArray[1], UnitsOfMeasureEnum.Inches, _item.Units);
                    break;
            }
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            SetDialogType();
            var builder = new AlertDialog.Builder(Activity)
                .SetTitle(_title)
                .SetNegativeButton("Cancel", (o, e) => { })
                .SetItems(_selectionArray, (o, e) =>
                {
                    // e.Which is both the list index and the value stored in the item, so the
                    // order of each string array decides which enum value a choice means. Choosing
                    // Hand always asks for confirmation, even when Hand is already shown.
                    if (_item.SettingItemType == SettingTypeEnum.HoaState && e.Which == (int)PumpHoaEnum.Hand)
                    {
						var builder2 = new AlertDialog.Builder(Activity)
							.SetTitle("Hand HOA State")
							.SetMessage("Are you sure you want to turn the pump on continuously?")
							.SetNegativeButton("No", (o2, e2) => { })
							.SetPositiveButton("Yes", (o2, e2) =>
                                {
                                    // Nothing is applied unless Yes is pressed.
                                    _item.Value = e.Which;
                                    _textView.Text = _selectionArray[e.Which];
                                    _textView.SetBackgroundColor(MainActivity.bgColorArray[e.Which]);
                                    CommManager.Instance.SendHOA = true;
                                    // Any HOA item other than Pump1HOA is written as pump 2.
                                    if (_item.SettingId == SettingIdEnum.Pump1HOA)
                                        CommManager.Instance.Pump1HOAToWrite = e.Which;
                                    else
                                        CommManager.Instance.Pump2HOAToWrite = e.Which;
                                });

						builder2.Create();
						builder2.Show();
                    }
                    else if (_textView.Text != _selectionArray[e.Which])
                    {
                        switch (_item.SettingItemType)
                        {
                            case SettingTypeEnum.HoaState:
                                CommManager.Instance.SendHOA = true;
                                if (_item.SettingId == SettingIdEnum.Pump1HOA)
                                    CommManager.Instance.Pump1HOAToWrite = e.Which;
                                else
                                    CommManager.Instance.Pump2HOAToWrite = e.Which;
                                break;
                            case SettingTypeEnum.PumpingDirection:
                                EzConnectStatus.Instance.PumpDirectionChanged((PumpingDirectionEnum)e.Which);
                                MainActivity.currentMainActivity.SettingsChanged(true);
                                // Changing the pumping direction also moves the main activity to
                                // its next tab.
                                MainActivity.currentMainActivity.SetNextTab();
                                break;
                            case SettingTypeEnum.PumpingOperation:
                            default:
                                MainActivity.currentMainActivity.SettingsChanged(true);
                                break;
                        }
                        _item.Value = e.Which;
                        _textView.Text = _selectionArray[e.Which];
                        // Only HOA rows get a background colour taken from the selected index.
                        if (_item.SettingItemType == SettingTypeEnum.HoaState)
                            _textView.SetBackgroundColor(MainActivity.bgColorArray[e.Which]);
                    }
                });
            return builder.Create();
        }
    }
}
