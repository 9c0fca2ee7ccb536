/*
 * Describes how the game shows each ad kind: interstitials, rewarded ads and banners each carry an
 * AdWaterfallConfig, and interstitials and banners add a function that may supply a bundled ad.
 * The other types hold offerwall weights, networks to initialise regardless, the analytics
 * whitelist and GA dimensions. All are holders filled through constructors; apart from ToString,
 * the only logic is OfferwallsCfg.randomType, which turns the weights into one pick on each read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  public class InterstitialsCfg {
    /// Seconds.
    public readonly int refreshPeriod, firstInterstitialDelay, cooldownBetweenInterstitials;
    public readonly AdWaterfallConfig waterfallConfig;
    /// An interstitial of the fallback ads, for when no network has one.
    public readonly Fn<Option<ShowInterstitialFn>> retrieveFallback;

    public InterstitialsCfg(
      int refreshPeriod, int firstInterstitialDelay, int cooldownBetweenInterstitials,
      AdWaterfallConfig waterfallConfig, Fn<Option<ShowInterstitialFn>> retrieveFallback
    ) {
      this.refreshPeriod = refreshPeriod;
      this.firstInterstitialDelay = firstInterstitialDelay;
      this.cooldownBetweenInterstitials = cooldownBetweenInterstitials;
      this.waterfallConfig = waterfallConfig;
      this.retrieveFallback = retrieveFallback;
    }

    /// <summary>
    /// ToString leaves out retrieveFallback.
    /// </summary>
    public override string ToString() =>
      $"{nameof(InterstitialsCfg)}({nameof(refreshPeriod)}: {refreshPeriod}, " +
      $"{nameof(firstInterstitialDelay)}: {firstInterstitialDelay}, " +
      $"{nameof(cooldownBetweenInterstitials)}: {cooldownBetweenInterstitials}, {waterfallConfig})";
  }

  public class RewardedCfg {
    public readonly AdWaterfallConfig waterfallConfig;
    public RewardedCfg(AdWaterfallConfig waterfallConfig) { this.waterfallConfig = waterfallConfig; }
    public override string ToString() => $"{nameof(RewardedCfg)}({waterfallConfig})";
  }

  public class BannerCfg {
    public enum Type : byte { Top, Bottom }

    public readonly Type type;
    public readonly AdWaterfallConfig waterfallConfig;
    /// A banner of the fallback ads, for when no network has one.
    public readonly Fn<Option<BannerShowHideFns>> retrieveFallback;

    public BannerCfg(Type type, AdWaterfallConfig waterfallConfig, Fn<Option<BannerShowHideFns>> retrieveFallback) {
      this.type = type;
      this.waterfallConfig = waterfallConfig;
      this.retrieveFallback = retrieveFallback;
    }

    public override string ToString() => $"{nameof(BannerCfg)}({type}, {waterfallConfig})";
  }

  public class OfferwallsCfg {
    public struct OfferwallEntry {
      public readonly AdNetwork type;
      /// <summary>
      /// A relative weight: an entry's chance is its weight divided by the sum of all weights, so
      /// weights 1 and 3 give 25% and 75%.
      /// </summary>
      public readonly float weight;

      public OfferwallEntry(AdNetwork type, float weight) {
        this.type = type;
        this.weight = weight;
      }

      /// <summary>
      /// Builds an entry from a config object's "type" and "weight" paths, parsed as an AdNetwork
      /// and a float.
      /// </summary>
      public static readonly Config.Parser<object, OfferwallEntry> parser = Config.configPathedParser(
        "type", AdNetwork_.cfgParser, "weight", Config.floatParser, (t, w) => new OfferwallEntry(t, w)
      );

      public override string ToString() => $"{type}: {weight}";
    }

    public readonly ImmutableList<OfferwallEntry> entries;

    public OfferwallsCfg(ImmutableList<OfferwallEntry> entries) { this.entries = entries; }

    /// One of the entries, picked at random by weight.
    public Option<AdNetwork> randomType { get {
      // Scales a uniform value in [0, 1] to the weight total, then walks the entries and subtracts
      // each weight until the point falls inside one. With weights 1 and 3 and a value of 0.5,
      // point is 2: it is not below 1, so it becomes 1, which is below 3, and the second entry
      // wins. An entry of weight 0 is never hit inside the loop.
      var point = UnityEngine.Random.value * entries.Sum(e => e.weight);
      foreach (var e in entries) {
        if (point < e.weight) return e.type.some();
        point -= e.weight;
      }
      // Random.value can be exactly 1, which leaves point equal to the total and the loop without
      // a hit; the last entry covers that case, and an empty list gives None.
      return entries.IsEmpty ? Option<AdNetwork>.None : entries[entries.Count - 1].type.some();
    } }

    public override string ToString() => $"{nameof(OfferwallsCfg)}({string.Join(", ", entries)})";
  }

  /// The networks that are initialised even when no waterfall names them.
  public class ForceInitAdNetworks {
    /// <summary>
    /// A mutable set held by reference, so changes made through any holder of it show here as well.
    /// </summary>
    public readonly HashSet<AdNetwork> networks;
    public ForceInitAdNetworks(HashSet<AdNetwork> networks) { this.networks = networks; }
    public override string ToString() => $"{nameof(ForceInitAdNetworks)}({string.Join(", ", networks)})";
  }

  /// The fallback ads that the app bundles, for when no network has an ad.
  public class FallbackAdsCfg {
    /// <summary>
    /// Either function may give None when the app has no fallback of that kind.
    /// </summary>
    public readonly Fn<Option<ShowInterstitialFn>> retrieveFallbackInterstitial;
    public readonly Fn<Option<BannerShowHideFns>> retrieveFallbackBanner;

    public FallbackAdsCfg(
      Fn<Option<ShowInterstitialFn>> retrieveFallbackInterstitial, Fn<Option<BannerShowHideFns>> retrieveFallbackBanner
    ) {
      this.retrieveFallbackInterstitial = retrieveFallbackInterstitial;
      this.retrieveFallbackBanner = retrieveFallbackBanner;
    }
  }

  public class LORVARELAdNetCfg {
    public readonly Url baseUrl;
    public LORVARELAdNetCfg(Url baseUrl) { this.baseUrl = baseUrl; }
    public override string ToString() => $"{nameof(LORVARELAdNetCfg)}({baseUrl})";
  }

  public class LinksCfg {
    public readonly IConfig config;
    public LinksCfg(IConfig config) { this.config = config; }
    public override string ToString() => $"{nameof(LinksCfg)}({config})";
  }

  public class AnalyticsEventWhitelist {
    /// The events that are sent to Google Analytics.
    public readonly ImmutableHashSet<string> gaWhitelist;
    public AnalyticsEventWhitelist(ImmutableHashSet<string> gaWhitelist) { this.gaWhitelist = gaWhitelist; }
    /// <summary>
    /// The whitelist prints in the hash set's order, which is not sorted.
    /// </summary>
    public override string ToString() => $"{nameof(AnalyticsEventWhitelist)}(GA: {string.Join(", ", gaWhitelist)})";
  }

  public class GADimensionData {
    public readonly ImmutableArray<Analytics.GADimension> dimensions;
    public GADimensionData(ImmutableArray<Analytics.GADimension> dimensions) { this.dimensions = dimensions; }
  }
}
