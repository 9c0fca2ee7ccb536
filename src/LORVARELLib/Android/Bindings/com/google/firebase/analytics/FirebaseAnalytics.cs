/*
 * Sends checked FirebaseEvents to Firebase Analytics on Android. The constructor fetches the SDK's
 * shared instance for a context, and logEvent copies each parameter into a new Bundle by its kind
 * before it calls the Java logEvent.
 */
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Android.Bindings.android.os;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics {
  public interface IFirebaseAnalytics {
    void logEvent(FirebaseEvent evt);
  }

  /// Firebase Analytics' Android SDK (com.google.firebase.analytics.FirebaseAnalytics).
  public class FirebaseAnalytics : Binding, IFirebaseAnalytics {
    public FirebaseAnalytics(Context context) : base(
      Droid.jc("com.google.firebase.analytics.FirebaseAnalytics").csjo("getInstance", context.java)
    ) { }

    public void logEvent(FirebaseEvent evt) {
      var bundle = new Bundle();
      // String, long and double values go to putString, putLong and putDouble respectively.
      foreach (var kv in evt.parameters) kv.Value.voidFold(
        s => bundle.putString(kv.Key, s),
        l => bundle.putLong(kv.Key, l),
        d => bundle.putDouble(kv.Key, d)
      );
      java.Call("logEvent", evt.name, bundle.java);
    }
  }
}
