using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Bluetooth;
using System.Collections.Generic;

using Java.Util;


namespace EzConnectMobile_Droid
{
    /// <summary>
    /// Opens as a dialog, and a rotation does not recreate it.
    /// </summary>
    [Activity(Label = "@string/select_device", Theme = "@android:style/Theme.Dialog", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class DeviceListActivity : Activity
    {
        private const string TAG = "DeviceListActivity";

        public const string EXTRA_DEVICE_ADDRESS = "device_address";
        public const string EXTRA_DEVICE_NAME = "device_name";

        private BluetoothAdapter btAdapter;
        private ArrayAdapter<string> pairedDevicesArrayAdapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.IndeterminateProgress);

            // Set result CANCELED incase the user backs out
            SetContentView(Resource.Layout.DeviceList);
            SetResult(Result.Canceled);

            // Initialize the array adapter for already paired devices
            pairedDevicesArrayAdapter = new ArrayAdapter<string>(this, Resource.Layout.DeviceName);

            // Find and set up the ListView for paired devices
            ListView pairedListView = FindViewById<ListView>(Resource.Id.paired_devices);
            pairedListView.Adapter = pairedDevicesArrayAdapter;
            pairedListView.ItemClick += DeviceListClick;

            // Get the local Bluetooth adapter
            btAdapter = BluetoothAdapter.DefaultAdapter;

            // If there are paired devices, add each one to the ArrayAdapter
            if (btAdapter.IsEnabled)
            {
                ICollection<BluetoothDevice> pairedDevices = btAdapter.BondedDevices;
                if (pairedDevices.Count > 0)
                {
                    FindViewById<View>(Resource.Id.title_paired_devices).Visibility = ViewStates.Visible;
                    foreach (BluetoothDevice device in pairedDevices)
                    {
                        // Each row holds the entered name, a newline, then the 17-character
                        // address. The click handler splits on exactly this layout.
                        pairedDevicesArrayAdapter.Add(CommManager.Instance.FindEnteredName(device.Name) + "\n" + device.Address);
                    }
                }
                else
                {
                    string noDevices = Resources.GetText(Resource.String.none_paired);
                    pairedDevicesArrayAdapter.Add(noDevices);
                }
            }
            else
            {
                pairedDevicesArrayAdapter.Add("Bluetooth module is not enabled");
            }
        }

        // The on-click listener for all devices in the ListViews
        private void DeviceListClick(Object sender, AdapterView.ItemClickEventArgs e)
        {
            // Get the device MAC address, which is the last 17 chars in the View
            string info = (e.View as TextView).Text;
            // The row saying Bluetooth is off or nothing is paired holds no device
            if (!info.Contains("\n"))
                return;
            // Everything before the newline, which is the 18th character from the end. This is the
            // entered name, not necessarily the device's own name.
            string aName = info.Substring(0, info.Length - 18);
            string address = info.Substring(info.Length - 17);

            // Create the result Intent and include the MAC address
            Intent intent = new Intent();
            intent.PutExtra(EXTRA_DEVICE_NAME, aName);
            intent.PutExtra(EXTRA_DEVICE_ADDRESS, address);

            // Set result and finish this Activity
            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
