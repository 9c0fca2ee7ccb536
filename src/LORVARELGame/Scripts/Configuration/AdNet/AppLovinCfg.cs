/*
 * Immutable settings for one ad network, split into a key shared by every tier and a per-tier set
 * of banner, interstitial and rewarded ids. AppLovinCfg pairs one shared struct with a TieredAdNet
 * holding eight tier structs, so callers read the shared key once and pick the tier they need. All
 * three structs give value equality through IEquatable, the object override and the == and !=
 * operators, with hash codes built from the same fields that Equals compares.
 */
using System;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct AppLovinSharedCfg : IEquatable<AppLovinSharedCfg> {
    public readonly String sdkKey;

    public AppLovinSharedCfg(String sdkKey) {
      this.sdkKey = sdkKey;
    }

    public override String ToString() {
      return $"{nameof(AppLovinSharedCfg)}(sdkKey: {sdkKey})";
    }

    #region Equals

    public override int GetHashCode() {
      var hashCode = 0;
      // A null key hashes to 0, and because the running value starts at 0 the multiply by 397
      // contributes nothing, so the result is just the key's own hash.
      hashCode = (hashCode * 397) ^ (sdkKey != null ? sdkKey.GetHashCode() : 0);
      return hashCode;
    }

    /// <summary>
    /// string.Equals is null-aware, so two configs whose keys are both null compare equal and no
    /// NullReferenceException arises.
    /// </summary>
    public bool Equals(AppLovinSharedCfg other) => string.Equals(sdkKey, other.sdkKey);

    public override bool Equals(object obj) {
      if (obj == null) return false;
      // The type test runs before the unboxing cast, so a boxed value of any other type, even a
      // boxed AppLovinTierCfg, returns false instead of throwing.
      return obj is AppLovinSharedCfg && Equals((AppLovinSharedCfg)obj);
    }

    public static bool operator ==(AppLovinSharedCfg left, AppLovinSharedCfg right) => left.Equals(right);
    public static bool operator !=(AppLovinSharedCfg left, AppLovinSharedCfg right) => !left.Equals(right);

    #endregion
  }

  public struct AppLovinTierCfg : IEquatable<AppLovinTierCfg> {
    public readonly String bannerId;
    public readonly String interstitialId;
    public readonly String rewardedId;

    public AppLovinTierCfg(String bannerId, String interstitialId, String rewardedId) {
      this.bannerId = bannerId;
      this.interstitialId = interstitialId;
      this.rewardedId = rewardedId;
    }

    public override String ToString() {
      return $"{nameof(AppLovinTierCfg)}(bannerId: {bannerId}, interstitialId: {interstitialId}, rewardedId: {rewardedId})";
    }

    #region Equals

    public override int GetHashCode() {
      unchecked {
        var hashCode = 0;
        // Each step multiplies the running hash by 397 and XORs in the next field, so field order
        // matters; with a bannerId hash of 5 and the other ids null this gives 5, then 1985, then
        // 788045. Unchecked makes overflow wrap even when the build enables overflow checks.
        hashCode = (hashCode * 397)
                 ^ (bannerId != null ? bannerId.GetHashCode() : 0);
        hashCode = (hashCode * 397)
                 ^ (interstitialId != null ? interstitialId.GetHashCode() : 0);
        hashCode = (hashCode * 397)
                 ^ (rewardedId != null ? rewardedId.GetHashCode() : 0);
        return hashCode;
      }
    }

    public bool Equals(AppLovinTierCfg other) {
      return
        string.Equals(bannerId, other.bannerId) &&
        string.Equals(interstitialId, other.interstitialId) &&
        string.Equals(rewardedId, other.rewardedId);
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      return obj is AppLovinTierCfg && Equals((AppLovinTierCfg)obj);
    }

    public static bool operator ==(AppLovinTierCfg left, AppLovinTierCfg right) => left.Equals(right);
    public static bool operator !=(AppLovinTierCfg left, AppLovinTierCfg right) => !left.Equals(right);

    #endregion
  }

  public struct AppLovinCfg : IEquatable<AppLovinCfg> {
    public readonly AppLovinSharedCfg shared;
    /// <summary>
    /// Reference to the eight tier entries; being a class it may be null, which GetHashCode handles
    /// by using 0 for it.
    /// </summary>
    public readonly TieredAdNet<AppLovinTierCfg> tiers;

    public AppLovinCfg(AppLovinSharedCfg shared, TieredAdNet<AppLovinTierCfg> tiers) {
      this.shared = shared;
      this.tiers = tiers;
    }

    public override String ToString() {
      return $"{nameof(AppLovinCfg)}(shared: {shared}, tiers: {tiers})";
    }

    #region Equals

    public override int GetHashCode() {
      unchecked {
        var hashCode = 0;
        hashCode = (hashCode * 397) ^ shared.GetHashCode();
        hashCode = (hashCode * 397) ^ (tiers != null ? tiers.GetHashCode() : 0);
        return hashCode;
      }
    }

    public bool Equals(AppLovinCfg other) {
      return shared.Equals(other.shared) && tiers.Equals(other.tiers);
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      return obj is AppLovinCfg && Equals((AppLovinCfg)obj);
    }

    public static bool operator ==(AppLovinCfg left, AppLovinCfg right) => left.Equals(right);
    public static bool operator !=(AppLovinCfg left, AppLovinCfg right) => !left.Equals(right);

    #endregion
  }
}
