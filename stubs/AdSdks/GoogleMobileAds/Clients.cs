// Stands in for the platform clients of the Google Mobile Ads Unity plugin (GoogleMobileAds.Common,
// GoogleMobileAds.Android). The company's copy names them from the adapter so that Unity's code
// stripping keeps them in the player; there is no player to strip here.
namespace GoogleMobileAds.Common {
  public static class DummyClient {
    public static void LORVARELChangesDesignedForFamilies() {}
  }
}

namespace GoogleMobileAds.Android {
  public static class BannerClient {
    public static void LORVARELChangesDesignedForFamilies() {}
  }

  public static class InterstitialClient {
    public static void LORVARELChangesDesignedForFamilies() {}
  }

  public static class Utils {
    public static void LORVARELChangesDesignedForFamilies() {}
  }
}
