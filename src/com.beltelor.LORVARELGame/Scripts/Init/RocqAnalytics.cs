/*
 * Starts the Rocq SDK on Android by calling its static initialize with Unity's current activity;
 * on other platforms it only logs that it skipped.
 */
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Init {
  /// The Rocq analytics SDK: started through its Android plugin; it does not run elsewhere.
  public class RocqAnalytics : IRocqAnalytics {
    public static readonly IRocqAnalytics instance = new RocqAnalytics();
    RocqAnalytics() {}

    public void initialize() {
      if (Application.platform != RuntimePlatform.Android) {
        if (Log.d.isDebug()) Log.d.debug($"{nameof(RocqAnalytics)}: not on Android, not started.");
        return;
      }
      // The SDK's initialize gets the activity read from UnityPlayer.currentActivity.
      using (var rocq = new AndroidJavaClass("com.rocq.sdk.Rocq"))
        rocq.CallStatic("initialize", new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"));
    }
  }
}
