/*
 * Asks a yes/no question about one setting. Yes stores that setting's id in
 * CommManager.Instance.ErasePumpValue, and No does nothing. The title, message and item come only
 * through the three-argument constructor.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using EzConnectMobile_Base;

namespace EzConnectMobile_Droid
{
    class ConfirmationDialog : Android.App.DialogFragment
    {
        string _title;
        string _message;
        SettingItem _item;
        /// <summary>
        /// The system uses this constructor when it recreates the fragment. It leaves _item null,
        /// and OnCreate deals with that case.
        /// </summary>
        public ConfirmationDialog()
        {
        }
        public ConfirmationDialog(string title, string message, SettingItem item)
        {
            this._title = title;
            this._message = message;
            this._item = item;
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Rebuilt by the system without the pump value it asks about: nothing to confirm
            if (this._item == null)
            {
                this.ShowsDialog = false;
                this.Dismiss();
            }
        }
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The Yes handler reads _item only when pressed. OnCreate has already dismissed the
            // dialog if _item was null, so the cast never runs on a missing item.
            var builder = new AlertDialog.Builder(this.Activity)
                .SetTitle(this._title)
                .SetMessage(this._message)
                .SetNegativeButton("No", delegate(object o,DialogClickEventArgs e) { })
                .SetPositiveButton("Yes", delegate(object o, DialogClickEventArgs e) { CommManager.Instance.ErasePumpValue = (int)this._item.SettingId; });

            return builder.Create();
        }
    }
}
