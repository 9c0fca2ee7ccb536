/*
 * Checks the ads layer against the network integrations. Some networks are SDK classes whose
 * public static fills field decides whether they have fill. Others are Java bridges on a recorded
 * Android device, where a test answers method calls and fires the registered listener proxies by
 * hand. Each test starts from Ads.freshGame on Android, builds a config whose waterfalls name the
 * networks under test, and steps engine time to drive loads, reloads and timeouts. Dispose sets
 * the platform back to LinuxPlayer and turns fills back on, since both are static state that later
 * tests see.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using Xunit;

namespace LORVARELGame.Tests {
  public class AdNetworksTest : IDisposable {
    /// <summary>
    /// Collects the events the ads report; the load-failure test looks up its fetch event here.
    /// </summary>
    readonly RecordingAnalytics analytics = new RecordingAnalytics();

    public AdNetworksTest() { Ads.freshGame(RuntimePlatform.Android); }
    public void Dispose() {
      Application.platform = RuntimePlatform.LinuxPlayer;
      // Undoes any sdkFills(false) of the test, since those fields are static.
      sdkFills(true);
    }

    /// Turns the fill of every ad SDK stand-in but AdMob's on or off.
    static void sdkFills(bool on) {
      // Scans every type in the assembly of the SDK classes; the null-conditional skips types with
      // no public static fills field. The excluded type keeps its fill on, so its network can
      // still serve the banner after the others go dry.
      foreach (var type in typeof(KidozSDK.Kidoz).Assembly.GetTypes().Where(t => t != typeof(GoogleMobileAds.Api.AdRequest)))
        type.GetField("fills", BindingFlags.Public | BindingFlags.Static)?.SetValue(null, on);
    }

    /// <summary>
    /// Every test starts its ads here, so interstitialTimes(0, 0) is applied to each config before
    /// parsing.
    /// </summary>
    LORVARELAds start(JsonNode cfg) => Ads.start(Ads.parse(cfg.interstitialTimes(0, 0)), analytics);

    /// <summary>
    /// Takes argument arg of the latest recorded call, so the listener of the most recent load is
    /// the one fired.
    /// </summary>
    static AndroidJavaProxy listener(string javaClass, string method, int arg) =>
      (AndroidJavaProxy) AndroidDevice.callsTo(javaClass, method).Last().args[arg];

    /// <summary>
    /// Counts calls with that member name across all Java classes.
    /// </summary>
    static int javaCalls(string method) => AndroidDevice.calls.Count(c => c.member == method);

    /// The networks whose SDKs (stand-ins) load and show on their own: every format the network has is served; once the
    /// network has no fill, the banner comes from the next network.
    [Theory]
    [InlineData("admob", true, true, true)]
    [InlineData("applovin", true, true, false)]
    [InlineData("kidoz", true, true, true)]
    [InlineData("unityads", true, true, false)]
    [InlineData("supersonic", true, true, false)]
    [InlineData("amazon", false, false, true)]
    [InlineData("chartboost", true, true, false)]
    [InlineData("ogury", true, false, false)]
    [InlineData("superawesome", true, false, true)]
    [InlineData("superawesome-video", true, true, false)]
    [InlineData("aerserv", true, true, true)]
    [InlineData("mobvista", true, false, false)]
    [InlineData("mobvista-video", true, true, false)]
    public void sdkNetworkServesItsFormats(string name, bool interstitial, bool rewarded, bool banner) {
      // Maps the row's config name back to its AdNetwork; Single throws if the name is absent or
      // repeated.
      var network = AdNetwork_.map.Single(kv => kv.Value == name).Key;
      // The banner waterfall puts the network under test first and "admob" second.
      var ads = start(Ads.config().allWaterfalls(name).waterfall("banner", name, "admob"));
      Assert.True(ads.networkInitialized(network));
      EngineHost.run(5.5f);

      // Rows with interstitial false expect no show at all.
      Assert.Equal(interstitial ? network.some() : Option<AdNetwork>.None, ads.showInterstitial("level"));
      EngineHost.run(1);
      Assert.Equal(rewarded, ads.rewardedAdAvailable.value);
      // The body runs only when a rewarded show started. It checks that input is disabled with a
      // spinner during the show and enabled again after one second.
      foreach (var shown in ads.showRewarded("level")) {
        Assert.Equal(network, shown.network);
        Assert.Equal(AdNetworkSignals.DisableUIInput.WithSpinner, ads.signals.disableUiInput.value);
        EngineHost.run(1);
        Assert.Equal(F.some(true), shown.videoWatched.value);
        Assert.Equal(AdNetworkSignals.DisableUIInput.False, ads.signals.disableUiInput.value);
      }
      // A network without banners leaves the banner to the second network of its waterfall.
      Assert.Equal((banner ? network : AdNetwork.AdMob).some(), ads.showBanner("level"));
      if (network == AdNetwork.Kidoz) Assert.True(KidozSDK.Kidoz.bannerVisible);
      ads.hideBanner();
      // With fills off, after 5.5 s the second network serves the banner even for rows whose
      // network has banners.
      sdkFills(false);
      EngineHost.run(5.5f);
      Assert.Equal(AdNetwork.AdMob.some(), ads.showBanner("level"));
      ads.hideBanner();
    }

    [Fact]
    public void javaBridgedNetworkServesWhatTheDeviceLoads() {
      const string binding = "com.generated.facebook_audience.FacebookAudienceBinding";
      var ads = start(Ads.config().allWaterfalls("facebook-audience"));
      // From here on every ready query answers true, yet nothing shows until the interstitial
      // listener reports a load.
      AndroidDevice.answer("java.lang.Object", "ready", true);
      Assert.True(ads.showInterstitial("level").isNone);

      // Argument 1 of the _interstitial call is the listener; firing onAdLoaded makes an
      // interstitial available.
      listener(binding, "_interstitial", 1).Invoke("onAdLoaded", new object[0]);
      Assert.Equal(F.some(AdNetwork.FacebookAudience), ads.showInterstitial("level"));
      Assert.Equal(1, javaCalls("show"));

      var rewarded = listener(binding, "_rewarded", 1);
      rewarded.Invoke("onAdLoaded", new object[0]);
      var closedEarly = ads.showRewarded("level").get.videoWatched;
      // Closed before completion, so watched settles to Some(false).
      rewarded.Invoke("onRewardedVideoClosed", new object[0]);
      Assert.Equal(F.some(false), closedEarly.value);

      EngineHost.run(5.5f);
      rewarded.Invoke("onAdLoaded", new object[0]);
      var watched = ads.showRewarded("level").get.videoWatched;
      rewarded.Invoke("onRewardedVideoCompleted", new object[0]);
      Assert.Equal(F.some(true), watched.value);

      // The device never answers: timed out.
      EngineHost.run(5.5f);
      rewarded.Invoke("onAdLoaded", new object[0]);
      var timedOut = ads.showRewarded("level").get.videoWatched;
      // No callback follows: the result is still unset after 9 s and Some(false) by 10.5 s, so the
      // timeout lies between those times.
      EngineHost.run(9);
      Assert.True(timedOut.value.isNone);
      EngineHost.run(1.5f);
      Assert.Equal(F.some(false), timedOut.value);

      // The _banner call passes its listener as argument 3.
      listener(binding, "_banner", 3).Invoke("onAdLoaded", new object[0]);
      Assert.Equal(F.some(AdNetwork.FacebookAudience), ads.showBanner("level"));
      ads.hideBanner();
      Assert.Equal(1, javaCalls("hide"));
    }

    [Fact]
    public void loadFailureMovesTheWaterfallOn() {
      const string binding = "com.generated.facebook_audience.FacebookAudienceBinding";
      var ads = start(Ads.config().waterfall("interstitials", "facebook-audience", "admob"));
      // Error 1001 with "No fill" is reported as a NoFill fetch event for that network.
      listener(binding, "_interstitial", 1).Invoke("onAdError", new object[] { 1001, "No fill" });
      Assert.Contains(analytics.ofType<AE_LORVARELAds_AdFetch>(),
        e => e.network == AdNetwork.FacebookAudience && e.kind == AdFetchReportState.NoFill);
      // Half a second later, the waterfall's next network has an interstitial.
      EngineHost.run(0.5f);
      Assert.Equal(F.some(AdNetwork.AdMob), ads.showInterstitial("level"));
    }

    [Fact]
    public void expiredAdIsFetchedAgain() {
      var ads = start(Ads.config().waterfall("incentivized", "loopme"));
      var ready = false;
      // The answer is a function, so each later change of ready changes what the next ready query
      // returns.
      AndroidDevice.answer("java.lang.Object", "ready", _ => ready);
      var rewarded = listener("com.lorvarel.loopme.UnityBridge", "createInterstitial", 1);
      // Loads counted before the expiry, to check that it causes exactly one more.
      var loads = javaCalls("load");
      ready = true;
      rewarded.Invoke("onAdLoadSucceeded", new object[0]);
      Assert.True(ads.rewardedAdAvailable.value);

      ready = false;
      rewarded.Invoke("onAdExpire", new object[0]);
      Assert.False(ads.rewardedAdAvailable.value);
      Assert.Equal(loads + 1, javaCalls("load"));
      ready = true;
      rewarded.Invoke("onAdLoadSucceeded", new object[0]);
      Assert.True(ads.rewardedAdAvailable.value);
    }

    [Fact]
    public void unityAdsOnIOSGetsConsentThroughItsMetaData() {
      // Set before start; Dispose sets the platform back.
      Application.platform = RuntimePlatform.IPhonePlayer;
      Assert.True(start(Ads.config().allWaterfalls("unityads")).networkInitialized(AdNetwork.UnityAds));
      // On iOS, consent goes into the Advertisement metadata, and the Android MetaData binding
      // gets no call.
      Assert.Equal("true", UnityEngine.Advertisements.Advertisement.metaData["gdpr"].values["consent"]);
      Assert.Empty(AndroidDevice.callsTo("com.generated.unityads.MetaDataBinding", "setGDPRConsent"));
    }

    [Fact]
    public void networkNeedingConsentStaysOffWithoutIt() {
      var cfg = Ads.parse(Ads.config().allWaterfalls("ogury"));
      // RestrictedByUser keeps the network uninitialized, while the default consent of Ads.start
      // initializes it.
      Assert.False(Ads.start(cfg, analytics, consent: ThingRestriction.RestrictedByUser).networkInitialized(AdNetwork.OGury));
      Assert.True(Ads.start(cfg, analytics).networkInitialized(AdNetwork.OGury));
    }

    [Fact]
    public void kidozOfferwallShowsAndHidesItsPanel() {
      var cfg = Ads.config();
      // Replaces the enabled offerwalls with a single entry of weight 1.
      cfg["tlpgame"]["offerwalls"]["enabled"] = JsonNode.Parse("[{\"type\": \"kidoz\", \"weight\": 1}]");
      var ads = start(cfg);
      var offerwall = ads.offerwall.get.strict.fns.rightValue.get;

      offerwall.enable();
      // The panel shows after 0.5 s of frames, and disable hides it with no frames run.
      EngineHost.run(0.5f);
      Assert.True(KidozSDK.Kidoz.panelVisible);
      offerwall.disable();
      Assert.False(KidozSDK.Kidoz.panelVisible);
    }
  }
}
