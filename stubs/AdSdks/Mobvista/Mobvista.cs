// Stands in for the Mobvista (Mintegral) SDK: interstitials, interstitial videos and rewarded videos by unit id.
using AdSdks;

namespace MobvistaSDK {
  public static class Mobvista {
    /// Whether Mobvista has ads; a test turns it off for "no fill".
    public static bool fills = true;
    public static string appId { get; private set; }

    public static void init(string appId, string apiKey) => Mobvista.appId = appId;
    public static MobvistaAd interstitial(string unitId) => new MobvistaAd(unitId);
    public static MobvistaAd rewardedVideo(string unitId) => new MobvistaAd(unitId);
  }

  public class MobvistaAd : SdkAd {
    public MobvistaAd(string unitId) : base(unitId, () => Mobvista.appId != null && Mobvista.fills) {}
  }
}
