// Stand-in for Mono.Android's Android.App.ListActivity, the base of 001's bound list activity.
using System;
using Android.Runtime;

namespace Android.App
{
    public class ListActivity : Activity
    {
        protected ListActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
