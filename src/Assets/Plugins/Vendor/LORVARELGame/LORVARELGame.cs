/*
 * Bootstraps the game's shared services and developer tooling. The static constructor resolves the
 * app version. gameStart does one-time startup: it reads the log level, initialises error
 * reporting, reports the referrer and install postback, turns on the error overlay, checks the
 * video shaders and can ask for Android permissions. The instance constructor sets up screen
 * orientation and sleep, applies the GA whitelist once configuration arrives, starts Tesonet and
 * registers debug console panels that a input sequence opens. The static helpers bind observables
 * to a volume fade and to an input-blocking overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Android;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.tesonet;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Components.errors_in_your_face;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Concurrent.unity_web_request;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Logger.Reporting;
using com.beltelor.LORVARELLib.Net;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace com.beltelor.LORVARELGame {
  public class LORVARELGame {
    /// <summary>
    /// Stays null on platforms other than the editor and Android, because the static constructor
    /// assigns only those two cases.
    /// </summary>
    public static readonly string appVersion;
    /// <summary>
    /// Persisted in player prefs with a default of false; toggled from the "Ads" debug console
    /// panel.
    /// </summary>
    public static readonly PrefVal<bool> adNetworkLogging =
      PrefVal.player.boolean("LORVARELGame_adNetworkLogging", false);
    public static readonly PrefVal<bool> adNetworkTestMode =
      PrefVal.player.boolean("LORVARELGame_adNetworkTestMode", false);

    /// <summary>
    /// Runs once, before the first use of any static member or instance, so the version is logged
    /// at most once per process.
    /// </summary>
    static LORVARELGame() {
      if (Application.isEditor) appVersion = "editor";
      else if (Application.platform == RuntimePlatform.Android) {
        appVersion = AndroidActivity.versionName;
      }
      Log.d.info("App version: " + appVersion);
      Log.d.info("Unity version: " + Application.unityVersion);
    }

    // Lazy so no backtrace hooks are registered untill is explicitly requested
    static readonly LazyVal<Unit> errorsInYourFaceLazy = F.lazy(() => {
      // Lets the overlay be turned on in a release build and kept across launches; debug builds
      // and the editor enable it whatever this pref holds.
      var eiyfEnabled = PrefVal.player.boolean(
        "ErrorsInYourFace_enabled", false
      );
      var eiyf = new ErrorsInYourFace.Init(10000) {
        enabled = Debug.isDebugBuild || Application.isEditor || eiyfEnabled.value
      };
      // The lazy body runs once, so this handler is added once; it then rebuilds the panel every
      // time the console is shown.
      DConsole.instance.onShow += dc => {
        var registrar = dc.registrarFor(nameof(ErrorsInYourFace));
        registrar.registerToggle(
          "Enabled now", () => eiyf.enabled, v => eiyf.enabled = v
        );
        registrar.registerToggle("Enabled PrefVal", eiyfEnabled);
        // Adds one button per LogType value, each logging a test message at that level so the
        // overlay's reaction can be checked.
        foreach (var logType in EnumUtils.GetValues<LogType>()) {
          registrar.register($"Test {logType}", () =>
            DebugUtils.log(logType, $"{logType} test.")
          );
        }
      };
      return F.unit;
    });

    /// <summary> Enable ErrorsInYourFace error notifications </summary>
    [PublicAPI]
    public static void initErrorsInYourFace() =>
      errorsInYourFaceLazy.strict.forSideEffects();

    /// <summary>
    /// Immutable holder of GA tracking ids, application name and version, set only through the
    /// constructor.
    /// </summary>
    public struct GoogleAnalyticsInitData {
      public readonly string[] trackingIds;
      public readonly string applicationName;
      public readonly string applicationVersion;

      public GoogleAnalyticsInitData(string[] trackingIds, string applicationName, string applicationVersion) {
        this.trackingIds = trackingIds;
        this.applicationName = applicationName;
        this.applicationVersion = applicationVersion;
      }
    }

    /// <summary>
    /// Bundles the app info, Sentry DSN, the unique-errors switch and callbacks that add tags and
    /// extras to reports.
    /// </summary>
    public struct ErrorReportingData {
      public readonly ErrorReporter.AppInfo appInfo;
      public readonly SentryAPI.DSN sentryDsn;
      public readonly bool onlySendUniqueErrors;
      public readonly Act<SentryAPI.ExtraData.AddTag> addTags;
      public readonly Act<SentryAPI.ExtraData.AddExtra> addExtras;

      public ErrorReportingData(ErrorReporter.AppInfo appInfo, SentryAPI.DSN sentryDsn, bool onlySendUniqueErrors, Act<SentryAPI.ExtraData.AddTag> addTags, Act<SentryAPI.ExtraData.AddExtra> addExtras) {
        this.appInfo = appInfo;
        this.sentryDsn = sentryDsn;
        this.onlySendUniqueErrors = onlySendUniqueErrors;
        this.addTags = addTags;
        this.addExtras = addExtras;
      }
    }

    public readonly LORVARELAnalytics analytics;
    /// <summary>
    /// Equals Unity's SleepTimeout.NeverSleep, so by default the screen never dims while the game
    /// runs.
    /// </summary>
    const int DEFAULT_SLEEP_TIMEOUT = -1;

    /// <summary>
    /// Set only at the end of gameStart, after every step there has run without throwing.
    /// </summary>
    static bool gameStartCalled;

    /// <summary>
    /// A second call returns an already completed future and does nothing. The flag is set before
    /// the permission future finishes, so a second call made while permissions are still pending
    /// also returns at once.
    /// </summary>
    public static Future<Unit> gameStart(
      LORVARELAnalytics analytics,
      Option<AndroidPermissionAskerSettings> permissionAskerSettings
    ) {
      // Don't let us run gameStart twice.
      if (gameStartCalled) return Future.successful(F.unit);

      // Reads the log level before error reporting and analytics start, so their setup logs at the
      // chosen level.
      var noScopeLog = Log.@default;
      ReadLogLevel.readLogLevel(noScopeLog);
      LORVARELErrorReporting.init();
      RocqAnalytics.instance.initialize();

      // Referrer
      analytics.report(new AE_TextureSupport());
      // The persisted referrerReported value is passed in so the referrer can be reported only
      // once across launches.
      LORVARELAnalyticsReportReferrer.report(
        analytics, LORVARELAnalyticsReportReferrer.referrerReported, LORVARELAnalyticsGAClient.referrer
      );

      // Option iteration runs the body zero or one times, so without a referrer no install
      // tracking happens.
      foreach (var referrer in LORVARELAnalyticsGAClient.referrer) {
        tryReportAdsInstallTracking(referrer);
      }

      initErrorsInYourFace();
      // The shader check runs only when Parts.tlpgame_ads is true.
      if (Parts.tlpgame_ads) checkVideoDecoderShaders();
      // With no settings the fold yields a completed future; otherwise the result completes when
      // the permission request does.
      var res = permissionAskerSettings.fold(Future.successful(F.unit), settings =>
        AndroidPermissionAsker.instance.askForDangerousPermissions(
          GeneratedBuildInfo.bundleIdentifier, settings
        )
      );
      gameStartCalled = true;
      return res;
    }

    static void checkVideoDecoderShaders() {
      checkShader("Hidden/VideoDecode");
      if (Application.platform == RuntimePlatform.Android)
        checkShader("Hidden/VideoDecodeAndroid");
    }

    /// <summary>
    /// Finds the first "postinst" key in the raw referrer query string and POSTs to its value. For
    /// example, a referrer "a=1&amp;postinst=U" posts to U. The persisted flag is set only when the
    /// result equals "OK", so any other outcome leads to a retry on a later launch.
    /// </summary>
    static void tryReportAdsInstallTracking(GAReferrer referrer) {
      var log = Log.d.withScope("[LORVARELAdNet install reporter]");
      var postInstallUrlF = QueryString.parseKV(referrer.raw).find(kv => kv._1 == "postinst")
        .map(t => t._2);

      var postInstallReported = PrefVal.player.boolean("LORVARELAdNet-postinstall-reported", false);

      if (log.isDebug()) log.debug($"Post install url from referrer: {postInstallUrlF}. Post install reported {postInstallReported}");
      if (!postInstallReported.value) {
        foreach (var postInstallUrl in postInstallUrlF) {
          if (log.isDebug()) log.debug("Reporting install to server");
          // Sends no body; only the response text matters.
          var req = UnityWebRequest.Post(postInstallUrl, null as string);
          // Only 2xx response codes are accepted, and the response text is passed on as the
          // result.
          req.toFuture(AcceptedResponseCodes._20X, r => r.downloadHandler.text).onComplete(res => {
            if (log.isDebug()) log.debug($"Fetch result: {res}");
            if (res == "OK") postInstallReported.value = true;
          });
        }
      }
    }

    /// <summary>
    /// Subscriptions made with this tracker are never disposed, so they last for the life of the
    /// app.
    /// </summary>
    IDisposableTracker tracker => NeverDisposeDisposableTracker.instance;

    public LORVARELGame(
      bool portrait, Future<LORVARELConfig> configuration,
      LORVARELAnalytics analytics, LORVARELAnalyticsSettings analyticsSettings,
      Option<ITiming> timing = default(Option<ITiming>),
      int sleepTimeout = DEFAULT_SLEEP_TIMEOUT
    ) {

      // Applies the stored log level only if one was saved; otherwise the default logger keeps its
      // level.
      foreach (var level in ReadLogLevel.level.value) Log.@default.level = level;
      var log = Log.@default.withScope("[LORVARELGame]");

      LORVARELErrorReporting.init();

      // Portrait allows only the two portrait rotations; otherwise only the two landscape
      // rotations are allowed.
      Screen.autorotateToLandscapeLeft = !portrait;
      Screen.autorotateToLandscapeRight = !portrait;
      Screen.autorotateToPortrait = portrait;
      Screen.autorotateToPortraitUpsideDown = portrait;
      Screen.sleepTimeout = sleepTimeout;

      // config
      foreach (var t in timing) t.openScope("analytics");
      // The GA whitelist stays at its existing value until the configuration future completes; if
      // it never completes, the whitelist is never replaced.
      configuration.onComplete(cfg => {
        if (log.isDebug()) log.debug(
          "Setting analytics whitelists:\n" +
          $"GA: {cfg.analyticsEventWhitelist.gaWhitelist.asDebugString()}"
        );
        analyticsSettings.gaWhitelist.value = cfg.analyticsEventWhitelist.gaWhitelist;
      });

      this.analytics = analytics;

      // Adds a button that sends a fake ad-fetch event, to check that analytics delivery works.
      DConsole.instance.onShow += dc => {
        var registrar = dc.registrarFor("LORVARELAnalytics");
        registrar.register($"Send {nameof(AE_LORVARELAds_AdFetch)}", () =>
          analytics.report(new AE_LORVARELAds_AdFetch(
            AdNetwork.TestNetwork, AdType.Interstitial, AdFetchReportState.Done
          ))
        );
      };
      foreach (var t in timing) t.closeScope();

      foreach (var t in timing) t.openScope("tesonet");
      const string TESONET_CLIENT_ID = "YOUR_TESONET_CLIENT_ID";
      if (Log.d.isDebug()) Log.d.debug($"Initializing {nameof(ITesonet)} with clientID: {TESONET_CLIENT_ID}");
      Tesonet.instance.init(TESONET_CLIENT_ID);
      foreach (var t in timing) t.closeScope();

      foreach (var t in timing) t.openScope("dconsole");
      // Each time the console is shown, this handler registers the diagnostics, error and ads
      // panels again.
      DConsole.instance.onShow += dc => {
        var registrar = dc.registrarFor(nameof(LORVARELGame));
        registrar.register("App Version", () => appVersion);
        registrar.register("Unity Version", () => Application.unityVersion);
        registrar.register("LORVARELConfig Version", () => LORVARELConfig.version);
        registrar.register("Analytics ID", () => LORVARELGameAnalytics.clientId);
        // The value is None until the configuration future has completed, and also when the
        // configuration has no geocoding result.
        registrar.register("Config geocoding result", () => configuration.value.flatMap(c => c.deviceGeocoding));
        registrar.register($"GA whitelist", () =>
          analyticsSettings.gaWhitelist.value.mkString(", ")
        );
        registrar.registerCountdown("Clear PlayerPrefs", 5, PlayerPrefs.DeleteAll);

        var noValue = default(Option<string>);
        // Registers one referrer test button for each value in DConsole.bools, passing that value
        // as the "first" flag.
        foreach (var first in DConsole.bools) {
          var firstStr = first ? "first" : "non-first";
          registrar.register($"Send test referrer {firstStr}", () =>
            analytics.report(new AE_Referrer(new GAReferrer(
              "dconsole-test-referrer", noValue, noValue, noValue, noValue, noValue, noValue, noValue
            ), first)).crunchyResult.strict
          );
        }

        {
          var reg = dc.registrarFor($"{nameof(LORVARELGame)} - Errors");
          reg.register("Generate example backtrace", () => {
            // Takes the backtrace with .get, so the action throws if no backtrace could be
            // generated.
            var bt = Backtrace.generateFromHere().get;
            foreach (var e in bt.elements.a) log.debug($"UBT: {e}");
          });
          if (Application.platform == RuntimePlatform.Android) {
            reg.register("Generate example Android backtrace", () => {
              var bt = Backtrace.generateFromHere().get;
              foreach (var e in bt.elements.a)
                log.debug($"ABT: {e.asAndroid()}");
            });
          }
          reg.register("Log warn msg", () =>
            log.warn($"{nameof(DConsole)} test warn message.")
          );
          reg.register("Log error msg", () =>
            log.error($"{nameof(DConsole)} test error message.")
          );
          reg.register("Log exception", () => {
            try {
              throw new Exception("Test exception");
            } catch (Exception e) {
              log.error($"{nameof(DConsole)} test exception.", e);
            }
          });
          // Lets the exception escape the action, unlike "Log exception" above, which catches it
          // and only logs it.
          reg.register("Throw exception", () => {
            throw new Exception("Well, you've requested a test exception, so here you have it!");
          });
        }
        {
          var reg = dc.registrarFor($"{nameof(LORVARELGame)} - Ads");
          reg.registerToggle("adNetworkLogging", adNetworkLogging);
          reg.registerToggle("adNetworkTestMode", adNetworkTestMode);
          // Lists every ad network from the provider factories so any of them can be added to the
          // forced-init set.
          dc.registerHashSet(
            "devForceInitAdNetworks", AdNetworkProvider.devForceInitAdNetworks,
            AdNetworkProvider.factories.Select(f => f.adNetwork)
          );
        }
      };
      if (Application.platform == RuntimePlatform.Android) {
        DConsole.instance.onShow += dc => {
          var registrar = dc.registrarFor("Android");
          // The telephony manager is fetched once per show; each button reads its property again
          // when pressed.
          var tm = AndroidActivity.current.telephonyManager;
          registrar.register("SIM Country code", () => tm.simCountryIso);
          registrar.register("Network Country code", () => tm.networkCountryIso);
          registrar.register("Phone Type", () => tm.phoneType);
          registrar.register("Phone Country code", () => tm.phoneCountryIso);
          registrar.register("Last Known Location Country Code", () =>
            LORVARELBridge.countryCodeFromLastKnownLocation
          );
          registrar.register("Install Referrer", () => AndroidActivity.installReferrer);
          registrar.register($"Install {nameof(GAReferrer)}", () =>
            AndroidActivity.installReferrer.map(GAReferrer.fromQueryString)
          );
        };
      }
      // The subscription uses the never-disposing tracker, so every time the sequence is entered
      // the message is logged and an AE_DConsoleInvoked event is reported.
      DConsole.registerDebugSequence(
        tracker, new DConsole.DebugSequenceMouseData(
          2, 2, ImmutableList.Create(0, 1, 3, 1, 0, 2, 3, 2, 3, 2, 3)
        )
      ).subscribe(tracker, _ => {
        if (log.isInfo()) log.info("Debug console sequence invoked");
        analytics.report(new AE_DConsoleInvoked());
      });
      if (log.isInfo()) log.info("Debug console sequence registered.");
      foreach (var t in timing) t.closeScope();
    }

    /// <summary>
    /// Each change cancels the running fade and starts a new 0.2 s fade from the current volume.
    /// For example, if sound is re-enabled when a mute fade has reached 0.4, the new fade goes from
    /// 0.4 to 1.
    /// </summary>
    public static void disableGameSound(
      IDisposableTracker tracker,
      LORVARELLib.Reactive.IObservable<bool> disabledObs,
      ILog log
    ) {
      IDisposable previous = F.emptyDisposable;
      disabledObs.subscribe(tracker, disabled => {
        if (log.isDebug()) log.debug($"Disable Game Sound change: disabled={disabled}");
        previous.Dispose();
        previous = ASync.StartCoroutine(soundCoroutine(0.2f.seconds(), targetLevel: disabled ? 0 : 1));
      });
    }

    /// <summary>
    /// Uses real time, so Time.timeScale does not affect the fade. The last interpolation step may
    /// stop short of 1, so the volume is set to the target exactly at the end.
    /// </summary>
    static IEnumerator soundCoroutine(Duration duration, float targetLevel) {
      var startLevel = AudioListener.volume;

      foreach (var p in new CoroutineInterval(duration, TimeScale.Realtime)) {
        AudioListener.volume = Mathf.Lerp(startLevel, targetLevel, p.value);
        yield return null;
      }
      AudioListener.volume = targetLevel;
    }

    /// <summary>
    /// Instantiates the overlay from Resources once and keeps it across scene loads. It starts
    /// hidden and is shown while the observable holds Some.
    /// </summary>
    public static void disableUIInput(IDisposableTracker tracker, LORVARELLib.Reactive.IObservable<Option<BlockUI>> disabledObs, ILog log) {
      var blockUI = UnityEngine.Object.Instantiate(Resources.Load<LORVARELGameBlockUI>("LORVARELGame BlockUI"));
      UnityEngine.Object.DontDestroyOnLoad(blockUI.gameObject);
      blockUI.gameObject.SetActive(false);

      disabledObs.subscribe(tracker, disabled => {
        if (log.isDebug()) log.debug($"Disable UI Input change: disabled={disabled}");
        blockUI.gameObject.SetActive(disabled.isSome);
        // The spinner is updated only for Some; on None the whole overlay is hidden and the
        // spinner keeps its last state.
        foreach (var s in disabled) {
          blockUI.spinner.gameObject.SetActive(s.showSpinner);
        }
      });
    }

    /// <summary>
    /// Unity's Object bool conversion is false for a missing shader, so a stripped shader is only
    /// logged as an error and startup goes on.
    /// </summary>
    internal static void checkShader(string shaderName) {
      if (!Shader.Find(shaderName)) {
        Log.d.error($"Shader '{shaderName}' not found. LORVAREL video ads will be broken.");
      }
    }
  }
}
