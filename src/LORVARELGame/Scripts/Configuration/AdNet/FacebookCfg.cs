/*
 * Immutable audience-network settings: three placement ids, a banner size picked from a fixed enum
 * and a children-directed flag. Value equality compares all five fields, and the hash folds the
 * same five in the same order, so two configs that are Equal hash alike and the struct can key a
 * dictionary or sit in a set. The == and != operators route to the typed Equals.
 */
using System;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct FacebookAudienceCfg : IEquatable<FacebookAudienceCfg> {
    /// <summary>
    /// Backed by byte with default numbering 0, 1 and 2, so reordering the members changes the
    /// stored values and the hash codes.
    /// </summary>
    public enum BannerSize : byte {
      BANNER_320_50, BANNER_320_90, BANNER_300_250
    }
    public readonly String bannerPlacementId;
    public readonly String interstitialPlacementId;
    public readonly String rewardedPlacementId;
    public readonly BannerSize bannerSize;
    public readonly bool isChildrenDirected;

    public FacebookAudienceCfg(string bannerPlacementId, string interstitialPlacementId, string rewardedPlacementId,
      BannerSize bannerSize, bool isChildrenDirected) {
      this.bannerPlacementId = bannerPlacementId;
      this.interstitialPlacementId = interstitialPlacementId;
      this.rewardedPlacementId = rewardedPlacementId;
      this.bannerSize = bannerSize;
      this.isChildrenDirected = isChildrenDirected;
    }

    public override String ToString() {
      return $"{nameof(FacebookAudienceCfg)}(bannerPlacementId: {bannerPlacementId}, " +
             $"interstitialPlacementId: {interstitialPlacementId}, " +
             $"rewardedPlacementId: {rewardedPlacementId}, " +
             $"bannerSize: {bannerSize}, " +
             $"isChildrenDirected: {isChildrenDirected})";
    }

    #region Equals

    public override int GetHashCode() {
      unchecked {
        var hashCode = 0;
        hashCode = (hashCode * 397)
                 ^ (bannerPlacementId != null ? bannerPlacementId.GetHashCode() : 0);
        hashCode = (hashCode * 397)
                 ^ (interstitialPlacementId != null ? interstitialPlacementId.GetHashCode() : 0);
        hashCode = (hashCode * 397)
                 ^ (rewardedPlacementId != null ? rewardedPlacementId.GetHashCode() : 0);
        // Enum and bool hash codes come from their underlying values, so a config with
        // BANNER_300_250 folds in 2 at this step.
        hashCode = (hashCode * 397) ^ bannerSize.GetHashCode();
        hashCode = (hashCode * 397) ^ isChildrenDirected.GetHashCode();
        return hashCode;
      }
    }

    public bool Equals(FacebookAudienceCfg other) {
      return
        string.Equals(bannerPlacementId, other.bannerPlacementId) &&
        string.Equals(interstitialPlacementId, other.interstitialPlacementId) &&
        string.Equals(rewardedPlacementId, other.rewardedPlacementId) &&
        bannerSize.Equals(other.bannerSize) &&
        isChildrenDirected.Equals(other.isChildrenDirected);
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      // Testing the type before casting keeps a boxed value of another type from throwing
      // InvalidCastException.
      return obj is FacebookAudienceCfg && Equals((FacebookAudienceCfg)obj);
    }

    public static bool operator ==(FacebookAudienceCfg left, FacebookAudienceCfg right) => left.Equals(right);
    public static bool operator !=(FacebookAudienceCfg left, FacebookAudienceCfg right) => !left.Equals(right);

    #endregion
  }
}
