/*
 * Tests ad start-up and the rules for showing ads. The static Ads helper reads the config JSON,
 * rewrites its waterfalls and interstitial timings, parses it into a LORVARELConfig and passes it
 * to LORVARELAdsInitializer.initialize together with the views loaded from resources. Each AdsTest
 * instance calls freshGame first. That gives the test a new temp data directory, debug logging, a
 * platform, a question answerer that returns none, filling ad requests and cleared SDK callbacks,
 * so no test sees another's saved state. Tests then advance engine time with EngineHost.run and
 * check availability, show results and the events RecordingAnalytics recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Platform;
using com.beltelor.LORVARELLib.Utilities;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

namespace LORVARELGame.Tests {
  /// Starts the ads as the program does: a LORVARELConfig parsed from the stand-in server's config data, then
  /// LORVARELAdsInitializer.initialize.
  static class Ads {
    /// The `tlpgame.ads` section of the config data, as the server serves it from `baseUrl`.
    public static JsonNode config(string baseUrl = "http://127.0.0.1:9") =>
      JsonNode.Parse(File.ReadAllText(Path.Combine(Host.serverData, "config/tlpgame.json")).Replace("{base}", baseUrl));

    /// <summary>
    /// Indexes straight into the parsed tree, so the helpers below expect the `tlpgame.ads` path
    /// and the format keys to exist in the config file.
    /// </summary>
    public static JsonNode ads(this JsonNode cfg) => cfg["tlpgame"]["ads"];

    /// Sets the networks of the waterfalls named (interstitials, incentivized, banner).
    public static JsonNode waterfall(this JsonNode cfg, string type, params string[] networks) {
      // Replaces the whole networks array rather than editing it, and each entry gets `times` 1.
      // The order of the arguments becomes the waterfall order, which the back-off test relies on
      // to try admob before test-network.
      cfg.ads()[type]["waterfall-config"]["networks"] =
        new JsonArray(networks.Select(n => (JsonNode) new JsonObject { ["ad-net"] = n, ["times"] = 1 }).ToArray());
      // Returns the same node, so calls chain, as in
      // `config().waterfall(...).interstitialTimes(...)`.
      return cfg;
    }

    /// <summary>
    /// Gives all three formats the same network list; the banner test uses this to put admob alone
    /// in every waterfall.
    /// </summary>
    public static JsonNode allWaterfalls(this JsonNode cfg, params string[] networks) =>
      cfg.waterfall("interstitials", networks).waterfall("incentivized", networks).waterfall("banner", networks);

    /// <summary>
    /// The delay is written as given. interstitialWaitsForTheFirstDelayAndTheCooldown passes the
    /// current Time.time plus 20, and the first show succeeds after 21 s of engine time but not
    /// after 6 s.
    /// </summary>
    public static JsonNode interstitialTimes(this JsonNode cfg, int firstDelay, int cooldown) {
      cfg.ads()["interstitials"]["first-interstitial-delay"] = firstDelay;
      cfg.ads()["interstitials"]["cooldown-between-interstitials"] = cooldown;
      return cfg;
    }

    /// <summary>
    /// rightOrThrow makes a config that does not parse fail the test at once. Without a fallback
    /// argument, both fallback factories return none, so AdNetwork.Fallback can only appear when a
    /// test supplies one.
    /// </summary>
    public static LORVARELConfig parse(JsonNode cfg, FallbackAdsCfg fallback = null) => new LORVARELConfig(
      Config.parseJson(cfg.ToJsonString()).rightOrThrow, Option<DeviceGeocodingResult>.None,
      Option<ServerIPGeocodingResult>.None,
      fallback ?? new FallbackAdsCfg(() => Option<ShowInterstitialFn>.None, () => Option<BannerShowHideFns>.None),
      TimingNoOp.instance
    );

    /// <summary>
    /// No gender and no age; only the consent restriction varies.
    /// </summary>
    public static AdTargetingData targeting(ThingRestriction consent = ThingRestriction.Unrestricted) =>
      new AdTargetingData(Option<Gender>.None, Option<Age>.None, consent);

    /// The own ad net's views, loaded from the resources as the start loads them.
    public static LORVARELAdNetBannerAdView bannerView() =>
      LORVARELGameStart.view<LORVARELAdNetBannerAdView>("LORVARELAdNet BannerAdView").strict;
    public static LORVARELAdNetInterstitialAdView interstitialView() =>
      LORVARELGameStart.view<LORVARELAdNetInterstitialAdView>("LORVARELAdNet InterstitialAdView").strict;

    /// A fresh game: its own saved state, debug logging (as a developer's build reads it), the given platform.
    public static void freshGame(RuntimePlatform platform = RuntimePlatform.LinuxPlayer) {
      // A new GUID-named directory on each call, so state saved by an earlier test or an earlier
      // freshGame is never read.
      Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "lorvarel-ads-" + Guid.NewGuid());
      Log.d.level = Log.Level.DEBUG;
      Application.platform = platform;
      // The default answer is none; rewardedReportsWhetherTheVideoWasWatched swaps in true or
      // false answers to decide whether the video counts as watched.
      DevelQuestion.answerer = (title, question) => F.none<bool>();
      // The waterfall test sets this to false so that AdMob fetches fail, then back to true to let
      // the retry fill.
      AdRequest.fills = true;
      AndroidDevice.reset();
      // The SDK's callbacks, as a new process has them: none yet.
      foreach (var f in typeof(KidozSDK.Kidoz).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
    }

    /// Runs frames of 1/60 s (HTTP answers are seen on them) until `done`, for at most `seconds` of wall-clock time.
    public static void runUntil(Func<bool> done, double seconds) => Host.waitFor(done, seconds, 1 / 60f);

    /// <summary>
    /// The views are wrapped in F.lazy, so they are loaded from resources only when the initializer
    /// asks for them. The result is unwrapped with `.get`.
    /// </summary>
    public static LORVARELAds start(
      LORVARELConfig cfg, LORVARELAnalytics analytics, OperationMode mode = OperationMode.AllAds,
      ThingRestriction consent = ThingRestriction.Unrestricted
    ) => LORVARELAdsInitializer.initialize(
      cfg, analytics, TimingNoOp.instance, Log.d, targeting(consent),
      F.lazy(bannerView), F.lazy(interstitialView), mode
    ).get;
  }

  public class AdsTest : IDisposable {
    /// <summary>
    /// xUnit builds a new AdsTest for each test, so each test gets its own recorder and its own
    /// freshGame.
    /// </summary>
    readonly RecordingAnalytics analytics = new RecordingAnalytics();

    public AdsTest() { Ads.freshGame(); }
    /// <summary>
    /// Puts the platform back because the banner and back-off tests switch it to Android.
    /// </summary>
    public void Dispose() => Application.platform = RuntimePlatform.LinuxPlayer;

    [Fact]
    public void startsTheNetworksOfTheServedConfig() {
      // The server serves Host.serverData on a free port and records each request; `using` stops
      // it at the end of the test.
      using (var server = new StandInServer.Server(Host.freePort(), Host.serverData).start()) {
        // The config's `{base}` placeholders are replaced with this server's URL, so the networks
        // fetch from it.
        var ads = Ads.start(Ads.parse(Ads.config(server.baseUrl)), analytics);

        Assert.True(ads.networkInitialized(AdNetwork.TestNetwork));
        Assert.True(ads.networkInitialized(AdNetwork.LORVARELAdNet));
        // Not on this platform.
        Assert.False(ads.networkInitialized(AdNetwork.AdMob));
        Assert.False(ads.networkInitialized(AdNetwork.UnityAds));
        // The check is ordered: the successful init events must name TestNetwork and then
        // LORVARELAdNet, and nothing else.
        Assert.Equal(
          new[] { AdNetwork.TestNetwork, AdNetwork.LORVARELAdNet },
          analytics.ofType<AE_LORVARELAds_AdNetworkInit>().Where(e => e.success).Select(e => e.network)
        );

        // No rewarded ad is loaded yet right after start.
        Assert.False(ads.rewardedAdAvailable.value);
        // Waits up to 10 s of wall-clock time for the ad net's ad request to reach the server.
        Ads.runUntil(() => server.recordedFor("adnet").Any(r => r.path == "/adnet/ad"), 10);
        // A further 5.5 s of engine time before the rewarded ad counts as available, the same wait
        // rewardedReportsWhetherTheVideoWasWatched uses.
        EngineHost.run(5.5f);
        Assert.True(ads.rewardedAdAvailable.value);
      }
    }

    [Fact]
    public void noAdsModeStartsNothing() {
      var cfgAsked = false;
      // The config factory sets cfgAsked, so the test can prove that NoAds mode never asks for the
      // config.
      var cfgSubsystem = DelayedInitSubsystem.a(
        () => { cfgAsked = true; return F.some(Ads.parse(Ads.config())); }, F.some, "tlpgame", Log.d, analytics
      );
      // The other configs are immediate Unit values, so only the tlpgame subsystem matters here.
      var stage = new LORVARELGameLoader.ParseConfigsStageResult<Unit, Unit>(
        cfgSubsystem, new ImmediateConfigs<Unit, Unit>(F.unit, F.unit), Option<DeviceGeocodingResult>.None,
        Option<ServerIPGeocodingResult>.None, null
      );
      // The last argument is the mode function; it returns NoAds.
      var ads = stage.initLORVARELAds(
        null, TimingNoOp.instance, Ads.targeting(), F.lazy(Ads.bannerView),
        F.lazy(Ads.interstitialView), Log.d, analytics, () => OperationMode.NoAds
      );

      // No ads object, no config request and no network init event.
      Assert.True(ads.tryInit().isNone);
      Assert.False(cfgAsked);
      Assert.Empty(analytics.ofType<AE_LORVARELAds_AdNetworkInit>());
    }

    [Fact]
    public void interstitialWaitsForTheFirstDelayAndTheCooldown() {
      // Truncated to whole seconds because the delay field is written as an int.
      var start = (int) Time.time;
      var ads = Ads.start(Ads.parse(
        Ads.config().waterfall("interstitials", "test-network").interstitialTimes(start + 20, 30)
      ), analytics);
      // 6 s after start is still before the start + 20 delay.
      EngineHost.run(6);
      Assert.True(ads.showInterstitial("menu").isNone);

      // 21 s after start is past the delay.
      EngineHost.run(15);
      Assert.Equal(F.some(AdNetwork.TestNetwork), ads.showInterstitial("menu"));
      // The last field goes from 1 here to 2 at the second show further down.
      Assert.Contains(new AE_LORVARELAds_AdView(AdNetwork.TestNetwork, AdFormat.Interstitial, "menu", 1), analytics.events);
      var tried = analytics.ofType<AE_LORVARELAds_TryShowAd>().Last();
      Assert.Equal(AdFormat.Interstitial, tried.format);
      Assert.Equal(AdNetwork.TestNetwork, tried.filledWith.get.network);

      // Consumed and fetched again, but inside the cooldown.
      EngineHost.run(12);
      // Only 12 s have passed since the first show, inside the 30 s cooldown.
      Assert.True(ads.showInterstitial("menu").isNone);
      // 32 s after the first show, so the cooldown is over.
      EngineHost.run(20);
      // OnlyRewardedAds refuses interstitials even after the cooldown; returning to AllAds lets
      // the next call show.
      ads.mode.value = OperationMode.OnlyRewardedAds;
      Assert.True(ads.showInterstitial("menu").isNone);
      ads.mode.value = OperationMode.AllAds;
      Assert.Equal(F.some(AdNetwork.TestNetwork), ads.showInterstitial("menu"));
      Assert.Contains(new AE_LORVARELAds_AdView(AdNetwork.TestNetwork, AdFormat.Interstitial, "menu", 2), analytics.events);
    }

    [Fact]
    public void interstitialFallsBackWhenNoNetworkHasOne() {
      var fallbackShown = 0;
      // Counts its calls and reports success, so the test can see that the fallback ran exactly
      // once.
      var fallback = new FallbackAdsCfg(
        () => F.some(new ShowInterstitialFn(report => { fallbackShown++; return AdShowResult.success; })),
        () => Option<BannerShowHideFns>.None
      );
      // With a delay and cooldown of 0 and no engine time run, test-network has no ad loaded yet,
      // so the waterfall falls through to the fallback.
      var ads = Ads.start(Ads.parse(
        Ads.config().waterfall("interstitials", "test-network").interstitialTimes(0, 0), fallback
      ), analytics);

      Assert.Equal(F.some(AdNetwork.Fallback), ads.showInterstitial("menu"));
      Assert.Equal(1, fallbackShown);
    }

    [Fact]
    public void rewardedReportsWhetherTheVideoWasWatched() {
      var ads = Ads.start(Ads.parse(Ads.config().waterfall("incentivized", "test-network")), analytics);
      // Nothing is fetched yet, so a rewarded show returns none.
      Assert.True(ads.showRewarded("shop").isNone);
      EngineHost.run(5.5f);
      Assert.True(ads.rewardedAdAvailable.value);
      // NoAds makes the ad unavailable and refuses the show; OnlyRewardedAds allows it again.
      ads.mode.value = OperationMode.NoAds;
      Assert.False(ads.rewardedAdAvailable.value);
      Assert.True(ads.showRewarded("shop").isNone);
      ads.mode.value = OperationMode.OnlyRewardedAds;

      DevelQuestion.answerer = (title, question) => F.some(true);
      // The answerer's true becomes videoWatched, and an IncentivizedView event with fullView for
      // "shop" is recorded.
      var watched = ads.showRewarded("shop").get;
      Assert.Equal(AdNetwork.TestNetwork, watched.network);
      Assert.Equal(F.some(true), watched.videoWatched.value);
      Assert.Contains(analytics.ofType<AE_LORVARELAds_IncentivizedView>(), e => e.fullView && e.screenName == "shop");

      // 11 s of engine time lets the consumed ad be fetched again before the second show.
      EngineHost.run(11);
      DevelQuestion.answerer = (title, question) => F.some(false);
      Assert.Equal(F.some(false), ads.showRewarded("shop").get.videoWatched.value);
    }

    [Fact]
    public void bannerShowsAndHidesWhenTheModeLeavesAllAds() {
      // Runs freshGame again with Android so AdMob can start; this also gives the test another new
      // data directory.
      Ads.freshGame(RuntimePlatform.Android);
      var ads = Ads.start(Ads.parse(Ads.config().allWaterfalls("admob")), analytics);
      // Half a second lets the AdMob banner load before the first show.
      EngineHost.run(0.5f);

      Assert.Equal(F.some(AdNetwork.AdMob), ads.showBanner("game"));
      Assert.Equal(F.some(AdNetwork.AdMob), ads.bannerShowing.value);
      // Leaving AllAds hides the banner at once, and showBanner refuses while the mode stays out
      // of AllAds.
      ads.mode.value = OperationMode.OnlyRewardedAds;
      Assert.True(ads.bannerShowing.value.isNone);
      Assert.True(ads.showBanner("game").isNone);
      ads.mode.value = OperationMode.AllAds;
      // After returning to AllAds, half a second passes before the banner is shown again.
      EngineHost.run(0.5f);
      Assert.Equal(F.some(AdNetwork.AdMob), ads.showBanner("game"));
      // hideBanner clears bannerShowing to none.
      ads.hideBanner();
      Assert.True(ads.bannerShowing.value.isNone);
    }

    [Fact]
    public void waterfallSkipsANetworkThatFailedAndRetriesItAfterItsBackOff() {
      Ads.freshGame(RuntimePlatform.Android);
      // Every AdMob request fails from here until fills is set back to true.
      AdRequest.fills = false;
      // AdMob comes first in the waterfall, so test-network is used only while AdMob is skipped.
      var ads = Ads.start(Ads.parse(
        Ads.config().waterfall("interstitials", "admob", "test-network").interstitialTimes(0, 0)
      ), analytics);
      EngineHost.run(5.5f);
      // The failed AdMob fetch is reported with the Fail kind.
      Assert.Contains(analytics.ofType<AE_LORVARELAds_AdFetch>(),
        e => e.network == AdNetwork.AdMob && e.kind == AdFetchReportState.Fail);
      // The waterfall skips the failed AdMob and serves test-network.
      Assert.Equal(F.some(AdNetwork.TestNetwork), ads.showInterstitial("menu"));

      AdRequest.fills = true;
      // After 31 s of engine time AdMob has been retried and filled, and being first in the
      // waterfall, it wins the next show.
      EngineHost.run(31);
      Assert.Equal(F.some(AdNetwork.AdMob), ads.showInterstitial("menu"));
      // A tenth of a second lets the Shown event arrive after the show call returns.
      EngineHost.run(0.1f);
      Assert.Contains(new AE_LORVARELAds_InterstitialDisplayed(AdNetwork.AdMob, "menu", AdEvent.Shown), analytics.events);
    }
  }
}
