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

        public SelectionDialogFragement(TextView textView, SettingItem item)
        {
            _textView = textView;
            _item = item;
        }

        private void SetDialogType()
        {
            switch (_item.SettingItemType)
            {
                case SettingTypeEnum.HOA:
                    _title = Resources.GetString(Resource.String.pump1_HOA);
                    _selectionArray = Resources.GetStringArray(Resource.Array.hoa);
                    break;
                case SettingTypeEnum.VIBRATION_SUPPORT:
                    _title = Resources.GetString(Resource.String.vibration_support_1);
                    _selectionArray = Resources.GetStringArray(Resource.Array.vibration_support);
                    break;
                case SettingTypeEnum.LEAD_LAG:
                    _title = Resources.GetString(Resource.String.lead_lag);
                    _selectionArray = Resources.GetStringArray(Resource.Array.lead_lag);
                    break;
                case SettingTypeEnum.VIBRATION_SUPPORT_FAILURE_MODE:
                    _title = Resources.GetString(Resource.String.failure_mode_vibration_support);
                    _selectionArray = Resources.GetStringArray(Resource.Array.vibration_support_failure_mode);
                    break;
                case SettingTypeEnum.REDUNDANT:
                    _title = Resources.GetString(Resource.String.redundant_pump);
                    _selectionArray = Resources.GetStringArray(Resource.Array.redundant_pump);
                    break;
                case SettingTypeEnum.LOAD_SHED_MODE:
                    _title = Resources.GetString(Resource.String.load_shed_mode);
                    _selectionArray = Resources.GetStringArray(Resource.Array.load_shed_mode);
                    break;
                case SettingTypeEnum.UNITS_OF_MEASURE:
                    _title = Resources.GetString(Resource.String.units_of_measure);
                    _selectionArray = Resources.GetStringArray(Resource.Array.units_of_measure);

                    EnumHelper.ConvertUnits(ref _selectionArray[0], UnitsOfMeasureEnum.PINCHES, _item.Units);
                    EnumHelper.ConvertUnits(ref _selectionArray[1], UnitsOfMeasureEnum.PINCHES, _item.Units);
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
                    if (_item.SettingItemType == SettingTypeEnum.HOA && e.Which == 1)
                    {
						var builder2 = new AlertDialog.Builder(Activity)
							.SetTitle("Hand HOA State")
							.SetMessage("Are you sure you want to turn the pump on continuously?")
							.SetNegativeButton("No", (o2, e2) => { })
							.SetPositiveButton("Yes", (o2, e2) =>
                                {
                                    _item.Value = e.Which;
                                    _textView.Text = _selectionArray[e.Which];
                                    _textView.SetBackgroundColor(MainActivity.bgColorArray[e.Which]);
                                    CommManager.Instance.SendHOA = true;
                                    if (_item.SettingId == SettingIdEnum.PUMP1_HOA)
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
                            case SettingTypeEnum.HOA:
                                CommManager.Instance.SendHOA = true;
                                if (_item.SettingId == SettingIdEnum.PUMP1_HOA)
                                    CommManager.Instance.Pump1HOAToWrite = e.Which;
                                else
                                    CommManager.Instance.Pump2HOAToWrite = e.Which;
                                break;
                            case SettingTypeEnum.LEAD_LAG:
                                EzConnectStatus.Instance.PumpDirectionChanged((PumpingDirectionEnum)e.Which);
                                MainActivity.currentMainActivity.SettingsChanged(true);
                                MainActivity.currentMainActivity.SetNextTab();
                                break;
                            case SettingTypeEnum.VIBRATION_SUPPORT:
                            default:
                                MainActivity.currentMainActivity.SettingsChanged(true);
                                break;
                        }
                        _item.Value = e.Which;
                        _textView.Text = _selectionArray[e.Which];
                        if (_item.SettingItemType == SettingTypeEnum.HOA)
                            _textView.SetBackgroundColor(MainActivity.bgColorArray[e.Which]);
                    }
                });
            return builder.Create();
        }
    }
}
