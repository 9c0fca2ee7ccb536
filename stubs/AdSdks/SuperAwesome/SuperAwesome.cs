// Stands in for the SuperAwesome SDK: banners, interstitials and videos by placement id.
using AdSdks;

namespace SuperAwesomeSDK {
  public static class SuperAwesome {
    /// Whether SuperAwesome has ads; a test turns it off for "no fill".
    public static bool fills = true;
    public static bool initialized { get; private set; }
    public static bool parentalGate { get; private set; }

    public static void init(bool parentalGateEnabled) {
      initialized = true;
      parentalGate = parentalGateEnabled;
    }

    public static SuperAwesomeAd banner(int placementId, bool top) => new SuperAwesomeAd(placementId);
    public static SuperAwesomeAd interstitial(int placementId) => new SuperAwesomeAd(placementId);
    public static SuperAwesomeAd video(int placementId) => new SuperAwesomeAd(placementId);
  }

  public class SuperAwesomeAd : SdkAd {
    public SuperAwesomeAd(int placementId) : base(placementId.ToString(), () => SuperAwesome.initialized && SuperAwesome.fills) {}
  }
}
