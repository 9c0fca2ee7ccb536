/*
 * Boots the framework from the first scene. Awake records the instance and starts one coroutine
 * that builds the analytics stack, starts the game, geocodes the device, fetches and parses
 * configs, creates the game object and then initialises ads. Each public property is assigned only
 * when the coroutine reaches its stage, so code reading them early can see unset values. Only
 * `done` signals that every stage has run. The coroutine waits on futures by yielding a frame at a
 * time; the geocoding and framework-config waits have timeouts.
 */
using System.Collections;
using System.Collections.Immutable;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELGame.FallbackAds.controllers;
using com.beltelor.LORVARELGame.FlurryAnalytics.com.flurry.android;
using com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELGame.Services;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using Assets.modules.legal_gates;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Init {
  /// The start: the first scene's MonoBehaviour that boots the framework, stage by stage, and keeps what it made
  /// for the game code. The company's servers are the settings' `serverUrl` (LORVARELSettings).
  public class LORVARELGameStart : MonoBehaviour {
    /// <summary>
    /// Set in Awake before the coroutine runs, so it is available while `done` is still false.
    /// </summary>
    public static LORVARELGameStart instance { get; private set; }

    public LORVARELAnalytics analytics { get; private set; }
    public LORVARELGameLoader.ParseConfigsStageResult<IConfig, IConfig> configs { get; private set; }
    public Option<LORVARELConfig> lorvarelConfig { get; private set; }
    public Option<LORVARELAds> ads { get; private set; }
    /// <summary>
    /// Becomes true only after `lorvarelConfig` and `ads` are assigned, as the coroutine's last
    /// step.
    /// </summary>
    public bool done { get; private set; }

    static readonly ILog log = Log.d.withScope("[start] ");

    void Awake() {
      instance = this;
      StartCoroutine(start());
    }

    /// <summary>
    /// Gives one URL per config file, the file under the server's config path, with server headers
    /// checked; for "game.json" that is server / "config" / "game.json".
    /// </summary>
    static LORVARELConfigFetcherUrls urls(Url server, string file) =>
      new LORVARELConfigFetcherUrls(ImmutableArray.Create(server / "config" / file), checkServerHeaders: true);

    /// <summary>
    /// Nothing is loaded or instantiated until the lazy value is first forced, so an ad view that
    /// no controller asks for is never created.
    /// </summary>
    internal static LazyVal<A> view<A>(string resource) where A : Component =>
      F.lazy(() => Instantiate(Resources.Load<A>(resource)));

    IEnumerator start() {
      // Taken before any work so that the config wait below receives the moment startup began.
      var startTime = TimeContext.realTime.passedSinceStartup;
      var server = new Url(LORVARELSettings.serverUrl);
      // Unity's Application.version is used only when LORVARELGame.appVersion is null.
      var appVersion = LORVARELGame.appVersion ?? Application.version;

      var analyticsSettings = LORVARELAnalyticsSettings.instance;
      // The analytics SDKs run only on Android.
      var android = Application.platform == RuntimePlatform.Android;
      // Firebase and Flurry are Some only on Android, and Facebook app activation happens only
      // there; elsewhere those slots are none.
      analytics = new LORVARELAnalyticsStack(
        new LORVARELAnalyticsDependencies(
          new LORVARELAnalyticsGAClient(new GAClient(
            server / "collect", new[] { "UA-00000000-1" }, LORVARELGameAnalytics.clientId.value,
            GeneratedBuildInfo.productShortName, appVersion
          )),
          android.opt(() => (IFirebaseAnalytics) new FirebaseAnalytics(AndroidActivity.appContext)),
          android.opt(() => (IFlurryAgent) new FlurryAgent()),
          new CrunchyParams(
            CrunchyVersion.default_, server / "crunchy", GeneratedBuildInfo.productShortName,
            LORVARELGameAnalytics.clientId.value, F.none<string>(), GeneratedBuildInfo.gameVariantName,
            Future.successful(F.none<string>()), () => new CurrentScreenInfo("start", F.none<string>())
          ),
          analyticsSettings
        ),
        log, LORVARELGameAnalytics.DEFAULT_KEEP_ALIVE.some(),
        android ? new FacebookCoreAndroid().activateApp() : F.none<FacebookAnalytics>()
      );
      log.info("analytics stack built");

      LORVARELGame.gameStart(analytics, Android.AndroidPermissionAskerSettings.loadFromResource().rightValue);
      log.info("game started");

      // Each loop pass yields one frame until the two-second timeout or the geocode completes; the
      // result is flattened into one optional value, so later steps must handle no geocoding.
      var geocodingF = LORVARELGeocoder.instance.geocode().timeout(2.seconds());
      while (!geocodingF.isCompleted) yield return null;
      var geocoding = geocodingF.value.get.rightValue.flatten();
      log.info($"device geocoding: {geocoding}");

      var age = LegalGatesInitProcess.age.value;
      // Consent depends on the geocoded location, if any, and the age from the legal gates.
      var consent = DataCollectionConsent.ageDependant(geocoding.map(g => g.result), age);
      // Reads the consent's current value once, so this targeting keeps that value even if consent
      // changes later.
      var targeting = new AdTargetingData(F.none<Gender>(), age, consent.adTargetingDataCollectionAllowed.value);
      log.info($"ad targeting: {targeting}");

      // The same no-op timing is shared by the fallback ads and the ads initialised at the end.
      var timing = TimingNoOp.instance;
      var bannerView = view<LORVARELAdNetBannerAdView>("LORVARELAdNet BannerAdView");
      var interstitialView = view<LORVARELAdNetInterstitialAdView>("LORVARELAdNet InterstitialAdView");
      // Both fallback controllers, and the interstitial view inside them, are built only when the
      // config's functions force these lazy values.
      var fallbackInterstitial = F.lazy(() => FallbackInterstitialAdsController.createFromResources(
        timing, analytics, F.lazy(() => new LORVARELAdNetInterstitialController(interstitialView.strict))
      ).map(c => c.interstitialFn));
      var fallbackBanner = F.lazy(() => FallbackBannerAdsController.createFromResources(timing, bannerView)
        .map(c => c.bannerShowHideFn));
      var fallbackAdsCfg = new FallbackAdsCfg(() => fallbackInterstitial.strict, () => fallbackBanner.strict);

      // No common config is fetched; the game config is version "1", subversion 1, from game.json,
      // alongside the cross-promo and framework configs.
      var fetching = LORVARELGameLoader.startFetchConfigs(
        new ImmediateConfigsData<ImmediateConfigData>(
          F.none<ImmediateConfigData>(),
          new ImmediateConfigData("game", new CfgVer("1"), new CfgSubVer(1), urls(server, "game.json")).some()
        ),
        urls(server, "tlpxpromo.json").some(), geocoding, age, urls(server, "tlpgame.json").some(), analytics, log
      );
      log.info("fetching configs");
      // The wait length depends on whether a cached config exists: DEFAULT_WAIT_FOR_CONFIGS_CACHED
      // when it does, DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED otherwise.
      yield return fetching.waitForImmediateCfgEnumerator(
        startTime, cached => cached
          ? LORVARELGameLoader.DEFAULT_WAIT_FOR_CONFIGS_CACHED
          : LORVARELGameLoader.DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED,
        log
      );
      // An empty JSON object is the default for both the common and game configs when none could
      // be had.
      var noConfig = Config.parseJson("{}").rightOrThrow;
      configs = fetching.parseConfigs(
        Config.configParser, noConfig, Config.configParser, noConfig,
        GeneratedBuildInfo.bundleIdentifier, analytics, log, fallbackAdsCfg
      );
      log.info($"immediate configs parsed: {configs.immediateConfigs}");

      // Gets the framework config as a future, so the game can be built before that config
      // arrives.
      var game = new LORVARELGame(LORVARELSettings.portrait, configs.lorvarelCfgSubsystem.future, analytics, analyticsSettings);
      log.info("LORVARELGame created");

      // Waits at most the uncached config wait for the framework config JSON; tryInit then gives
      // none when it could not be parsed.
      var lorvarelCfgF = fetching.lorvarelGameConfigJsonF.timeout(LORVARELGameLoader.DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED);
      while (!lorvarelCfgF.isCompleted) yield return null;
      lorvarelConfig = configs.lorvarelCfgSubsystem.tryInit();
      log.info($"framework config: {(lorvarelConfig.isSome ? "parsed" : "none")}");

      // Ads use the framework config subsystem, the targeting and views above, and a fixed AllAds
      // mode; tryInit gives none when they cannot be initialised.
      ads = configs.initLORVARELAds(
        game, timing, targeting, bannerView, interstitialView, log, analytics, () => OperationMode.AllAds
      ).tryInit();
      log.info($"ads: {(ads.isSome ? "initialised" : "none")}");
      done = true;
    }
  }
}
