/*
 * Abstract base for pager fragments with two empty virtual hooks, UpdateControls and SetFocus,
 * which subclasses may override.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

using EzConnectMobile_Base;

namespace EzConnectMobile_Droid
{
    abstract class BaseViewPagerFragment : Fragment
    {
         public virtual void UpdateControls()
         {
             
         }

         public virtual void SetFocus()
         {

         }
    }
}
