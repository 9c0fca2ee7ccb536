// Stands in for the Supersonic (ironSource) SDK: rewarded videos and interstitials by placement name.
using AdSdks;

namespace SupersonicSDK {
  public static class Supersonic {
    /// Whether Supersonic has ads; a test turns it off for "no fill".
    public static bool fills = true;
    public static string appKey { get; private set; }

    public static void init(string appKey) => Supersonic.appKey = appKey;
    public static SupersonicAd rewardedVideo(string placementName) => new SupersonicAd(placementName);
    public static SupersonicAd interstitial(string placementName) => new SupersonicAd(placementName);
  }

  public class SupersonicAd : SdkAd {
    public SupersonicAd(string placementName) : base(placementName, () => Supersonic.appKey != null && Supersonic.fills) {}
  }
}
