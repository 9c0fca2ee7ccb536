/*
 * Extends Context with the telephony service; each read of telephonyManager asks Java for the
 * "phone" system service again and wraps it in a new binding.
 */
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Android.Bindings.android.telephony;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.app {
  public class Activity : Context {
    public Activity(AndroidJavaObject java) : base(java) { }

    public TelephonyManager telephonyManager =>
      new TelephonyManager(java.Call<AndroidJavaObject>("getSystemService", "phone"));
  }
}
