/*
 * Carries the advertising id and the limit-ad-tracking flag as an immutable value, and ToString
 * prints both fields.
 */
namespace com.beltelor.LORVARELLib.Android.Bindings.com.google.android.gms.ads.identifier {
  /// What Google Play services' AdvertisingIdClient tells about the device's advertising id.
  public struct AdvertisingIdClientInfo {
    public readonly string id;
    /// <summary>
    /// True when the user has asked to limit ad tracking.
    /// </summary>
    public readonly bool limitAdTrackingEnabled;

    public AdvertisingIdClientInfo(string id, bool limitAdTrackingEnabled) {
      this.id = id;
      this.limitAdTrackingEnabled = limitAdTrackingEnabled;
    }

    public override string ToString() =>
      $"{nameof(AdvertisingIdClientInfo)}({nameof(id)}: {id}, {nameof(limitAdTrackingEnabled)}: {limitAdTrackingEnabled})";
  }
}
