/*
 * Calls Flurry's static logEvent over the Android bridge, with no parameters or with the
 * parameters copied into a Java HashMap.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using UnityEngine;

namespace com.beltelor.LORVARELGame.FlurryAnalytics.com.flurry.android {
  /// Flurry Analytics' Android SDK (com.flurry.android.FlurryAgent, whose methods are static).
  public class FlurryAgent : Binding, IFlurryAgent {
    public FlurryAgent() : base(Droid.jc("com.flurry.android.FlurryAgent")) { }

    public void logEvent(string eventName) => java.CallStatic(nameof(logEvent), eventName);

    public void logEvent(string eventName, IEnumerable<KeyValuePair<string, string>> parameters) {
      // The pairs are copied into a fresh java.util.HashMap, so a key given twice keeps its later
      // value.
      var map = new AndroidJavaObject("java.util.HashMap");
      // Java's put returns the previous value as an object, hence the generic Call.
      foreach (var kv in parameters) map.Call<AndroidJavaObject>("put", kv.Key, kv.Value);
      java.CallStatic(nameof(logEvent), eventName, map);
    }
  }
}
