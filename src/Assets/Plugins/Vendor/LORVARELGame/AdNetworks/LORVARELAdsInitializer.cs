/*
 * Gives ad formats their text labels and builds the ads object. It also wires debug console
 * actions and combined signals into the game's global sound, pause and UI-input settings. Inside a
 * timing frame scope, it first registers console test actions that download a sample image or
 * video and play it through an interstitial controller. It then creates the ads implementation
 * with a factory for real controllers. Last, it folds the ads object's signals together with
 * console-driven signals, so either source can mute sound, pause or block input.
 */
using System;
using com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELGame.LORVARELGameAds;
using com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public static class AdFormat_ {
    public static readonly Str<AdFormat> str =
      new Str.LambdaStr<AdFormat>(f => {
        switch (f) {
          case AdFormat.Banner: return "banner";
          case AdFormat.Interstitial: return "interstitial";
          // Rewarded maps to the label "incentivized", not "rewarded".
          case AdFormat.Rewarded: return "incentivized";
          // Any value outside the three known cases goes to F.matchErr with the enum name and the
          // value's text.
          default: return F.matchErr<string>(nameof(AdFormat), f.ToString());
        }
      });
  }

  public static class LORVARELAdsInitializer {
    /// <summary>
    /// The only return in this method wraps the ads object in Some, so callers get Some from this
    /// code.
    /// </summary>
    public static Option<LORVARELAds> initialize(
      LORVARELConfig configuration, LORVARELAnalytics analytics, ITiming timing, ILog log,
      AdTargetingData targetingData, LazyVal<LORVARELAdNetBannerAdView> bannerAdView,
      LazyVal<LORVARELAdNetInterstitialAdView> interstitialAdView, OperationMode initialMode
    ) {
      using (timing.frameScope("ads")) {
        // This handler runs each time the console is shown and registers two test actions under
        // the interstitial controller's name; both use fixed sample URLs and ignore the ad events
        // they receive.
        DConsole.instance.onShow += dc => {
          const string name = nameof(LORVARELAdNetInterstitialController);
          var dcr = dc.registrarFor(name);
          var imageUrl = new Url("https://www.w3schools.com/html/pulpitrock.jpg");
          var videoUrl = new Url("http://techslides.com/demos/sample-videos/small.mp4");
          var clickUrl = new Url("http://www.beltelor.com");

          dcr.register("Interstitial", () => {
            var disposable =
              FileManagement.downloadStaticImage(Option<FilesystemDataCache>.None, imageUrl, log);
            // The console is closed before the ad is shown; rightOrThrow unwraps the download
            // result, and the texture is disposed only after the display future completes.
            disposable.future.onComplete(v => {
              dc.destroy();
              var newController = new LORVARELAdNetInterstitialController(interstitialAdView.strict);
              var texture = v.rightOrThrow;
              newController.startDisplayImage(
                evt => { }, texture.value, clickUrl
              ).onComplete(_ => texture.Dispose());
            });
          });

          // This ref is created once per console show and read when the video action fires, so the
          // toggle applies to the next test video.
          var allowSkipping = Ref.a(true);
          dcr.registerToggle("Video allow skipping", allowSkipping);

          dcr.register("Video", () => {
            var disposable = FileManagement.downloadVideo(
              FileManagement.rewardedCache.strict.get, videoUrl,
              imageUrl, _ => { }, log
            );

            disposable.result.onComplete(v => {
              dc.destroy();
              var newController = new LORVARELAdNetInterstitialController(interstitialAdView.strict);
              var videoResult = v.rightOrThrow;
              newController.startDisplayVideo(
                evt => { }, new Uri(videoResult.video), videoResult.followUpImage.value, clickUrl, allowSkipping.value
              ).onComplete(displayResult => {
                // The follow-up image stays alive until the ad is closed, not just until display
                // starts, because it is still shown after the video.
                displayResult.adClosed.onComplete(_ => videoResult.followUpImage.Dispose());
              });
            });
          });
        };
        
        // The factory turns LORVARELAdsControllersArgs into real controllers, so the controller
        // implementation is chosen here.
        var ads = new LORVARELAdsImpl(
          configuration, analytics, targetingData, initialMode,
          bannerAdView, interstitialAdView,
          timing, args => new LORVARELAdsControllersReal(args)
        );
        // This runs before the ads object is returned, so the global sound, pause and input
        // settings are bound before callers use it.
        setupDisablers(ads, log);
        return F.some<LORVARELAds>(ads);
      }
    }

    /// <summary>
    /// Builds console-controlled signals, merges them with the ads signals, and binds the result to
    /// game sound, the pause clock and UI blocking, with subscriptions registered on ads.tracker.
    /// </summary>
    static void setupDisablers(LORVARELAds ads, ILog log) {
      var disableSoundRx = RxRef.a(false);
      var disableUiInput = RxRef.a(AdNetworkSignals.DisableUIInput.False);
      // Console signals start with sound on and UI input enabled; the last two signals are
      // constant false, so they never drive the values they feed in the fold.
      var consoleSignals = new AdNetworkSignals(disableUiInput, disableSoundRx, RxVal.cached(false), RxVal.cached(false));

      DConsole.instance.onShow += (dc) => {
        var dConsoleRegistrar = dc.registrarFor("LORVARELGame");
        foreach (var boolValue in DConsole.bools) {
          // The label shows the inverse of the stored flag: "game sound=False" sets disableSoundRx
          // to true.
          dConsoleRegistrar.register($"game sound={!boolValue}", () => {
            disableSoundRx.value = boolValue;
          });
        }
        foreach (var disableUIInput in EnumUtils.GetValues<AdNetworkSignals.DisableUIInput>()) {
          dConsoleRegistrar.register($"disable ui input={disableUIInput}", () => {
            disableUiInput.value = disableUIInput;
          });
        }
      };
      
      if (log.isDebug()) log.debug($"DConsole signals: {consoleSignals}");
      if (log.isDebug()) log.debug($"Ads signals: {ads.signals}");

      // Combine signals
      var signals =
        new[] { ads.signals, consoleSignals }
        .fold();

      // Set global settings using signals
      LORVARELGame.disableGameSound(ads.tracker, signals.disableGameSound, log);
      signals.pauseApplication.subscribe(ads.tracker,
        disable => RealTimeButPauseWhenAdIsShowing.instance.setPaused(disable)
      );
      // A disabled state becomes Some BlockUI, otherwise None; for example, WithSpinner yields a
      // BlockUI with showSpinner true.
      var disableUiInputRx = signals.disableUiInput.map(
        disableInput =>
          AdNetworkSignalsExts.isDisabled(disableInput)
          .opt(new BlockUI(showSpinner: disableInput == AdNetworkSignals.DisableUIInput.WithSpinner))
      );
      LORVARELGame.disableUIInput(ads.tracker, disableUiInputRx, log);

      DConsole.instance.onShow += dc => {
        const string name = nameof(LORVARELGame);
        var dcr = dc.registrarFor(name);
        // These actions return the current signal objects so the console can display them.
        dcr.register("log disableGameSound", () => signals.disableGameSound);
        dcr.register("log disableUiInputRx", () => disableUiInputRx);
      };
    }
  }
}
