/*
 * Serves pager pages from a list of fragments held by the adapter: pages appear in the order
 * AddFragment was called, and Count reports how many have been added.
 */
using System.Collections.Generic;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using Android.Support.V4.App;

using EzConnectMobile_Base;

namespace EzConnectMobile_Droid
{
    class GenericFragmentPagerAdaptor : FragmentPagerAdapter
    {
        private List<Fragment> _fragmentList = new List<Fragment>();

        public GenericFragmentPagerAdaptor(FragmentManager fm) : base(fm)
        {
        }

        public override int Count 
        { 
            get 
            { 
                return _fragmentList.Count; 
            } 
        }

        public override Fragment GetItem(int position)
        {
            // A position outside the added range throws from the list indexer.
            return _fragmentList[position];
        }

        public void AddFragment(Fragment view)
        {
            _fragmentList.Add(view);
        }
    }
}
