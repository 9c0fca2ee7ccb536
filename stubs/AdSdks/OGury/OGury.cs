// Stands in for the Ogury (Presage) SDK: one interstitial, once started.
using AdSdks;

namespace OGurySDK {
  public static class OGury {
    /// Whether Ogury has ads; a test turns it off for "no fill".
    public static bool fills = true;
    public static bool started { get; private set; }

    public static void start() => started = true;
    public static readonly OGuryAd interstitial = new OGuryAd();
  }

  public class OGuryAd : SdkAd {
    public OGuryAd() : base("interstitial", () => OGury.started && OGury.fills) {}
  }
}
