/*
 * Helpers for fallback controllers: persisted round-robin ad selection and source-tagged click
 * URLs.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame.Analytics;

namespace com.beltelor.LORVARELGame.FallbackAds.controllers {
  public static class Utils {
    public static Ref<int> createLastShownAdIndexPreference(string name) =>
      PrefVal.player.integer($"{name}|lastShownAdIdx", -1);

    public static FallbackAd nextAd(
      NonEmpty<ImmutableList<FallbackAd>> ads, Ref<int> lastShownAdIdx
    ) {
      // The stored index defaults to -1, so the first pick is index 0; with 3 ads and a stored 2,
      // (2+1)%3 gives 0 and the rotation wraps.
      lastShownAdIdx.value = (lastShownAdIdx.value + 1) % ads.a.Count;
      return ads.a[lastShownAdIdx.value];
    }

    public static Url referrerUrl(Url url, FallbackAdType type) =>
      referrerUrl(url, $"fallback_{Str.s(type, FallbackAdType_.str)}");

    public static Url referrerUrl(Url url, string fromSource) {
      var refStr = GooglePlayTracking.queryStringPart(GeneratedBuildInfo.productShortName, fromSource);
      // The referrer part is joined with '&', so the link is expected to already carry a query
      // string.
      return new Url($"{Str.s(url)}&{Str.s(refStr)}");
    }
  }
}
