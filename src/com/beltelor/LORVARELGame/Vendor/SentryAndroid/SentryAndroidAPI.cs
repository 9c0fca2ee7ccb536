using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger.Reporting;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Vendor.SentryAndroid {
  /// The Sentry Android SDK: on Android it reports the errors itself (with the native crash context).
  public class SentryAndroidAPI {
    public static readonly Option<SentryAndroidAPI> instance =
      Application.platform == RuntimePlatform.Android ? new SentryAndroidAPI().some() : Option<SentryAndroidAPI>.None;

    SentryAndroidAPI() {}

    public ErrorReporter.OnError createOnError(SentryAPI.SendOnErrorData sendData) => (level, entry) => {
      using (var sentry = new AndroidJavaClass("io.sentry.Sentry"))
        sentry.CallStatic("captureMessage", SentryAPI.message(sendData, level, entry));
    };
  }
}
