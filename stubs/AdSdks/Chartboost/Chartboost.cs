// Stands in for the Chartboost SDK: interstitials, rewarded videos and the "more apps" page, by location.
using AdSdks;

namespace ChartboostSDK {
  public static class Chartboost {
    /// Whether Chartboost has ads; a test turns it off for "no fill".
    public static bool fills = true;
    public static string appId { get; private set; }

    public static void init(string appId, string appSignature) => Chartboost.appId = appId;
    public static ChartboostAd interstitial(string location) => new ChartboostAd(location);
    public static ChartboostAd rewardedVideo(string location) => new ChartboostAd(location);
    public static ChartboostAd moreApps(string location) => new ChartboostAd(location);
  }

  public class ChartboostAd : SdkAd {
    public ChartboostAd(string location) : base(location, () => Chartboost.appId != null && Chartboost.fills) {}
  }
}
