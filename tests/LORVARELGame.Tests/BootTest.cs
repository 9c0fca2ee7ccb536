/*
 * Tests the game's start-up pieces, mostly against Host's shared start and settings server. They
 * cover the once-only post-install and referrer reports, screen settings and the config whitelist,
 * sound and UI-input blocking, error reporting, the debug console's mouse sequence and the Example
 * program run as its own process. config() rewrites the google-analytics array of the repository's
 * config file before parsing it. Tests that touch saved state call Host.freshStorage first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Game = com.beltelor.LORVARELGame.LORVARELGame;

namespace LORVARELGame.Tests {
  public class BootTest {
    readonly RecordingAnalytics analytics = new RecordingAnalytics();

    [Fact]
    public void gameStartReportsTheReferrerAndThePostInstallOnce() {
      // The server shared with every test that uses Host's started game.
      var server = Host.settingsServer.Value;
      Assert.True(Host.start.Value.done);
      // Host's start has already made one post-install request.
      Host.waitFor(() => server.recordedFor("postinstall").Count == 1);
      // Calling gameStart again must send no second post-install report, which the Single below
      // checks.
      Game.gameStart(analytics, F.none<com.beltelor.LORVARELGame.Android.AndroidPermissionAskerSettings>());
      EngineHost.run(0.5f);
      Assert.Single(server.recordedFor("postinstall"));
      Assert.Empty(analytics.events);
      var referrer = server.recordedFor("crunchy").Single(r => r.path == "/crunchy/evt/referrer").query;
      // The start's referrer report is the first one, with store as its source.
      Assert.Equal(new[] { "true", "store" }, new[] { referrer["first-report"][0], referrer["campaign-source"][0] });
      Assert.True(LORVARELAnalyticsReportReferrer.referrerReported.value);
      Assert.Contains(server.recordedFor("crunchy"), r => r.path == "/crunchy/evt/texture-support");
    }

    /// <summary>
    /// The regex replaces everything from "google-analytics": [ up to the first ]. For example,
    /// `"level_up"` makes the array ["level_up"].
    /// </summary>
    static LORVARELConfig config(string whitelist) => new LORVARELConfig(
      Config.parseJson(
        System.Text.RegularExpressions.Regex.Replace(
          File.ReadAllText(Path.Combine(Host.repo, "stubs/server/data/config/tlpgame.json")),
          "\"google-analytics\": \\[[^\\]]*\\]", $"\"google-analytics\": [{whitelist}]"
        )
      ).rightOrThrow,
      F.none<com.beltelor.LORVARELGame.Data.DeviceGeocodingResult>(), F.none<com.beltelor.LORVARELGame.Data.ServerIPGeocodingResult>(),
      new FallbackAdsCfg(() => F.none<com.beltelor.LORVARELGame.AdNetworks.ShowInterstitialFn>(), () => F.none<com.beltelor.LORVARELGame.AdNetworks.BannerShowHideFns>()),
      com.beltelor.LORVARELLib.Utilities.TimingNoOp.instance
    );

    [Fact]
    public void gameTakesScreenSettingsAndTheWhitelistAndBlocksInputAndSound() {
      Host.freshStorage();
      // The config stays pending until cfgPromise is completed, so the screen settings are checked
      // before any config exists.
      var cfg = Future<LORVARELConfig>.async(out var cfgPromise);
      var settings = LORVARELAnalyticsSettings.instance;
      new Game(portrait: true, configuration: cfg, analytics: analytics, analyticsSettings: settings, sleepTimeout: 30);
      Assert.True(Screen.autorotateToPortrait);
      Assert.False(Screen.autorotateToLandscapeLeft);
      Assert.Equal(30, Screen.sleepTimeout);
      // Completing the config makes the Game copy its GA whitelist into the settings.
      cfgPromise.complete(config("\"level_up\""));
      Assert.Equal(new[] { "level_up" }, settings.gaWhitelist.value);

      var tracker = new DisposableTracker();
      var soundOff = RxRef.a(false);
      Game.disableGameSound(tracker, soundOff, Log.d);
      soundOff.value = true;
      // The volume change is waited for, up to 2 s, rather than expected at once.
      Host.waitFor(() => AudioListener.volume == 0, 2);
      soundOff.value = false;
      Host.waitFor(() => AudioListener.volume == 1, 2);

      // A game's button, made before the overlay, as the first scene's UI; a tap goes to the topmost UI image.
      var button = new GameObject("game button", typeof(RectTransform), typeof(Image));
      ((RectTransform) button.transform).sizeDelta = new Vector2(200, 100);
      // The 200×100 button at (960, 540) covers the tap point (1000, 560).
      button.transform.localPosition = new Vector3(960, 540);
      var taps = 0;
      button.uiClick().subscribe(button, _ => taps++);
      var events = new GameObject("events").add<EventSystem>();
      // Raycasts at the tap point and clicks only the first hit, so an overlay on top absorbs the
      // tap.
      void tap() {
        var data = new PointerEventData(events) { position = new Vector2(1000, 560) };
        var hits = new List<RaycastResult>();
        events.RaycastAll(data, hits);
        ExecuteEvents.ExecuteHierarchy(hits.First().gameObject, data, ExecuteEvents.pointerClickHandler);
      }

      var block = RxRef.a(F.none<BlockUI>());
      Game.disableUIInput(tracker, block, Log.d);
      // disableUIInput creates the overlay; the last LORVARELGameBlockUI found is the one just
      // made.
      var ui = EngineHost.objects<LORVARELGameBlockUI>().Last();
      Assert.False(ui.gameObject.activeSelf);
      tap();
      Assert.Equal(1, taps);
      block.value = new BlockUI(showSpinner: true).some();
      Assert.True(ui.gameObject.activeSelf && ui.spinner.activeSelf);
      // The overlay with a spinner absorbs the tap, and so does the one without, so taps stay at
      // 1.
      tap();
      block.value = new BlockUI(showSpinner: false).some();
      Assert.False(ui.spinner.activeSelf);
      tap();
      Assert.Equal(1, taps);
      block.value = F.none<BlockUI>();
      Assert.False(ui.gameObject.activeSelf);
      // With no block the overlay is inactive again and the tap reaches the button.
      tap();
      Assert.Equal(2, taps);
      tracker.Dispose();
      UnityEngine.Object.Destroy(button);
      UnityEngine.Object.Destroy(events.gameObject);
    }

    [Fact]
    public void loggedErrorsReachTheSentryStore() {
      var server = Host.settingsServer.Value;
      LORVARELErrorReporting.init();
      // Only requests after this count, because the start's own reports are already recorded.
      var before = server.recordedFor("api").Count;
      Log.d.warn(new LogEntry("boot test warning", reportToErrorTracking: true));
      Log.d.info("not an error");
      // The start's own warnings reach the same store.
      Func<StandInServer.Recorded, bool> ours = r => r.body.Contains("boot test warning") || r.body.Contains("not an error");
      Host.waitFor(() => server.recordedFor("api").Skip(before).Any(ours));
      // A further 0.2 s lets a request for the info line arrive if one were sent; the Single below
      // would then fail.
      EngineHost.run(0.2f);
      var sent = server.recordedFor("api").Skip(before).Single(ours);
      Assert.Equal("/api/1/store/", sent.path);
      Assert.Contains("boot test warning", sent.body);
      // The report carries the app identifier, and its auth header names the configured key.
      Assert.Contains("com.beltelor.lorvarel.example", sent.body);
      Assert.Contains("sentry_key=example", sent.headers["X-Sentry-Auth"]);
    }

    [Fact]
    public void debugMouseSequenceOpensTheConsoleAndCommandsRunByName() {
      Host.freshStorage();
      Log.d.level = Log.Level.DEBUG; // as a developer's build, where the debug console is used
      // Destroys any earlier console so the new Game sets up its own.
      DConsole.instance.destroy();
      new Game(false, Future<LORVARELConfig>.unfulfilled, analytics, LORVARELAnalyticsSettings.instance);
      Action<int[]> tap = regions => {
        foreach (var region in regions) {
          // Regions 0–3 are screen quarters, with column region % 2 and row region / 2. Region 3,
          // for example, is pressed at (0.75 × width, 0.75 × height).
          Input.pressMouse(0, new Vector2((region % 2 + 0.5f) * Screen.width / 2, (region / 2 + 0.5f) * Screen.height / 2));
          EngineHost.frame(0.02f);
        }
      };
      // The same sequence ending in 2 instead of 3 neither opens the console nor reports the
      // event.
      tap(new[] { 0, 1, 3, 1, 0, 2, 3, 2, 3, 2, 2 });
      Assert.False(DConsole.instance.isShown);
      Assert.Empty(analytics.ofType<AE_DConsoleInvoked>());
      tap(new[] { 0, 1, 3, 1, 0, 2, 3, 2, 3, 2, 3 });
      Assert.True(DConsole.instance.isShown);
      Assert.Single(analytics.ofType<AE_DConsoleInvoked>());

      // A console command runs by its group and name and returns its text result.
      Assert.Equal("Some(VERBOSE)", DConsole.instance.run("ReadLogLevel", "set VERBOSE").get);
      Assert.Equal(Log.Level.VERBOSE, ReadLogLevel.level.value.get);
      // An unknown command name gives none.
      Assert.True(DConsole.instance.run("ReadLogLevel", "no such command").isNone);
      DConsole.instance.run("ReadLogLevel", "clear");
      DConsole.instance.destroy();
    }

    [Fact]
    public void theExampleStartsTheFrameworkAgainstTheServer() {
      using (var server = Host.server()) {
        var example = Path.Combine(Host.repo, "example", "bin", "Debug", "net10.0", "Example.dll");
        // Builds the Example project first so the DLL path below exists.
        var run = Process.Start(new ProcessStartInfo("dotnet", $"build -v q {Path.Combine(Host.repo, "example")}") { UseShellExecute = false });
        run.WaitForExit();
        // The process runs in an empty temp directory with its output captured for the checks
        // below.
        var info = new ProcessStartInfo("dotnet", example) {
          UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Host.tempDir()
        };
        info.Environment["LORVAREL_SERVER_URL"] = server.baseUrl;
        using (var p = Process.Start(info)) {
          // All output is read before WaitForExit, so the child cannot block on a full output
          // pipe.
          var output = p.StandardOutput.ReadToEnd();
          p.WaitForExit();
          Assert.Equal(0, p.ExitCode);
          Assert.Contains("framework config: parsed", output);
          Assert.Contains("ads: initialised", output);
        }
        // Config is expected to have been requested three times by the time the example exits.
        Assert.Equal(3, server.recordedFor("config").Count);
        Assert.Contains(server.recordedFor("crunchy"), r => r.path == "/crunchy/evt/texture-support");
      }
    }
  }
}
