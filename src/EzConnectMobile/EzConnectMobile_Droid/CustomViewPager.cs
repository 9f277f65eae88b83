/*
 * A ViewPager that ignores swipe gestures while its first page is showing and CommManager reports
 * no connection, so the user stays on that page until connected; on any other page, or once
 * connected, paging works normally.
 */
using Android.App;
using Android.Runtime;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;



namespace EzConnectMobile_Droid
{
    public class CustomViewPager : ViewPager
    {
        public CustomViewPager(Context context) : base(context)
        {

        }
        public CustomViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }
        protected CustomViewPager(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Returning false without calling the base handler drops the drag, so the pager never
            // scrolls off page 0.
            return CommManager.IsConnected || this.CurrentItem != 0 ? base.OnTouchEvent(e) : false;

        }
        public override bool OnInterceptTouchEvent(MotionEvent e)
        {
            // Declining to intercept still lets child views on page 0 receive their own touches.
            return CommManager.IsConnected || this.CurrentItem != 0 ? base.OnInterceptTouchEvent(e) : false;

        }
    }
}
