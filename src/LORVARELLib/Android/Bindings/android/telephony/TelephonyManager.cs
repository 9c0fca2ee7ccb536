/*
 * Reads country and phone type from Android's TelephonyManager, turning each country string into
 * an optional lower-case code and preferring the SIM's country.
 */
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.telephony {
  public class TelephonyManager : Binding {
    public enum PhoneType { None = 0, GSM = 1, CDMA = 2, SIP = 3 }

    public TelephonyManager(AndroidJavaObject java) : base(java) { }

    public Option<string> simCountryIso => countryCode("getSimCountryIso");
    public Option<string> networkCountryIso => countryCode("getNetworkCountryIso");
    /// <summary>
    /// A Java value outside 0 to 3 casts to an unnamed PhoneType.
    /// </summary>
    public PhoneType phoneType => (PhoneType) java.Call<int>("getPhoneType");

    /// The SIM's country, else the network's (which is unreliable on CDMA phones).
    public Option<string> phoneCountryIso =>
      simCountryIso.orElse(() => phoneType == PhoneType.CDMA ? Option<string>.None : networkCountryIso);

    /// <summary>
    /// An empty string counts as no code, and "US" becomes "us".
    /// </summary>
    Option<string> countryCode(string method) =>
      F.opt(java.Call<string>(method)).filter(s => s.Length != 0).map(s => s.ToLowerInvariant());
  }
}
