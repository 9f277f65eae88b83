/*
 * Shows the pump settings as an editable list and writes back only the rows the user changed.
 * OnCreateView binds the shared PumpSettings from EzConnectStatus. UpdateControls and
 * UpdateViewPagerFragment rebuild the adapter and park focus on a field that takes no typing.
 * ApplyChanges compares each row with the value held in EzConnectSettings and writes only the
 * differences through CommManager. Call OnCreateView first, because the other members use
 * listView.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

using EzConnectMobile_Base;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;


namespace EzConnectMobile_Droid
{
    class PumpSettingsViewPagerFragment : BaseViewPagerFragment
    {
        ListView listView = null;
		TextView dummyText = null;

        public PumpSettingsClass PumpSettings
        {
            get { return (PumpSettingsClass)((StatusItemAdapter)this.listView.Adapter).Items;  }
            set { int x = 0;
                    // Copies by position: row x takes value[x].Value, so value must have at least
                    // as many items as the adapter. Only Value moves into the existing rows.
                    foreach(var item in ((StatusItemAdapter)this.listView.Adapter).Items){ item.Value = value[x].Value; x++;} }
        }

        public void FinishEditing()
        {
            ((StatusItemAdapter)this.listView.Adapter).FinishEditPumpSettings();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
			View view = inflater.Inflate(Resource.Layout.PumpSettings, container, false);

            this.listView = view.FindViewById<ListView>(Resource.Id.PumpSettingsListView);
			this.listView.Adapter = new StatusItemAdapter(this.Activity, EzConnectStatus.Instance.PumpSettings);

			dummyText = view.FindViewById<TextView>(Resource.Id.DummyEdit);
			// No input type means the field takes no typing, so SetFocus can move focus off an
			// edited row onto it.
			dummyText.InputType = InputTypes.Null;
			return view;
        }

        public void UpdateViewPagerFragment(PumpSettingsClass settings)
        {
            if (this.Activity != null)
            {
                this.listView.Adapter = new StatusItemAdapter(this.Activity, settings);
				this.SetFocus ();
            }
        }

        public override void UpdateControls()
        {
            this.UpdateViewPagerFragment(EzConnectStatus.Instance.PumpSettings);
        }
		public override void SetFocus(){
			if (dummyText != null)
				dummyText.RequestFocus ();
			
		}
		/// <summary>
		/// A row is sent only when its StringValue differs from the setting with the same SettingId
		/// in EzConnectSettings. Rows are handled in adapter order, and the first failed Write
		/// returns false. Rows before it may already be written and rows after it are not tried.
		/// Returns true when nothing differs or the view was never created.
		/// </summary>
		public bool ApplyChanges(){
			if (listView != null) {
				foreach (SettingItem item in ((StatusItemAdapter)this.listView.Adapter).Items) {
					SettingItem original = EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (item.SettingId);
					if (original.StringValue != item.StringValue) {
						// Do the update
						if (CommManager.Instance.Write ((int)item.SettingId, item.Value) == false) {
							return false;
						}
					}
				}
			}
			return true;
		}
    }
}
