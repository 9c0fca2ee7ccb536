/*
 * Gives each FallbackAdType a lowercase name for tagging referrer URLs; any value besides
 * Interstitial and Banner throws ArgumentOutOfRangeException.
 */
using System;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.FallbackAds {
  public static class FallbackAdType_ {
    public static readonly Str<FallbackAdType> str = new Str.LambdaStr<FallbackAdType>(t => {
      switch (t) {
        case FallbackAdType.Interstitial: return "interstitial";
        case FallbackAdType.Banner: return "banner";
        default: throw new ArgumentOutOfRangeException(nameof(t), t, null);
      }
    });
  }
}
