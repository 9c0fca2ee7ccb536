/*
 * Tests how the analytics stack sends events to Google Analytics, Firebase, Flurry, the Facebook
 * app-events logger and the crunchy HTTP endpoint. Each instance gets a temp data path and its own
 * Server on a free port, and the tests assert on the requests that server recorded. stack() points
 * the GA collect URL and crunchy at that server and hands in the Backends recorder for Firebase
 * and Flurry. Log lines are captured through `log.logged`. Two tests use the shared Host start and
 * settings server instead, and read Android calls through AndroidDevice. waitUntil and settle run
 * frames, because answers are seen on frames.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.FlurryAnalytics.com.flurry.android;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using StandInServer;
using UnityEngine;
using Xunit;
using Game = com.beltelor.LORVARELGame.LORVARELGame;

namespace LORVARELGame.Tests {
  public class AnalyticsTest : IDisposable {
    /// The back-ends the stack's own tests hand in (Firebase, Flurry): each records what it was given.
    class Backends : IFirebaseAnalytics, IFlurryAgent {
      /// <summary>
      /// Both lists keep call order, so the assertions check order as well as content.
      /// </summary>
      public readonly List<string> firebase = new List<string>(), flurry = new List<string>();
      /// <summary>
      /// Parameters are sorted by key and each value is folded from string, long or double to text.
      /// For example, name "a", n 2 and t 1.5 become "level_done:n=2,name=a,t=1.5". An event with
      /// no parameters leaves a trailing colon, as in "dconsole_invoked:".
      /// </summary>
      public void logEvent(FirebaseEvent evt) => firebase.Add(evt.name + ":" + string.Join(",", evt.parameters.OrderBy(kv => kv.Key).Select(kv =>
        kv.Key + "=" + kv.Value.fold(s => s, l => l.ToString(), d => d.ToString()))));
      /// <summary>
      /// The Flurry call without parameters records only the name, with no colon, unlike the
      /// Firebase form.
      /// </summary>
      public void logEvent(string eventName) => flurry.Add(eventName);
      public void logEvent(string eventName, IEnumerable<KeyValuePair<string, string>> ps) =>
        flurry.Add(eventName + ":" + string.Join(",", ps.Select(kv => kv.Key + "=" + kv.Value)));
    }

    readonly Server server;
    readonly Backends backends = new Backends();
    /// <summary>
    /// DEBUG level, so the debug stack's log lines reach `logged`.
    /// </summary>
    readonly UnityLog log = new UnityLog { level = Log.Level.DEBUG };
    readonly List<string> logged = new List<string>();

    public AnalyticsTest() {
      Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "analytics-" + Guid.NewGuid());
      // The server's data directory sits under the fresh temp path, so each test starts with an
      // empty recording.
      server = new Server(Host.freePort(), Path.Combine(Application.persistentDataPath, "data")).start();
      log.logged += (level, entry) => logged.Add(level + " " + entry);
    }

    public void Dispose() => server.Dispose();

    /// <summary>
    /// The route defaults to "crunchy"; the referrer test passes "refusing" to get a crunchy that
    /// does not confirm. The country, variant, test name and screen given here appear in the query
    /// checked in crunchyGetsTheSessionInASignedQueryAndTheDataAsForm.
    /// </summary>
    CrunchyParams crunchyParams(string route = "crunchy") => new CrunchyParams(
      CrunchyVersion.default_, new Url(server.baseUrl + "/" + route), "tower-game", "user-1",
      F.some("LT"), F.some("kids"), Future.successful(F.some("ab-7")), () => new CurrentScreenInfo("menu", F.some("level 2"))
    );

    /// <summary>
    /// keepAlive defaults to none, so only keepAliveIsSentOnlyAfterAPeriodWithoutReports has
    /// keep-alive timing.
    /// </summary>
    LORVARELAnalyticsStack stack(Option<Duration> keepAlive = default(Option<Duration>), string route = "crunchy") =>
      new LORVARELAnalyticsStack(
        new LORVARELAnalyticsDependencies(
          new GAClient(server.baseUrl + "/collect", new[] { "UA-1" }, "client-1", "tower-game", "1.0"),
          F.some<IFirebaseAnalytics>(backends), F.some<IFlurryAgent>(backends), crunchyParams(route),
          LORVARELAnalyticsSettings.instance
        ), log, keepAlive, F.none<FacebookAnalytics>()
      );

    /// <summary>
    /// Up to 10 s of wall-clock time, in frames of 0.01 s.
    /// </summary>
    static void waitUntil(Func<bool> done) => Host.waitFor(done, 10, 0.01f);
    /// Lets the requests in flight land and their answers be seen.
    static void settle() => Host.frames(() => false, 0.3, 0.01f);

    /// <summary>
    /// Forces the lazy crunchy result, waits until it completes and returns its value, which is
    /// true when crunchy confirmed the report.
    /// </summary>
    static bool result(LORVARELAnalyticsReport report) {
      var f = report.crunchyResult.strict;
      waitUntil(() => f.isCompleted);
      return f.value.get;
    }

    /// <summary>
    /// An empty array when the key is missing, so callers indexing `[0]` fail on an absent key.
    /// </summary>
    static string[] one(Recorded r, string key) => r.query.TryGetValue(key, out var v) ? v : new string[0];

    /// What the device's `sdk` was given through `method`: each call's arguments, an object as the values put in it.
    static string[] given(string sdk, string method) => AndroidDevice.callsTo(sdk, method).Select(c => string.Join(" ", c.args.Select(a =>
      a is AndroidJavaObject o
        ? "{" + string.Join(",", AndroidDevice.calls.Where(p => p.target == o && p.args.Length != 0).Select(p => string.Join("=", p.args))) + "}"
        : Convert.ToString(a, CultureInfo.InvariantCulture)
    ))).ToArray();

    [Fact]
    public void reportReachesEveryBackEndItDeclaresAndCrunchyConfirms() {
      // Uses the game that Host started and its settings server, not this instance's server.
      var analytics = Host.start.Value.analytics;
      var server = Host.settingsServer.Value;
      // Only tlpiab_purchase may go to GA, so exactly one collect hit matches the purchase filter.
      LORVARELAnalyticsSettings.instance.gaWhitelist.value = ImmutableHashSet.Create("tlpiab_purchase");
      // Clears earlier Android calls, so given() sees only the calls from these three reports.
      AndroidDevice.calls.Clear();

      // Only the first report is kept; its crunchy result is awaited below.
      var report = analytics.report(new AE_TLPIAB_Purchase("gems.100", F.none<AE_TLPIAB_Purchase.Error>()));
      analytics.report(new AE_TLPIAB_SuccessfulPurchase("gems.100"));
      analytics.report(new AE_FacebookPurchase(1.99, "EUR", "gems.100", IAP.Type.Consumable));

      Assert.True(result(report));
      // Finds the GA hit whose event category form field is tlpiab_purchase.
      Func<Recorded, bool> purchase = r => r.form.TryGetValue("ec", out var ec) && ec[0] == "tlpiab_purchase";
      waitUntil(() => server.recordedFor("collect").Any(purchase));
      var ga = server.recordedFor("collect").Single(purchase).form;
      // The hit type is event, the action is success (no error was given) and the label is the
      // SKU.
      Assert.Equal(new[] { "event", "success", "gems.100" }, new[] { ga["t"][0], ga["ea"][0], ga["el"][0] });
      Assert.Equal(new[] { "tlpiab_purchase {sku=gems.100}" }, given("com.google.firebase.analytics.FirebaseAnalytics", "logEvent"));
      Assert.Equal(new[] { "tlpiab_purchase {sku=gems.100}" }, given("com.flurry.android.FlurryAgent", "logEvent"));
      Assert.Equal(new[] { "successful_purchase {sku=gems.100}" }, given(AppEventsLogger.CLASS, "logEvent"));
      // The Currency object prints as {} because no calls with arguments target it; its code
      // appears only in the getInstance call checked next.
      Assert.Equal(new[] { "{1.99} {} {sku=gems.100,type=consumable}" }, given(AppEventsLogger.CLASS, "logPurchase"));
      Assert.Equal(new[] { "EUR" }, given("java.util.Currency", "getInstance"));
      // The crunchy path is the event name in kebab case, with the SKU in the query.
      var crunchy = server.recordedFor("crunchy").Single(r => r.path == "/crunchy/evt/tlpiab-purchase");
      Assert.Equal(new[] { "gems.100" }, one(crunchy, "sku"));
    }

    [Fact]
    public void crunchyGetsTheSessionInASignedQueryAndTheDataAsForm() {
      var devel = new LORVARELAnalyticsStackDevel(crunchyParams().some(), log);
      var report = devel.report(new AE_DataMonetization("ad-1", AE_DataMonetization.IdKind.AAID, F.none<AE_DataMonetization.Data>()));

      // Read without waiting, so the devel stack's crunchy result is already complete when report
      // returns.
      Assert.True(report.crunchyResult.strict.value.get);
      // The devel stack logs the report with the event's full type name.
      Assert.Contains(logged, l => l.Contains("LORVARELAnalyticsStackDevel: com.beltelor.LORVARELGame.Analytics.AE_DataMonetization"));
      waitUntil(() => server.recordedFor("crunchy").Count == 1);
      var r = server.recordedFor("crunchy")[0];
      Assert.Equal("/crunchy/evt/data-monetization", r.path);
      // Order matters: the keys are compared in the order they were recorded, and the space in
      // "level 2" is escaped as %20.
      const string query = "crunchy_ver=11&app=tower-game&user-id=user-1&game-variant=kids&device-country=LT&ab-test-name=ab-7" +
        "&screen-name=menu&screen-data=level%202";
      Assert.Equal(query, string.Join("&", r.query.Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value[0]))));
      // The expected header is SHA-256 over the UTF-8 bytes of the Base64 of
      // "11;{query};salt=tower-game", where 11 is the crunchy_ver value and tower-game is the app,
      // written as lowercase hex.
      var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes($"11;{query};salt=tower-game"))));
      Assert.Equal(Convert.ToHexString(hash).ToLowerInvariant(), r.headers["X-Crunchy-Auth"]);
      // With no data given, the form body is expected to carry the id, adid as the kind for AAID,
      // and opted_out=true.
      Assert.Equal("PO=ST&id=ad-1&id_kind=adid&opted_out=true", r.body);
    }

    static string dataFile(string path) {
      // Walks up parent directories from the test binaries until one contains `stubs`.
      var dir = AppContext.BaseDirectory;
      while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
      return File.ReadAllText(Path.Combine(dir, "stubs", "server", "data", path));
    }

    [Fact]
    public void gaGetsOnlyTheEventsThatTheConfigWhitelists() {
      // The whitelist is emptied first so that only the value the Game takes from the config file
      // applies.
      LORVARELAnalyticsSettings.instance.gaWhitelist.value = ImmutableHashSet<string>.Empty;
      var analytics = stack();
      var cfg = new LORVARELConfig(
        Config.parseJson(dataFile("config/tlpgame.json")).rightOrThrow, F.none<DeviceGeocodingResult>(),
        F.none<ServerIPGeocodingResult>(), new FallbackAdsCfg(() => F.none<ShowInterstitialFn>(), () => F.none<BannerShowHideFns>()),
        TimingNoOp.instance
      );
      // The config future is already complete, so the Game applies the file's whitelist before the
      // reports below.
      new Game(false, Future.successful(cfg), analytics, LORVARELAnalyticsSettings.instance);

      analytics.report(new AE_DConsoleInvoked());
      analytics.report(new AE_ScreenView("shop"));

      // Exactly one GA hit and one crunchy request; GA gets the screen view but not the console
      // event.
      waitUntil(() => server.recordedFor("collect").Count == 1 && server.recordedFor("crunchy").Count == 1);
      // Settling lets any later request land, so the Single below would catch an extra hit.
      settle();
      var ga = server.recordedFor("collect").Single().form;
      Assert.Equal(new[] { "screenview", "shop" }, new[] { ga["t"][0], ga["cd"][0] });
      // Flurry and Firebase receive both events whatever the GA whitelist holds.
      Assert.Equal(new[] { "dconsole_invoked", "game_screen_view:name=shop" }, backends.flurry);
      Assert.Equal(new[] { "dconsole_invoked:", "game_screen_view:name=shop" }, backends.firebase);
    }

    [Fact]
    public void keepAliveIsSentOnlyAfterAPeriodWithoutReports() {
      // The console event is whitelisted for GA, so ordinary reports reach collect as well as
      // crunchy.
      LORVARELAnalyticsSettings.instance.gaWhitelist.value = ImmutableHashSet.Create("dconsole_invoked");
      // A keep-alive is due after 10 s without reports.
      var analytics = stack(Duration.fromSeconds(10).some());
      Func<int> gaKeepAlives = () => server.recordedFor("collect").Count(r => r.form["ec"][0] == AE_SessionKeepAlive.EVENT_NAME);
      Func<int> crunchyKeepAlives = () => server.recordedFor("crunchy").Count(r => r.path.EndsWith(AE_SessionKeepAlive.EVENT_NAME));

      // Reports come after 6 s, 12 s and nothing more; each gap is 6 s, under the 10 s period, so
      // no keep-alive is sent by 18 s.
      EngineHost.run(6, 0.1f);
      analytics.report(new AE_DConsoleInvoked());
      EngineHost.run(6, 0.1f);
      analytics.report(new AE_DConsoleInvoked());
      EngineHost.run(6, 0.1f);
      waitUntil(() => server.recordedFor("crunchy").Count >= 2);
      settle();
      Assert.Equal(0, gaKeepAlives() + crunchyKeepAlives());

      // Four more seconds make 10 s since the last report, so GA and crunchy each get one
      // keep-alive.
      EngineHost.run(4, 0.1f);
      waitUntil(() => gaKeepAlives() == 1 && crunchyKeepAlives() == 1);
    }

    [Fact]
    public void referrerIsMarkedReportedOnlyWhenCrunchyConfirms() {
      // The plus sign in the query string becomes a space, giving "spring sale" in every request.
      var referrer = GAReferrer.fromQueryString("utm_source=google&utm_medium=cpc&utm_campaign=spring+sale");
      var reported = Ref.a(false);

      // The "refusing" route does not confirm, so `reported` stays false and the next report still
      // counts as the first.
      LORVARELAnalyticsReportReferrer.report(stack(route: "refusing"), reported, referrer.some());
      waitUntil(() => server.recordedFor("refusing").Count == 1);
      settle();
      Assert.False(reported.value);

      var analytics = stack();
      // A confirmed report sets `reported`; the next report with a referrer then sends
      // first-report false, and a none referrer sends nothing, giving only two crunchy requests.
      LORVARELAnalyticsReportReferrer.report(analytics, reported, referrer.some());
      waitUntil(() => reported.value);
      LORVARELAnalyticsReportReferrer.report(analytics, reported, referrer.some());
      LORVARELAnalyticsReportReferrer.report(analytics, reported, F.none<GAReferrer>());
      waitUntil(() => server.recordedFor("crunchy").Count == 2);
      settle();

      var sent = server.recordedFor("refusing").Concat(server.recordedFor("crunchy")).ToList();
      // The refusing request and the first confirmed one both say first-report true; only the one
      // after confirmation says false.
      Assert.Equal(new[] { "true", "true", "false" }, sent.Select(r => one(r, "first-report")[0]));
      Assert.All(sent, r => Assert.Equal(
        new[] { "google", "cpc", "spring sale" },
        new[] { one(r, "campaign-source")[0], one(r, "campaign-medium")[0], one(r, "campaign-name")[0] }
      ));
    }

    /// <summary>
    /// Lets a test give any event name and parameters to the Firebase reporter directly.
    /// </summary>
    class FirebaseOnly : IFirebaseEvent {
      public string eventName { get; set; }
      public IDictionary<string, OneOf<string, long, double>> ps = FirebaseEvent.createEmptyParams();
      public IDictionary<string, OneOf<string, long, double>> firebaseParams() => ps;
    }

    [Fact]
    public void firebaseGetsOnlyEventsWithinItsLimitsAndTheOthersAreLogged() {
      var analytics = stack();
      var tooMany = new FirebaseOnly { eventName = "level_done" };
      // 26 parameters, enough to be rejected as too many.
      for (var i = 0; i < 26; i++) tooMany.ps.Add("p" + i, i);
      // The rejected cases are a hyphen in the name, a firebase_ prefix, a 41-character name, 26
      // parameters, a parameter key starting with a digit and a 101-character string value.
      var bad = new IAnalyticsEvent[] {
        new FirebaseOnly { eventName = "level-done" }, new FirebaseOnly { eventName = "firebase_level" },
        new FirebaseOnly { eventName = new string('a', 41) }, tooMany,
        new FirebaseOnly { eventName = "level_done", ps = { { "2nd", 1L } } },
        new FirebaseOnly { eventName = "level_done", ps = { { "name", new string('a', 101) } } }
      };
      foreach (var evt in bad) analytics.report(evt);
      Assert.Empty(backends.firebase);
      // Each rejected event produces exactly one WARN line from the Firebase reporter, and none
      // reaches the backend.
      Assert.Equal(bad.Length, logged.Count(l => l.StartsWith("WARN") && l.Contains("LORVARELAnalyticsFirebaseReporter")));

      analytics.report(new FirebaseOnly { eventName = "level_done", ps = { { "name", "a" }, { "n", 2L }, { "t", 1.5 } } });
      // The 120-character SKU reaches Firebase as its last 100 characters, all the y's.
      analytics.report(new AE_TLPIAB_Purchase(new string('x', 20) + new string('y', 100), F.none<AE_TLPIAB_Purchase.Error>()));
      Assert.Equal(new[] { "level_done:n=2,name=a,t=1.5", "tlpiab_purchase:sku=" + new string('y', 100) }, backends.firebase);
    }
  }
}
