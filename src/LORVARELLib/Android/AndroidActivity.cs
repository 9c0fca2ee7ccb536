using System;
using com.beltelor.LORVARELLib.Android.Bindings.android.app;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android {
  /// The game's Android activity (Unity's `currentActivity`) and what it knows about the app.
  public static class AndroidActivity {
    public static Activity current => new Activity(
      Droid.jc("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity")
    );

    public static Context appContext => current.applicationContext;

    public static string versionName =>
      current.java.Call<AndroidJavaObject>("getPackageManager")
        .Call<AndroidJavaObject>("getPackageInfo", current.packageName, 0)
        .Get<string>("versionName");

    /// The Play Store install referrer (a query string), stored on the Java side when the app was installed.
    public static Option<string> installReferrer => F.opt(
      Droid.jc("com.beltelor.tlplib.InstallReferrerReceiver").CallStatic<string>("getReferrer", appContext.java)
    ).filter(s => s.Length != 0);

    public static void runOnUI(Action action) =>
      current.java.Call("runOnUiThread", new AndroidJavaRunnable(() => action()));
  }
}
