/*
 * Shows pump status in two lists, each backed by a StatusItemAdapter over a status collection from
 * the EzConnectStatus singleton. The second list gets an adapter only on non-simplex systems.
 * Status and data change events rebuild adapters when the singleton flags a status as null. A
 * Setting value type pairs a number with a label and two colors.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EzConnectMobile_Base;
using System;

namespace EzConnectMobile_Droid
{
    class PumpViewPagerFragment : BaseViewPagerFragment
    {
        ListView pump1ListView;
        ListView pump2ListView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.Pump, container, false);

            // Subscribed here and removed in OnDestroyView, so the singleton stops calling into a
            // destroyed view.
            EzConnectStatus.Instance.StatusChanged += Instance_Changed;
            EzConnectStatus.Instance.DataChanged += Instance_Changed;

            pump1ListView = view.FindViewById<ListView>(Resource.Id.Pump1ListView);
            if (pump1ListView != null)
                pump1ListView.Adapter = new StatusItemAdapter(Activity, EzConnectStatus.Instance.Pump1Status);

            pump2ListView = view.FindViewById<ListView>(Resource.Id.Pump2ListView);
            if (!EzConnectStatus.Instance.IsSimplex)
            {
                if (pump2ListView != null)
                    pump2ListView.Adapter = new StatusItemAdapter(Activity, EzConnectStatus.Instance.Pump2Status);
            }

            return view;
        }

        void Instance_Changed(object sender, EventArgs e)
        {
            UpdateViewPagerFragment();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            EzConnectStatus.Instance.DataChanged -= Instance_Changed;
            EzConnectStatus.Instance.StatusChanged -= Instance_Changed;
        }

        void UpdateViewPagerFragment()
        {
            if (pump1ListView != null)
            {
                if (EzConnectStatus.Instance.Pump1StatusIsNull)
                    pump1ListView.Adapter = new StatusItemAdapter(Activity, EzConnectStatus.Instance.Pump1Status);

                // Pump 2 is refreshed only when the pump 1 list exists. A simplex system clears
                // its adapter; otherwise a new one is made when the status is flagged null or no
                // adapter is set yet.
                if (pump2ListView != null)
                {
                    if (EzConnectStatus.Instance.IsSimplex)
                        pump2ListView.Adapter = null;
                    else if (EzConnectStatus.Instance.Pump2StatusIsNull || pump2ListView.Adapter == null)
                        pump2ListView.Adapter = new StatusItemAdapter(Activity, EzConnectStatus.Instance.Pump2Status);
                }
            }
        }

        public override void UpdateControls() { UpdateViewPagerFragment(); }
    }
    
    /// <summary>
    /// Being a struct, each copy holds its own value, label and colors.
    /// </summary>
    public struct Setting
    {
        public double Value;
        public string Label;
        public Android.Graphics.Color LabelColor;
        public Android.Graphics.Color TextColor;
    }
}
