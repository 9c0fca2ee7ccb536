/*
 * Fallback ad kinds, interstitial or banner, stored as bytes.
 */
using com.beltelor.LORVARELGame.AdNetworks;
using UnityEngine;

namespace com.beltelor.LORVARELGame.FallbackAds {
  public enum FallbackAdType : byte { Interstitial = 0, Banner = 1 }
}
