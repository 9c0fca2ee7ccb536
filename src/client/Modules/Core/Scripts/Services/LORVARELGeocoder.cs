/*
 * Resolves the device's country code for geocoding. A debug override stored as a player preference
 * takes priority, otherwise the platform geocoder is asked. On Android that geocoder uses the
 * phone's telephony country and falls back to a bridge lookup from the last known location. On
 * other platforms it returns a future that never completes. The debug console can set the override
 * to a few fixed codes, clear it, or show its current value.
 */
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Services {
  public class LORVARELGeocoderAndroid : ITLPGeocoder {
    public Future<Option<string>> androidCountryCode { get; }

    public LORVARELGeocoderAndroid() {
      // The telephony country is used directly when present; otherwise the location lookup runs,
      // and a failed (left) result or a missing code both become None.
      androidCountryCode = AndroidActivity.current.telephonyManager.phoneCountryIso.fold(
        () => LORVARELBridge.countryCodeFromLastKnownLocation.map(
          e => e.rightValue.flatten()
        ),
        country => Future.successful(F.some(country))
      );
    }
  }

  public static class ITLPGeocoderExts {
    /// <summary>
    /// Defaults to None, which means no override, and keeps its value between sessions.
    /// </summary>
    static readonly PrefVal<Option<string>> countryCodeOverride = PrefVal.player.create(
      "ITLPGeocoderExts_countryCodeOverride",
      Option<string>.None,
      PrefValRW.opt(SerializedRW.str)
    );
    static ITLPGeocoderExts() {
      // Commands are registered each time the console is shown, all under the "ITLPGeocoderExts"
      // registrar.
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor("ITLPGeocoderExts");
        r.register(
          "reset",
          () => countryCodeOverride.value = F.none<string>()
        );
        void byCountryCode(string code) => r.register(
          code, () => countryCodeOverride.value = code.some()
        );
        
        byCountryCode("us");
        byCountryCode("in");
        byCountryCode("br");
        byCountryCode("uk");
        byCountryCode("ru");

        r.register("current", () => countryCodeOverride.value);
      };
    }
    
    public static Future<Option<DeviceGeocodingResult>> geocode(this ITLPGeocoder geocoder) {
      // A set override completes at once with that code and never calls the geocoder.
      var fCountryCode =
        countryCodeOverride.value.fold(
          () => geocoder.androidCountryCode,
          country => Future.successful(country.some())
        );
      // mapT maps only inside the option, so a missing code stays None rather than producing an
      // empty result.
      return fCountryCode.mapT(code => new DeviceGeocodingResult(
        new GeocodeResult(code)
      ));
    }
  }

  public class LORVARELGeocoderNoOp : ITLPGeocoder {
    /// <summary>
    /// Never completes, so geocode on these platforms only yields a result when an override is set.
    /// </summary>
    public Future<Option<string>> androidCountryCode { get; } =
      Future<Option<string>>.unfulfilled;
  }

  public static class LORVARELGeocoder {
    /// <summary>
    /// The platform is checked once, when the class is first used, and the chosen geocoder is then
    /// shared.
    /// </summary>
    public static readonly ITLPGeocoder instance = Application.platform == RuntimePlatform.Android
      ? (ITLPGeocoder) new LORVARELGeocoderAndroid()
      : new LORVARELGeocoderNoOp();
  }
}
