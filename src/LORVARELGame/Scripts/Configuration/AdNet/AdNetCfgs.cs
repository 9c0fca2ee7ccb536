/*
 * Holds the ad ids and options of three networks as immutable structs: each constructor only
 * copies its arguments into readonly fields, and each ToString renders those fields for logging.
 * Nothing here checks the values, so an empty placement id or an AdId of 0 passes through as
 * given.
 */
using System;
using System.Collections.Immutable;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct SuperAwesomeCfg {
    /// <summary>
    /// Keeps the id as its own type rather than a bare int; ToString prints only the number.
    /// </summary>
    public struct AdId {
      public readonly int id;
      public AdId(int id) { this.id = id; }
      public override string ToString() => id.ToString();
    }

    public enum BannerSize : byte { LEADER_320_50, LEADER_300_50, LEADER_728_90, MPU_300_250 }

    public readonly AdId interstitialId, rewardedId, videoId;
    /// <summary>
    /// Pairs of an ad id and a banner size, one pair per configured banner.
    /// </summary>
    public readonly ImmutableArray<Tpl<AdId, BannerSize>> banners;
    public readonly bool parentalGateEnabled;

    public SuperAwesomeCfg(
      AdId interstitialId, AdId rewardedId, AdId videoId, ImmutableArray<Tpl<AdId, BannerSize>> banners,
      bool parentalGateEnabled
    ) {
      this.interstitialId = interstitialId;
      this.rewardedId = rewardedId;
      this.videoId = videoId;
      this.banners = banners;
      this.parentalGateEnabled = parentalGateEnabled;
    }

    /// <summary>
    /// Banners are joined with ", ", each pair printed by its own ToString.
    /// </summary>
    public override string ToString() =>
      $"{nameof(SuperAwesomeCfg)}(interstitialId: {interstitialId}, rewardedId: {rewardedId}, videoId: {videoId}, " +
      $"banners: {string.Join(", ", banners)}, parentalGateEnabled: {parentalGateEnabled})";
  }

  public struct AerservCfg {
    public readonly string bannerPlacementId, interstitialPlacementId, rewardedPlacementId;
    public readonly bool preloadBanner;

    public AerservCfg(
      string bannerPlacementId, string interstitialPlacementId, string rewardedPlacementId, bool preloadBanner
    ) {
      this.bannerPlacementId = bannerPlacementId;
      this.interstitialPlacementId = interstitialPlacementId;
      this.rewardedPlacementId = rewardedPlacementId;
      this.preloadBanner = preloadBanner;
    }

    public override string ToString() =>
      $"{nameof(AerservCfg)}(banner: {bannerPlacementId}, interstitial: {interstitialPlacementId}, " +
      $"rewarded: {rewardedPlacementId}, preloadBanner: {preloadBanner})";
  }

  public struct MobvistaCfg {
    public readonly string appId, apiKey, interstitialId, interstitialVideoId, rewardedId;

    public MobvistaCfg(string appId, string apiKey, string interstitialId, string interstitialVideoId, string rewardedId) {
      this.appId = appId;
      this.apiKey = apiKey;
      this.interstitialId = interstitialId;
      this.interstitialVideoId = interstitialVideoId;
      this.rewardedId = rewardedId;
    }

    /// <summary>
    /// Lists every field except apiKey.
    /// </summary>
    public override string ToString() =>
      $"{nameof(MobvistaCfg)}(appId: {appId}, interstitial: {interstitialId}, " +
      $"interstitialVideo: {interstitialVideoId}, rewarded: {rewardedId})";
  }
}
