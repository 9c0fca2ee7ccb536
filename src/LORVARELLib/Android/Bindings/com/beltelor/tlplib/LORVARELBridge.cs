using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib {
  /// The maker's Java helper library (com.beltelor.tlplib).
  public static class LORVARELBridge {
    const string CLASS = "com.beltelor.tlplib.LORVARELBridge";

    /// The country of the device's last known location (none when there is no location), or the Java error.
    public static Future<Either<string, Option<string>>> countryCodeFromLastKnownLocation { get {
      try {
        var code = Droid.jc(CLASS).CallStatic<string>("countryCodeFromLastKnownLocation", AndroidActivity.appContext.java);
        return Future.successful(Either<string, Option<string>>.Right(F.opt(code).filter(c => c.Length != 0)));
      }
      catch (Exception e) {
        return Future.successful(Either<string, Option<string>>.Left(e.Message));
      }
    } }
  }
}
