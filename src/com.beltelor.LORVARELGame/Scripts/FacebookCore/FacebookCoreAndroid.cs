/*
 * Wraps the Facebook Android SDK through JNI. FacebookCoreAndroid calls static FacebookSdk methods
 * and, from activateApp, returns an AppEventsLogger that forwards events; parameters are copied
 * into an Android Bundle by type, and a purchase passes its amount as a BigDecimal and its
 * currency as a java.util.Currency.
 */
using System.Collections.Immutable;
using System.Globalization;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Android.Bindings.android.os;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELGame.FacebookCore {
  /// The Facebook SDK for Android (com.facebook.FacebookSdk) and its app events.
  public class FacebookCoreAndroid : IFacebookCoreWrapper {
    readonly AndroidJavaClass sdk = Droid.jc("com.facebook.FacebookSdk");

    /// Tells Facebook the app was opened; its events then go through an app events logger.
    public Option<FacebookAnalytics> activateApp() {
      // nameof gives the Java method name "activateApp"; it is passed the Application of the
      // current activity.
      Droid.jc(AppEventsLogger.CLASS).CallStatic(
        nameof(activateApp), AndroidActivity.current.java.Call<AndroidJavaObject>("getApplication")
      );
      return F.some<FacebookAnalytics>(new AppEventsLogger(AndroidActivity.appContext));
    }

    /// <summary>
    /// Java method names here come from the C# method names by nameof, so renaming these methods
    /// changes which Java method is called.
    /// </summary>
    public void setIsDebugEnabled(bool enabled) => sdk.CallStatic(nameof(setIsDebugEnabled), enabled);

    public void setLimitEventAndDataUsage(bool limitEventUsage) =>
      sdk.CallStatic(nameof(setLimitEventAndDataUsage), AndroidActivity.appContext.java, limitEventUsage);
  }

  /// Facebook's app events logger (com.facebook.appevents.AppEventsLogger).
  public class AppEventsLogger : Binding, FacebookAnalytics {
    public const string CLASS = "com.facebook.appevents.AppEventsLogger";

    public AppEventsLogger(Context context) : base(Droid.jc(CLASS).csjo("newLogger", context.java)) { }

    public void logEvent(string eventName, Option<double> valueToSum, Option<ImmutableArray<FacebookEventParameter>> parameters) {
      // Missing parameters become an empty bundle, so a bundle is always passed.
      var bundle = toBundle(parameters.getOrElse(ImmutableArray<FacebookEventParameter>.Empty)).java;
      // Without a value to sum the two-argument overload is called; with one, the overload taking
      // the double before the bundle.
      valueToSum.voidFold(
        () => java.Call(nameof(logEvent), eventName, bundle),
        value => java.Call(nameof(logEvent), eventName, value, bundle)
      );
    }

    public void logPurchase(double purchaseAmount, string currency, ImmutableArray<FacebookEventParameter> parameters) =>
      java.Call(
        nameof(logPurchase), Droid.javaObject("java.math.BigDecimal", purchaseAmount.ToString(CultureInfo.InvariantCulture)),
        Droid.jc("java.util.Currency").csjo("getInstance", currency), toBundle(parameters).java
      );

    static Bundle toBundle(ImmutableArray<FacebookEventParameter> parameters) {
      var bundle = new Bundle();
      // Each parameter's value is a string, an int or a bool, and goes into the bundle with the
      // matching put method under its name.
      foreach (var p in parameters) p.value.voidFold(
        s => bundle.putString(p.name, s),
        i => bundle.putInt(p.name, i),
        b => bundle.putBoolean(p.name, b)
      );
      return bundle;
    }
  }
}
