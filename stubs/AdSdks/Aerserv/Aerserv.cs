// Stands in for the AerServ SDK: banners, interstitials and rewarded videos by placement id.
using AdSdks;

namespace AerservSDK {
  public static class Aerserv {
    /// Whether AerServ has ads; a test turns it off for "no fill".
    public static bool fills = true;
    public static bool initialized { get; private set; }

    public static void init(string[] placementIds) => initialized = true;
    public static AerservAd banner(string placementId, bool top) => new AerservAd(placementId);
    public static AerservAd interstitial(string placementId) => new AerservAd(placementId);
  }

  public class AerservAd : SdkAd {
    public AerservAd(string placementId) : base(placementId, () => Aerserv.initialized && Aerserv.fills) {}
  }
}
