// Stands in for the Amazon Mobile Ads SDK: banners of a size, under one app key.
using AdSdks;

namespace AmazonMobileAds {
  public static class AmazonAds {
    /// Whether Amazon has ads; a test turns it off for "no fill".
    public static bool fills = true;
    public static string appKey { get; private set; }

    public static void setApplicationKey(string key) => appKey = key;
    public static AmazonBanner banner(bool top, string size) => new AmazonBanner(top, size);
  }

  public class AmazonBanner : SdkAd {
    public readonly bool top;
    public AmazonBanner(bool top, string size) : base(size, () => AmazonAds.appKey != null && AmazonAds.fills) { this.top = top; }
  }
}
