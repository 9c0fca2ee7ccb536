/*
 * Builds one immutable snapshot of ad network, waterfall, offerwall, link and analytics settings
 * from the "tlpgame" subtree of a root config, together with geocoding results, fallback ad
 * providers and the global ad test-mode flag. The constructor reads each network's section through
 * one shared helper that maps an AdNetwork to its "ads.<name>" path. When test mode is on, it
 * swaps in fixed identifiers in place of configured ones. It wraps every step in timing scopes.
 * Two per-player preference sets of (network, ad type) pairs, carousel overrides and bans, are
 * read while the waterfalls, the offerwall list and the force-init list are built. Editing them
 * changes only configs built afterwards. The instance query methods then report whether a network
 * is enabled for a given ad type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Configuration {
  public class LORVARELConfig {
    /// <summary>
    /// The client config version. cfgVer carries the same number as a string, e.g. "45".
    /// </summary>
    public const int version = 45;
    public static readonly CfgVer cfgVer = new CfgVer(version.ToString());
    /// <summary>
    /// Compared with the config's "subversion" integer in the constructor. A mismatch switches
    /// every waterfall to lenient parsing.
    /// </summary>
    public static readonly CfgSubVer cfgSubVersion = new CfgSubVer(4);
    public readonly TieredAdNet<AdmobCfg> admobs;
    public readonly TieredAdNet<FacebookAudienceCfg> facebookAudiences;
    public readonly UnityAdsCfg unityAds;
    public readonly AppLovinCfg appLovin;
    public readonly ChartboostCfg chartboost;
    public readonly AmazonCfg amazon;
    public readonly KidozCfg kidoz;
    public readonly AppNextCfg appNext;
    public readonly SupersonicCfg supersonic;
    public readonly TieredAdNet<SuperAwesomeCfg> superAwesomes;
    public readonly TieredAdNet<LoopMeCfg> loopmes;
    public readonly TieredAdNet<AerservCfg> aerservs;
    public readonly MobvistaCfg mobvista;
    public readonly LORVARELAdNetCfg lorvarelAdNet;
    public readonly ForceInitAdNetworks forceInitAdNetworks;
    public readonly Option<InterstitialsCfg> interstitials;
    public readonly Option<RewardedCfg> rewarded;
    public readonly Option<BannerCfg> banner;
    public readonly OfferwallsCfg offerwalls;
    public readonly LinksCfg links;
    public readonly IConfig underlying;
    public readonly Option<DeviceGeocodingResult> deviceGeocoding;
    public readonly Option<ServerIPGeocodingResult> ipGeocoding;
    public readonly AnalyticsEventWhitelist analyticsEventWhitelist;

    /// <summary>
    /// True only when the config's "subversion" equals cfgSubVersion. createWaterfallConfig reads
    /// it to choose between strict parsing and ignoring unknown networks.
    /// </summary>
    public readonly bool clientAndConfigSubversionsMatch;

    /// <summary>
    /// Serializer for (network, ad type) tuples, built from the two element serializers. Both
    /// persisted sets below use it.
    /// </summary>
    public static readonly ISerializedRW<Tpl<AdNetwork, AdType>> adNetworkAdTypeRW =
      SerializedRW.tpl(AdNetwork_.serializedRW, AdType_.serializedRW);

    /// <summary>
    /// Per-player set of (network, type) pairs. If any pair exists for a type, that type's
    /// waterfall networks are replaced by the overridden ones, and offerwalls by the overridden
    /// networks at weight 1f. A value that fails to deserialize falls back to the default.
    /// </summary>
    static readonly PrefVal<ImmutableHashSet<Tpl<AdNetwork, AdType>>> adNetworkCarouselleOverride =
      PrefVal.player.hashSet<Tpl<AdNetwork, AdType>>(
        "LORVARELConfig_ad_network_carouselleOverride_v2", adNetworkAdTypeRW, null,
        PrefVal.OnDeserializeFailure.ReturnDefault, null
      );

    /// <summary>
    /// Per-player banned (network, type) pairs. A banned network is dropped from the force-init
    /// list whatever the type, and from offerwall entries only when paired with Offerwall.
    /// </summary>
    static readonly PrefVal<ImmutableHashSet<Tpl<AdNetwork, AdType>>> adNetworkBans =
      PrefVal.player.hashSet<Tpl<AdNetwork, AdType>>(
        "LORVARELConfig_ad_network_bans_v2", adNetworkAdTypeRW, null,
        PrefVal.OnDeserializeFailure.ReturnDefault, null
      );

    /// <summary>
    /// Static field initializers, including both PrefVal loads, run before this body. The deleted
    /// keys differ from the v2 keys, so the loaded sets are not affected.
    /// </summary>
    static LORVARELConfig() {
      // Remove the keys of the previous storage format.
      PlayerPrefs.DeleteKey("LORVARELConfig_ad_network_bans");
      PlayerPrefs.DeleteKey("LORVARELConfig_ad_network_carouselleOverride");
    }

    /// <summary>
    /// Reads each section in a fixed order. Every openScope is paired with a closeScope so the
    /// timing scopes stay balanced, while frameScope blocks close themselves through using.
    /// Unrecognized Kidoz panel or handle values and unknown banner types throw inside their
    /// builders.
    /// </summary>
    public LORVARELConfig(
      IConfig rootConfig, Option<DeviceGeocodingResult> deviceGeocoding,
      Option<ServerIPGeocodingResult> ipGeocoding, FallbackAdsCfg fallbackAdsCfg,
      com.beltelor.LORVARELLib.Utilities.ITiming timing
    ) {
      underlying = rootConfig;
      var lorvarelCfg = rootConfig.getSubConfig("tlpgame");
      // Read once here. The same flag then decides test identifiers for every network below.
      var isTestMode = LORVARELGame.adNetworkTestMode.value;

      this.deviceGeocoding = deviceGeocoding;
      this.ipGeocoding = ipGeocoding;

      // Example: a config "subversion" of 4 gives true, and 3 gives false, which makes waterfall
      // parsing skip networks this client does not know.
      clientAndConfigSubversionsMatch = new CfgSubVer(lorvarelCfg.getInt("subversion")) == cfgSubVersion;

      // Composed with each per-network builder through andThen, so a builder takes an AdNetwork
      // and reads the section named by AdNetwork_.map for it.
      Fn<AdNetwork, IConfig> adNetCfg = network => lorvarelCfg.getSubConfig("ads." + AdNetwork_.map[network]);

      timing.openScope("admobs");
      // Maps the four rating codes to enum values. Any other string yields none rather than a
      // rating, and the result is read through Config.opt below.
      var maxAdContentRatingParser = Config.stringParser.flatMap(
        (p, str) => {
          switch (str) {
            case "G": return AdmobCfg.MaxAdContentRating.GeneralAudiences_3Plus.some();
            case "PG": return AdmobCfg.MaxAdContentRating.ParentalGuidance_7Plus.some();
            case "T": return AdmobCfg.MaxAdContentRating.Teens_12Plus.some();
            case "MA": return AdmobCfg.MaxAdContentRating.MatureAudiences_16Plus_18Plus.some();
            default: return F.none<AdmobCfg.MaxAdContentRating>();
          }
        }
      );
      // In test mode all three ad unit ids come from admobTestAdUnitId with platform-specific
      // suffixes, and the configured ids are not read. The content-rating and audience flags are
      // still read from config.
      var admobFn = adNetCfg.andThen(cfg => {
        var interstitialId = isTestMode ? admobTestAdUnitId("1033173712", "4411468910") : cfg.getString("interstitial-id");
        var bannerId = isTestMode ? admobTestAdUnitId("6300978111", "2934735716") : cfg.getString("banner-id");
        var rewardedId = isTestMode ? admobTestAdUnitId("5224354917", "1712485313") : cfg.getString("rewarded-id");
        return new AdmobCfg(
          interstitialId, bannerId, rewardedId,
          cfg.get("max-ad-content-rating", Config.opt(maxAdContentRatingParser)),
          cfg.getBool("tag-for-under-age-of-consent"),
          cfg.getBool("is-designed-for-families"),
          cfg.getBool("child-directed")
        );
      });
      // Eight tiers, each reading its own section. The other tiered networks below follow the same
      // pattern.
      admobs = TieredAdNet.a(
        admobFn(AdNetwork.AdMob),
        admobFn(AdNetwork.AdMob2),
        admobFn(AdNetwork.AdMob3),
        admobFn(AdNetwork.AdMob4),
        admobFn(AdNetwork.AdMob5),
        admobFn(AdNetwork.AdMob6),
        admobFn(AdNetwork.AdMob7),
        admobFn(AdNetwork.AdMob8)
      );
      timing.closeScope();

      using (timing.frameScope("facebookAudiences")) {
        // Accepts only the three listed sizes. Other strings yield none.
        var bannerSizeParser = Config.stringParser.flatMap((p, str) => {
          switch (str) {
            case "320x50": return FacebookAudienceCfg.BannerSize.BANNER_320_50.some();
            case "320x90": return FacebookAudienceCfg.BannerSize.BANNER_320_90.some();
            case "300x250": return FacebookAudienceCfg.BannerSize.BANNER_300_250.some();
            default: return F.none<FacebookAudienceCfg.BannerSize>();
          }
        });
        var facebookAudienceFn = adNetCfg.andThen(cfg => new FacebookAudienceCfg(
          cfg.getString("banner-id"),
          cfg.getString("interstitial-id"),
          cfg.getString("rewarded-id"),
          cfg.get("banner-size", bannerSizeParser),
          cfg.getBool("children-directed")
        ));
        facebookAudiences = TieredAdNet.a(
          facebookAudienceFn(AdNetwork.FacebookAudience),
          facebookAudienceFn(AdNetwork.FacebookAudience2),
          facebookAudienceFn(AdNetwork.FacebookAudience3),
          facebookAudienceFn(AdNetwork.FacebookAudience4),
          facebookAudienceFn(AdNetwork.FacebookAudience5),
          facebookAudienceFn(AdNetwork.FacebookAudience6),
          facebookAudienceFn(AdNetwork.FacebookAudience7),
          facebookAudienceFn(AdNetwork.FacebookAudience8)
        );

        // Gives each tier a different test ad type by indexing each list with the tier index
        // modulo its length. Example: tier 7 takes interstitialTestAdTypes[7 % 8], the last
        // carousel type, while its banner takes bannerTestAdTypes[7 % 2] = "IMG_16_9_LINK".
        if (isTestMode) {
          // https://developers.facebook.com/docs/audience-network/testing
          var bannerTestAdTypes = ImmutableArray.Create(
            "IMG_16_9_APP_INSTALL", "IMG_16_9_LINK"
          );
          var rewardedTestAdTypes = ImmutableArray.Create(
            "VID_HD_16_9_46S_APP_INSTALL", "VID_HD_16_9_46S_LINK",
            "VID_HD_16_9_15S_APP_INSTALL", "VID_HD_16_9_15S_LINK",
            "VID_HD_9_16_39S_APP_INSTALL", "VID_HD_9_16_39S_LINK"
          );
          // AddRange returns a new immutable array, so rewardedTestAdTypes keeps its six entries
          // while this one has eight.
          var interstitialTestAdTypes = rewardedTestAdTypes.AddRange(
            ImmutableArray.Create("CAROUSEL_IMG_SQUARE_APP_INSTALL", "CAROUSEL_IMG_SQUARE_LINK")
          );
          // We need to modify each placement ID to return a different ad.
          // Each placement ID is multiplexed in the format of `adType#placementId`
          facebookAudiences = facebookAudiences.map((cfg, idx) => new FacebookAudienceCfg(
            bannerTestAdTypes[idx % bannerTestAdTypes.Length] + "#" + cfg.bannerPlacementId,
            interstitialTestAdTypes[idx % interstitialTestAdTypes.Length] + "#" + cfg.interstitialPlacementId,
            rewardedTestAdTypes[idx % rewardedTestAdTypes.Length] + "#" + cfg.rewardedPlacementId,
            cfg.bannerSize, cfg.isChildrenDirected
          ));
        }
      }

      timing.openScope("unityAds");
      // Single-tier networks are read once from their own section through mapVal.
      unityAds = adNetCfg(AdNetwork.UnityAds).mapVal(cfg => new UnityAdsCfg(
        cfg.getString("game-id"), cfg.getString("zone-id"),
        cfg.getString("inc-zone-id"), cfg.getString("inc-reward-key")
      ));
      timing.closeScope();

      timing.openScope("appLovin");
      var appLovinFn = adNetCfg.andThen(cfg => new AppLovinTierCfg(
        cfg.getString("banner-zoneId"), cfg.getString("interstitial-zoneId"),
        cfg.getString("rewarded-zoneId")
      ));
      // The SDK key is read only from the base AppLovin section and shared by all tiers. Each tier
      // carries only its three zone ids.
      var appLovinShared = new AppLovinSharedCfg(adNetCfg(AdNetwork.AppLovin).getString("sdk-key"));
      var appLovinTiered = TieredAdNet.a(
        appLovinFn(AdNetwork.AppLovin),
        appLovinFn(AdNetwork.AppLovin2),
        appLovinFn(AdNetwork.AppLovin3),
        appLovinFn(AdNetwork.AppLovin4),
        appLovinFn(AdNetwork.AppLovin5),
        appLovinFn(AdNetwork.AppLovin6),
        appLovinFn(AdNetwork.AppLovin7),
        appLovinFn(AdNetwork.AppLovin8)
      );
      appLovin = new AppLovinCfg(appLovinShared, appLovinTiered);
      timing.closeScope();

      timing.openScope("chartboost");
      // Test mode replaces the app id and signature only. "more-expensive-than-banner" is read
      // from config in both modes.
      chartboost = adNetCfg(AdNetwork.Chartboost).mapVal(cfg => new ChartboostCfg(
        isTestMode ? "58c6af8604b0162746ac178f" : cfg.getString("app-id"),
        isTestMode ? "32f30eedeb10c0d7a85756c919c1e2b41333130b" : cfg.getString("app-signature"),
        cfg.get("more-expensive-than-banner", OfferwallMoreExpensiveThanBanner.parser)
      ));
      timing.closeScope();

      // https://soomla.github.io/unity-plugin-essentials-ios/setup.html
      timing.openScope("amazon");
      amazon = adNetCfg(AdNetwork.Amazon).mapVal(cfg => new AmazonCfg(
        cfg.getString("app-key"), cfg.get("banner-size", AmazonAdSize_.parser),
        cfg.getBool("preload-banner")
      ));
      timing.closeScope();

      // https://github.com/kidoz/kidoz-integration-sdk-unity
      timing.openScope("kidoz");
      kidoz = adNetCfg(AdNetwork.Kidoz).mapVal(cfg => {
        // The "sdk-button" section maps panel type "bottom" or "top" and handle position "start",
        // "center" or "end" to Kidoz enums. Any other value throws an ArgumentException naming it.
        var sdkButton = cfg.getSubConfig("sdk-button").mapVal(c => {
          var panelType = c.getString("panel-type");
          var panelTypeEnum =
            panelType == "bottom" ?
              KidozSDK.Kidoz.PANEL_TYPE.PANEL_BOTTOM :
            panelType == "top" ?
              KidozSDK.Kidoz.PANEL_TYPE.PANEL_TOP :
            throw new ArgumentException($"Unknown panel type: {panelType}");
          var handlePosition = c.getString("handle-position");
          var handlePositionEnum =
            handlePosition == "start" ?
              KidozSDK.Kidoz.HANDLE_POSITION.HANDLE_POSITION_START :
            handlePosition == "center" ?
              KidozSDK.Kidoz.HANDLE_POSITION.HANDLE_POSITION_CENTER :
            handlePosition == "end" ?
              KidozSDK.Kidoz.HANDLE_POSITION.HANDLE_POSITION_END :
            throw new ArgumentException($"Unknown handle position type: {handlePosition}");
          return new KidozCfg.SdkButton(panelTypeEnum, handlePositionEnum);
        });
        return new KidozCfg(
          cfg.getString("publisher-id"), cfg.getString("security-token"), sdkButton,
          cfg.get("more-expensive-than-banner", OfferwallMoreExpensiveThanBanner.parser)
        );
      });
      timing.closeScope();

      timing.openScope("appNext");
      // Only the banner id has a test value. Interstitial and incentivized ids are read from
      // config even in test mode.
      appNext = adNetCfg(AdNetwork.AppNext).mapVal(cfg => new AppNextCfg(
        isTestMode ? "e04e7c03-cda3-487f-ae1e-41ab1ffb8477" : cfg.getString("banner-id"),
        cfg.getString("interstitial-id"), cfg.getString("incentivized-id")
      ));
      timing.closeScope();

      timing.openScope("supersonic");
      supersonic = adNetCfg(AdNetwork.Supersonic).mapVal(cfg => new SupersonicCfg(
        isTestMode
          ? "6044f305"
          : cfg.getString("app-key"),
        cfg.getString("incentivized-name"), cfg.getString("video-name")
      ));
      timing.closeScope();

      // https://doc.superawesome.tv/sa-ios-sdk/setting-up
      // https://doc.superawesome.tv/sa-android-sdk/setting-up-the-sdk
      timing.openScope("superAwesomes");
      var saFn = adNetCfg.andThen(cfg => {
        // Ad ids are parsed as integers and wrapped. Each "banners" entry pairs its "id" with a
        // "size" mapped by saBannerSize, combined into a tuple by F.t.
        var saAdIdParser = Config.intParser.map(i => new SuperAwesomeCfg.AdId(i));
        return new SuperAwesomeCfg(
          cfg.get("interstitial-id", saAdIdParser), cfg.get("rewarded-id", saAdIdParser),
          cfg.get("video-id", saAdIdParser),
          cfg.getList("banners",
            Config.configPathedParser(
              "id", saAdIdParser, "size",
              Config.stringParser.flatMapTry((p, str) => saBannerSize(str)),
              F.t
            )
          ).ToImmutableArray(),
          cfg.getBool("parental-gate-enabled")
        );
      });
      superAwesomes = TieredAdNet.a(
        saFn(AdNetwork.SuperAwesome),
        saFn(AdNetwork.SuperAwesome2),
        saFn(AdNetwork.SuperAwesome3),
        saFn(AdNetwork.SuperAwesome4),
        saFn(AdNetwork.SuperAwesome5),
        saFn(AdNetwork.SuperAwesome6),
        saFn(AdNetwork.SuperAwesome7),
        saFn(AdNetwork.SuperAwesome8)
      );
      timing.closeScope();

      // https://github.com/LoopMeAd/Android
      timing.openScope("loopmes");
      var loopmeFn = adNetCfg.andThen(cfg => {
        // The test key follows screen orientation, and the same key is used for both interstitial
        // and rewarded.
        var testAppKey = LORVARELSettings.portrait ? "test_interstitial_p" : "test_interstitial_l";
        return new LoopMeCfg(
          isTestMode ? testAppKey : cfg.getString("interstitial-app-key"),
          isTestMode ? testAppKey : cfg.getString("rewarded-app-key")
        );
      });
      loopmes = TieredAdNet.a(
        loopmeFn(AdNetwork.LoopMe),
        loopmeFn(AdNetwork.LoopMe2),
        loopmeFn(AdNetwork.LoopMe3),
        loopmeFn(AdNetwork.LoopMe4),
        loopmeFn(AdNetwork.LoopMe5),
        loopmeFn(AdNetwork.LoopMe6),
        loopmeFn(AdNetwork.LoopMe7),
        loopmeFn(AdNetwork.LoopMe8)
      );
      timing.closeScope();

      timing.openScope("aerservs");
      var aerservFn = adNetCfg.andThen(cfg => new AerservCfg(
        // https://aerserv.atlassian.net/wiki/spaces/AE/pages/298188849/Android+Getting+Started
        isTestMode ? "1024876" : cfg.getString("banner-placement-id"),
        isTestMode ? "1000741" : cfg.getString("interstitial-placement-id"),
        isTestMode ? "1003694" : cfg.getString("rewarded-placement-id"),
        cfg.getBool("preload-banner")
      ));
      aerservs = TieredAdNet.a(
        aerservFn(AdNetwork.Aerserv),
        aerservFn(AdNetwork.Aerserv2),
        aerservFn(AdNetwork.Aerserv3),
        aerservFn(AdNetwork.Aerserv4),
        aerservFn(AdNetwork.Aerserv5),
        aerservFn(AdNetwork.Aerserv6),
        aerservFn(AdNetwork.Aerserv7),
        aerservFn(AdNetwork.Aerserv8)
      );
      timing.closeScope();

      // https://github.com/Mobvista/MintegralAdSDK/tree/master/demoApp/Unity_demo/Unity_demo
      // https://cdn-adn.rayjump.com/cdn-adn/v2/portal/17/08/14/10/32/59928fedc242190996cfa81ea574e61a.pdf
      timing.openScope("mobvista");
      // In test mode the Mobvista section is not read at all. The fixed values are chosen by
      // platform: iPhone gets one set, and every other platform, the editor included, gets the
      // other.
      mobvista = isTestMode ? (
        Application.platform == RuntimePlatform.IPhonePlayer
          ? new MobvistaCfg(
            "22050", "7c22942b749fe6a6e361b675e96b3ee9",
            "3703", "607", "20231"
          )
          : new MobvistaCfg(
            "24282", "7c22942b749fe6a6e361b675e96b3ee9",
            "3667", "2163", "20317"
          )
      ) : adNetCfg(AdNetwork.Mobvista).mapVal(cfg => new MobvistaCfg(
        cfg.getString("app-id"), cfg.getString("api-key"),
        cfg.getString("interstitial-id"), cfg.getString("interstitial-video-id"),
        cfg.getString("rewarded-id")
      ));
      timing.closeScope();

      using (timing.frameScope("lorvarelAdNet")) {
        lorvarelAdNet = adNetCfg(AdNetwork.LORVARELAdNet).mapVal(
          cfg => new LORVARELAdNetCfg(new Url(cfg.getString("base-url")))
        );
      }

      timing.openScope("forceInitAdNetworks");
      timing.openScope("list");
      // Keeps configured networks that appear in no ban pair of any type. Example: banning (X,
      // Banner) also removes X from force-init.
      var forceInitAdNetworksSet = lorvarelCfg.getList("ads.force-init-networks", AdNetwork_.cfgParser)
        .Where(n => adNetworkBans.value.All(t => t._1 != n))
        .toHashSet();
      timing.closeScope();
      forceInitAdNetworks = new ForceInitAdNetworks(forceInitAdNetworksSet);
      timing.closeScope();

      timing.openScope("interstitials");
      // rightValue is present only when the sub-config lookup succeeds. Without an
      // "ads.interstitials" section this stays none, and adNetInterstitialsEnabled returns false
      // for every network.
      interstitials = lorvarelCfg.eitherSubConfig("ads.interstitials").rightValue.map(cfg =>
        new InterstitialsCfg(
          cfg.getInt("refresh-period"),
          cfg.getInt("first-interstitial-delay"),
          cfg.getInt("cooldown-between-interstitials"),
          createWaterfallConfig(AdType.Interstitial, cfg, clientAndConfigSubversionsMatch),
          fallbackAdsCfg.retrieveFallbackInterstitial
        )
      );
      timing.closeScope();

      timing.openScope("rewarded");
      rewarded = lorvarelCfg.eitherSubConfig("ads.incentivized").rightValue.map(cfg =>
        new RewardedCfg(createWaterfallConfig(AdType.Rewarded, cfg, clientAndConfigSubversionsMatch))
      );
      timing.closeScope();

      timing.openScope("banner");
      // Banner "type" must be "top" or "bottom", and anything else throws. With "fallback-enabled"
      // false, the fallback function always returns None.
      banner = lorvarelCfg.eitherSubConfig("ads.banner").rightValue.map(cfg =>
        new BannerCfg(
          cfg.getString("type").mapVal(v => {
            switch (v) {
              case "top": return BannerCfg.Type.Top;
              case "bottom": return BannerCfg.Type.Bottom;
              default: throw new Exception($"Unknown banner type: '{v}'");
            }
          }),
          createWaterfallConfig(AdType.Banner, cfg, clientAndConfigSubversionsMatch),
          cfg.getBool("fallback-enabled") ?
            fallbackAdsCfg.retrieveFallbackBanner :
            () => Option<BannerShowHideFns>.None
        )
      );
      timing.closeScope();

      timing.openScope("offerwalls");
      // Unlike the ad type sections, "offerwalls" is read through getSubConfig rather than the
      // Either lookup.
      offerwalls = lorvarelCfg.getSubConfig("offerwalls").mapVal(cfg =>
        new OfferwallsCfg(createOfferwalsList(cfg))
      );
      timing.closeScope();

      timing.openScope("misc");
      links = new LinksCfg(lorvarelCfg.getSubConfig("links"));
      timing.closeScope();

      timing.openScope("analytics");
      var analytics = lorvarelCfg.getSubConfig("analytics");
      // Only the "google-analytics" list is read from "event-whitelists".
      analyticsEventWhitelist = parseAnalyticsEventWhitelists(
        analytics.getSubConfig("event-whitelists")
      );
      timing.closeScope();

      timing.openScope("DConsole");
      // Adds a handler on every construction. Each time the console shows, it registers getters
      // for this instance's ad sections and editors for both persisted sets.
      LORVARELLib.Components.DebugConsole.DConsole.instance.onShow += dc => {
        var cr = dc.registrarFor("LORVARELConfig");
        cr.register("banners", () => banner);
        cr.register("interstitials", () => interstitials);
        cr.register("incentivized", () => rewarded);
        cr.register("offerwalls", () => offerwalls);
        // Candidate pairs are every factory crossed with each ad type it supports. Example: a
        // factory supporting Banner and Interstitial contributes two pairs.
        var types = EnumUtils.GetValues<AdType>().ToList();
        var cAdNetworkAdTypeTpls = AdNetworkProvider.factories
          .SelectMany(f => types.collect(
            type => f.supports(type).opt(() => F.t(f.adNetwork, type))
          ))
          .ToList();
        dc.registerHashSet(
          "adNetworkCarouselleOverride", adNetworkCarouselleOverride, cAdNetworkAdTypeTpls
        );
        dc.registerHashSet(
          "adNetworkBans", adNetworkBans, cAdNetworkAdTypeTpls
        );
      };
      timing.closeScope();
    }

    /// <summary>
    /// Keeps factory order and returns the networks that are both in enabled and supported for the
    /// type. An enabled network without a supporting factory is dropped.
    /// </summary>
    static ImmutableList<AdNetwork> allNetworksFor(AdType type, ICollection<AdNetwork> enabled) =>
      AdNetworkProvider.factories
        .Where(f => f.supports(type) && enabled.Contains(f.adNetwork))
        .Select(_ => _.adNetwork)
        .ToImmutableList();

    /// <summary>
    /// Parses "waterfall-config" and then applies any carousel override for the type. Because
    /// override and ban values are read at call time, each config instance reflects the prefs as
    /// they were when it was built.
    /// </summary>
    static AdWaterfallConfig createWaterfallConfig(AdType type, IConfig cfg, bool clientAndConfigSubversionsMatch) {
      // if lenient parsing is enabled - ignore unknown networks
      // since they will have to be updated in the client anyways
      var waterfallConfig = cfg.get(
        "waterfall-config",
        clientAndConfigSubversionsMatch ?
          AdWaterfallConfig.strictParser : AdWaterfallConfig.ignoreUnknownNetworksParser
      );

      // Example: overrides {(A, Banner), (B, Interstitial)} while building Banner call
      // withNetworks with [A], or with an empty list if no factory for A supports Banner. The
      // configured network list is replaced, not merged.
      if (adNetworkCarouselleOverride.value.Any(a => a._2 == type)) {
        waterfallConfig = waterfallConfig.withNetworks(allNetworksFor(
          type, adNetworkCarouselleOverride.value.Where(a => a._2 == type).Select(a => a._1).ToList()
        ));
      }

      return waterfallConfig;
    }

    /// <summary>
    /// Without Offerwall overrides, returns the configured "enabled" entries minus banned ones.
    /// With overrides, returns one entry per overridden network at weight 1f, ignoring the
    /// configured list and the bans.
    /// </summary>
    static ImmutableList<OfferwallsCfg.OfferwallEntry> createOfferwalsList(IConfig cfg) {
      var carouselleOverrides = adNetworkCarouselleOverride.value
        .Where(t => t._2 == AdType.Offerwall)
        .ToArray();

      return (
        carouselleOverrides.isEmpty()
          ? cfg.getList("enabled", OfferwallsCfg.OfferwallEntry.parser).Where(
            e => !adNetworkBans.value.Contains(F.t(e.type, AdType.Offerwall))
          )
          : carouselleOverrides.Select(n => new OfferwallsCfg.OfferwallEntry(n._1, 1f))
      ).ToImmutableList();
    }

    /// <summary>
    /// Each config item gives one dimension from an unsigned "index" and a string "value", in list
    /// order.
    /// </summary>
    public static GADimensionData parseGaDimensions(IEnumerable<IConfig> cfgList) {
      return new GADimensionData(
        cfgList
          .Select(cfg => new GADimension(cfg.getUInt("index"), cfg.getString("value")))
          .ToImmutableArray()
      );
    }
    /// <summary>
    /// Duplicate names in the list collapse into one set entry.
    /// </summary>
    static ImmutableHashSet<string> readWhiteList(IConfig cfg, string key) =>
      cfg.getList(key, Config.stringParser).ToImmutableHashSet();

    public static AnalyticsEventWhitelist parseAnalyticsEventWhitelists(IConfig cfg) =>
      new AnalyticsEventWhitelist(readWhiteList(cfg, "google-analytics")
    );

    /// <summary>
    /// Maps the four supported size strings. Any other value throws an ArgumentException naming it.
    /// </summary>
    static SuperAwesomeCfg.BannerSize saBannerSize(string size) {
      switch (size) {
        case "320x50": return SuperAwesomeCfg.BannerSize.LEADER_320_50;
        case "300x50": return SuperAwesomeCfg.BannerSize.LEADER_300_50;
        case "728x90": return SuperAwesomeCfg.BannerSize.LEADER_728_90;
        case "300x250": return SuperAwesomeCfg.BannerSize.MPU_300_250;
        default: throw new ArgumentException($"Unknown banner size: {size}");
      }
    }

    /// <summary>
    /// Returns the banner placement type only when a banner section exists and the predicate holds
    /// for its waterfall. Otherwise it returns none.
    /// </summary>
    Option<BannerCfg.Type> adNetBannerType(Fn<AdWaterfallConfig, bool> predicate) {
      return banner
        .filter(cfg => predicate(cfg.waterfallConfig))
        .map(_ => _.type);
    }

    public Option<BannerCfg.Type> adNetBannerType(AdNetwork adNetwork) {
      return adNetBannerType(a => a.networkEnabled(adNetwork));
    }

    /// <summary>
    /// An absent option gives false, so a missing ad type section counts as disabled for every
    /// network.
    /// </summary>
    static bool adNetIsEnabled(Option<AdWaterfallConfig> opt, Fn<AdWaterfallConfig, bool> predicate) =>
      opt.fold(false, predicate);

    bool adNetInterstitialsEnabled(Fn<AdWaterfallConfig, bool> predicate) {
      return adNetIsEnabled(interstitials.map(_ => _.waterfallConfig), predicate);
    }

    public bool adNetInterstitialsEnabled(AdNetwork adNetwork) {
      return adNetInterstitialsEnabled(_ => _.networkEnabled(adNetwork));
    }

    bool adNetIncentivizedEnabled(Fn<AdWaterfallConfig, bool> predicate) {
      return adNetIsEnabled(rewarded.map(_ => _.waterfallConfig), predicate);
    }

    public bool adNetIncentivizedEnabled(AdNetwork adNetwork) {
      return adNetIncentivizedEnabled(_ => _.networkEnabled(adNetwork));
    }

    /// <summary>
    /// True if any offerwall entry matches. An empty list gives false.
    /// </summary>
    bool adNetOfferwallEnabled(Fn<OfferwallsCfg.OfferwallEntry, bool> predicate) =>
      offerwalls.entries.Any(e => predicate(e));

    public bool adNetOfferwallEnabled(AdNetwork adNetwork) =>
      adNetOfferwallEnabled(e => e.type == adNetwork);

    /// <summary>
    /// Lists every field, including the underlying root config and the subversion match flag.
    /// </summary>
    public override string ToString() =>
      $"LORVARELConfig(" +
      $"admobs: {admobs}, facebookAudiences: {facebookAudiences}, " +
      $"unityAds: {unityAds}, appLovin: {appLovin}, " +
      $"chartboost: {chartboost}, amazon: {amazon}, " +
      $"kidoz: {kidoz}, appNext: {appNext}, " +
      $"supersonic: {supersonic}, superAwesomes: {superAwesomes}, " +
      $"loopmes: {loopmes}, aerservs: {aerservs}, " +
      $"mobvista: {mobvista}, lorvarelAdNet: {lorvarelAdNet}, " +
      $"forceInitAdNetworks: {forceInitAdNetworks}, " +
      $"interstitials: {interstitials}, rewarded: {rewarded}, banner: {banner}, " +
      $"offerwalls: {offerwalls}, links: {links}, underlying: {underlying}, " +
      $"deviceGeocoding: {deviceGeocoding}, ipGeocoding: {ipGeocoding}, " +
      $"analyticsEventWhitelist: {analyticsEventWhitelist}, " +
      $"clientAndConfigSubversionsMatch: {clientAndConfigSubversionsMatch}" +
      $")";

    /// <summary>
    /// Builds a test ad unit id on a fixed publisher prefix. Android picks the first suffix, and
    /// every other platform, the editor included, picks the second.
    /// </summary>
    internal static string admobTestAdUnitId(string android, string ios) =>
      $"ca-app-pub-3940256099942544/{(Application.platform == RuntimePlatform.Android ? android : ios)}";
  }
}
