/*
 * Exercises the fallback ads, the game's own promotions that fill in when no ad network has an ad.
 * Interstitial and banner controllers are built from resources with a no-op timing, and the tests
 * drive them by running engine time and clicking view buttons. Each test checks which app's
 * texture the view shows, the store URL a click opens with its referrer, and the analytics events
 * recorded. Apps the Android device reports as installed are skipped. With an empty ad list the
 * ads setup answers with the fallback network.
 */
using System;
using System.IO;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.FallbackAds.controllers;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using Xunit;

namespace LORVARELGame.Tests {
  public class FallbackAdsTest : AdsFixture {
    const string STORE = "https://play.google.com/store/apps/details?id=com.beltelor.";
    /// <summary>
    /// xUnit makes a new test class instance for each test, so this list starts empty every time;
    /// the count checked inside the loop below relies on that.
    /// </summary>
    readonly RecordingAnalytics analytics = new RecordingAnalytics();

    /// <summary>
    /// Gives None when no app is left to advertise, as the installed-apps test shows once both apps
    /// are installed.
    /// </summary>
    Option<FallbackInterstitialAdsController> interstitials(LORVARELAdNetInterstitialAdView view) =>
      FallbackInterstitialAdsController.createFromResources(
        TimingNoOp.instance, analytics, F.lazy(() => new LORVARELAdNetInterstitialController(view))
      );

    /// <summary>
    /// Two seconds of engine time let the view load its image first. The texture is named after the
    /// promoted app's bundle identifier, so the name tells which app is shown.
    /// </summary>
    static string shown(LORVARELAdNetInterstitialAdView view) {
      EngineHost.run(2);
      return view.image.texture.name;
    }

    /// <summary>
    /// Makes Android's installed-package list answer with these packages: size gives the count,
    /// get(i) gives one object per package, and each object's packageName is its string. It
    /// switches the platform to Android, so callers must restore it and reset the device answers.
    /// </summary>
    static void installed(params string[] packages) {
      Application.platform = RuntimePlatform.Android;
      AndroidDevice.answer("java.lang.Object", "size", packages.Length);
      // The index handed to get arrives as an object in c.args[0], hence the cast.
      AndroidDevice.answer("java.lang.Object", "get", c => new AndroidJavaObject(packages[(int) c.args[0]]));
      foreach (var p in packages) AndroidDevice.answer(p, "packageName", p);
    }

    [Fact]
    public void interstitialsComeInTurnAcrossRunsAndClickToTheStoreWithAReferrer() {
      var view = Ads.interstitialView();
      interstitials(view).get.interstitialFn(evt => {});
      Assert.Equal("com.beltelor.racer", shown(view));
      click(view.downloadGameButton);
      // The referrer value is URL-encoded as a whole: %3D is '=' and %26 is '&'. The medium names
      // the interstitial placement.
      Assert.Equal(
        STORE + "racer&referrer=utm_source%3Dlorvarel-example%26utm_medium%3Dfallback_interstitial",
        Application.openedURLs.Last()
      );
      // The click records its own event after the shown event, and both carry kind and
      // bundle_identifier in their Firebase parameters.
      Assert.Equal(new[] { "shown com.beltelor.racer", "clicked com.beltelor.racer" }, analytics.events
        .Select(e => ((AE_LORVARELAds_FallbackInterstitial) e).firebaseParams())
        .Select(p => p["kind"].aValue.get + " " + p["bundle_identifier"].aValue.get));

      // The next run goes on from the stored index.
      EngineHost.run(1);
      // A fresh view and controller still pick up the index stored by the previous run, so the
      // next app follows.
      var next = Ads.interstitialView();
      interstitials(next).get.interstitialFn(evt => {});
      Assert.Equal("com.beltelor.puzzle", shown(next));
    }

    [Fact]
    public void appsAlreadyInstalledAreLeftOut() {
      // The finally block puts back a non-Android platform and clears the device answers, so later
      // tests see no installed packages.
      try {
        installed("com.beltelor.racer");
        var view = Ads.interstitialView();
        interstitials(view).get.interstitialFn(evt => {});
        // The installed racer is skipped, so the rotation lands on puzzle.
        Assert.Equal("com.beltelor.puzzle", shown(view));
        installed("com.beltelor.puzzle", "com.beltelor.racer");
        Assert.True(interstitials(Ads.interstitialView()).isNone);
      }
      finally {
        Application.platform = RuntimePlatform.LinuxPlayer;
        AndroidDevice.reset();
      }
    }

    [Fact]
    public void bannersRotateInTurnAndClickToTheStoreWithAReferrer() {
      var view = Ads.bannerView();
      // Each banner stays up for five seconds, so the run(5) below moves on to the next app.
      view.showNextBannerAfterXSec = 5;
      var fns = FallbackBannerAdsController.createFromResources(TimingNoOp.instance, F.lazy(() => view)).get
        .bannerShowHideFn;
      fns.show();
      EngineHost.run(1);
      Assert.True(view.canvas.gameObject.activeSelf);
      Assert.Equal("com.beltelor.racer", view.image.texture.name);
      EngineHost.run(5);
      Assert.Equal("com.beltelor.puzzle", view.image.texture.name);
      click(view.downloadGameButton);
      // The medium fallback_banner tells a banner click apart from an interstitial click.
      Assert.Equal(
        STORE + "puzzle&referrer=utm_source%3Dlorvarel-example%26utm_medium%3Dfallback_banner",
        Application.openedURLs.Last()
      );
      fns.hide();
      Assert.False(view.canvas.gameObject.activeSelf);
    }

    [Fact]
    public void fallbackIsShownWhenNoNetworkHasAnAd() {
      // An empty JSON array leaves the ad network with no ads, so every request falls through to
      // the fallback.
      File.WriteAllText(data("adnet/ads.json"), "[]");
      var interstitialView = Ads.interstitialView();
      var bannerView = Ads.bannerView();
      var fallbackInterstitials = interstitials(interstitialView);
      var fallbackBanners = FallbackBannerAdsController.createFromResources(
        TimingNoOp.instance, F.lazy(() => bannerView)
      );
      // Each function maps the controller Option, so a controller that could not be built gives
      // None instead of a show function.
      var fallback = new FallbackAdsCfg(
        () => fallbackInterstitials.map(c => c.interstitialFn), () => fallbackBanners.map(c => c.bannerShowHideFn)
      );

      var a = ads(config(null, fallback));
      // A dozen in a row, each closed, and on until the random drop animation has come.
      var drops = 0;
      // The loop runs at least 12 times and keeps going, up to 40, until the randomly chosen drop
      // animation has appeared once. For example, if the first drop comes at i = 17, the loop ends
      // after 18 shows.
      for (var i = 0; i < 12 || drops == 0 && i < 40; i++) {
        Assert.Equal(AdNetwork.Fallback, a.showInterstitial("level-end").get);
        if (dropsIn(interstitialView)) drops++;
        // The stored index moves on with every show, so even rounds show racer and odd rounds show
        // puzzle.
        Assert.Equal(i % 2 == 0 ? "com.beltelor.racer" : "com.beltelor.puzzle", shown(interstitialView));
        click(interstitialView.exitButton);
        EngineHost.run(1);
        Assert.False(interstitialView.gameObject.activeSelf);
        // Each show adds exactly one event. Closing with the exit button adds none.
        Assert.Equal(i + 1, analytics.ofType<AE_LORVARELAds_FallbackInterstitial>().Count());
      }
      Assert.NotEqual(0, drops);
      Assert.Equal(AdNetwork.Fallback, a.showBanner("menu").get);
      EngineHost.run(1);
      Assert.True(bannerView.canvas.gameObject.activeSelf);

      // Turning off fallback-enabled for banners in the config makes showBanner give None, even
      // though a fallback is supplied.
      var noBannerFallback = ads(config(json => json["tlpgame"]["ads"]["banner"]["fallback-enabled"] = false, fallback));
      Assert.True(noBannerFallback.showBanner("menu").isNone);
    }
  }
}
