/*
 * Builds an action bar tab labelled with the given name whose selection moves the pager, without
 * animation, to the tab's index; this happens only while CommManager reports a connection or when
 * the first tab is chosen, otherwise the pager stays on its current page.
 */
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V4.View;

namespace EzConnectMobile_Droid
{
    public static class ViewPagerExtensions
    {
        public static ActionBar.Tab GetViewPageTab(this ViewPager viewPager, ActionBar actionBar, string name)
        {
            ActionBar.Tab tab = actionBar.NewTab();
            tab.SetText(name);
            
            tab.TabSelected += (object o, ActionBar.TabEventArgs e) =>
            {
                if(CommManager.IsConnected || actionBar.SelectedNavigationIndex == 0)
                {
                    viewPager.SetCurrentItem(actionBar.SelectedNavigationIndex, false);
                }
            };

            return tab;

        }
    }
}
