/*
 * Tests the config stage of LORVARELGameLoader against a local server started by Host.server and
 * an address that fails. It checks that fetching tries the URLs in order and that the organization
 * header is checked where asked. Parsing falls back to a cached copy and then to defaults, and the
 * wait for immediate configs ends on its time limit. The file also checks the Config parser's
 * errors, reading the framework config file and the cross-promotion parser. start fixes every
 * loader input but the cache, the tlpgame URLs and the optional game config, and every test
 * records into one RecordingAnalytics that it searches for events.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using Xunit;

namespace LORVARELGame.Tests {
  public class ConfigTest {
    /// <summary>
    /// A loopback address that the tests use wherever a fetch has to fail.
    /// </summary>
    static readonly Url deadServer = new Url("http://127.0.0.1:9");
    readonly RecordingAnalytics analytics = new RecordingAnalytics();

    /// <summary>
    /// Appends config/tlpgame.json to each server URL with the / operator, keeping the given order,
    /// and passes checkHeaders through.
    /// </summary>
    static LORVARELConfigFetcherUrls urls(bool checkHeaders, params Url[] servers) =>
      new LORVARELConfigFetcherUrls(servers.Select(s => s / "config/tlpgame.json").ToImmutableArray(), checkHeaders);

    /// <summary>
    /// Fixes a 5 s timeout, no device geocoding and age 20; the age later appears as the age=20
    /// query parameter.
    /// </summary>
    LORVARELGameLoader.StartFetchConfigsStageResult start(
      Option<ICache<byte[]>> cache, LORVARELConfigFetcherUrls tlpgame, Option<ImmediateConfigData> game = default(Option<ImmediateConfigData>)
    ) => LORVARELGameLoader.startFetchConfigs(
      Duration.fromSeconds(5), F.none<com.beltelor.LORVARELGame.Data.DeviceGeocodingResult>(), new Age(20).some(),
      new ImmediateConfigsData<ImmediateConfigData>(F.none<ImmediateConfigData>(), game), tlpgame.some(),
      F.none<LORVARELConfigFetcherUrls>(), analytics, cache, LORVARELConfigFetcher.instance, Log.d
    );

    /// <summary>
    /// A new GUID scope on the persistent filesystem cache gives each call a cache that no other
    /// call has written to.
    /// </summary>
    static Option<ICache<byte[]>> freshCache() =>
      FilesystemDataCache.persistent.strict.flatMap(c => c.scoped(Guid.NewGuid().ToString("N")).value).map(c => c.asCache());

    /// <summary>
    /// Describes the "game" immediate config at version "1", subversion 1, fetched with header
    /// checking from config/game.json on the given server.
    /// </summary>
    static ImmediateConfigData gameConfig(Url server) => new ImmediateConfigData(
      "game", new CfgVer("1"), new CfgSubVer(1),
      new LORVARELConfigFetcherUrls(ImmutableArray.Create(server / "config/game.json"), true)
    );

    [Fact]
    public void fetchTriesEveryUrlUntilOneAnswers() {
      using (var server = Host.server()) {
        // The failing URL comes first and the live server second, so a successful result shows the
        // fetch moved on to the next URL.
        var fetched = Host.wait(start(freshCache(), urls(true, deadServer, new Url(server.baseUrl))).lorvarelGameConfigJsonF);
        Assert.Contains("\"subversion\": 4", fetched.rightOrThrow.configJson.json);
        Assert.Equal("lt", fetched.rightOrThrow.ipGeocoding.get.result.countryCode);
        // Exactly one config request reaches the server, and its query carries the config version
        // and the age 20 passed to start.
        var query = server.recordedFor("config").Single().query;
        Assert.Equal(new[] { "45" }, query["cfg-ver"]);
        Assert.Equal(new[] { "20" }, query["age"]);
        Assert.Contains(analytics.ofType<AE_Loader_Config>(), e => e.kind == AE_Loader_Config.Kind.FetchStart && e.name == "tlpgame");

        // With both URLs failing, the result has one error per URL, two in all, and each is a
        // ConfigWWWError.
        var failed = Host.wait(start(freshCache(), urls(true, deadServer, deadServer)).lorvarelGameConfigJsonF);
        Assert.Equal(2, failed.leftOrThrow.errors.Length);
        Assert.All(failed.leftOrThrow.errors, e => Assert.IsType<ConfigWWWError>(e));
        Assert.Contains(analytics.ofType<AE_Loader_Config>(), e => e.kind == AE_Loader_Config.Kind.FetchFailed);
      }
    }

    [Fact]
    public void fetchRefusesAnswerWithoutTheOrganizationHeaderWhereAsked() {
      // The server's data gets an empty config-headers.json before it starts; with header checking
      // the fetch fails with ConfigWrongServerHeaderError, and without it the fetch succeeds but
      // has no IP geocoding.
      using (var server = Host.server(data => File.WriteAllText(Path.Combine(data, "config-headers.json"), "{}"))) {
        var refused = Host.wait(start(freshCache(), urls(true, new Url(server.baseUrl))).lorvarelGameConfigJsonF);
        Assert.IsType<ConfigWrongServerHeaderError>(refused.leftOrThrow.errors.Single());
        var accepted = Host.wait(start(freshCache(), urls(false, new Url(server.baseUrl))).lorvarelGameConfigJsonF);
        Assert.True(accepted.isRight);
        Assert.True(accepted.rightOrThrow.ipGeocoding.isNone);
      }
    }

    [Fact]
    public void parseUsesTheCachedCopyWhenTheServerIsDownAndDefaultsWhenThereIsNone() {
      Host.freshStorage();
      // One cache is shared by the first two phases: the fetch from the server fills it, and the
      // fetch against the failing address reads it back.
      var cache = freshCache();
      // noConfig is the default handed to parseConfigs; Assert.Same later shows that the default
      // object itself is returned when no source exists.
      var noConfig = Config.parseJson("{\"default\": true}").rightOrThrow;
      var fallbackAds = new FallbackAdsCfg(() => F.none<ShowInterstitialFn>(), () => F.none<BannerShowHideFns>());
      Fn<LORVARELGameLoader.StartFetchConfigsStageResult, LORVARELGameLoader.ParseConfigsStageResult<IConfig, IConfig>> parse =
        s => s.parseConfigs(Config.configParser, noConfig, Config.configParser, noConfig, "com.example.self", analytics, Log.d, fallbackAds);

      using (var server = Host.server()) {
        var url = new Url(server.baseUrl);
        var fromNet = start(cache, urls(true, url), gameConfig(url).some());
        // Both the tlpgame fetch and the game config future are awaited before parsing.
        Host.wait(fromNet.lorvarelGameConfigJsonF);
        Host.wait(fromNet.immediateCfgsData.game.get.future);
        var parsed = parse(fromNet);
        Assert.Equal("Lorvarel Example", parsed.immediateConfigs.game.getString("title"));
        Assert.True(parsed.lorvarelCfgSubsystem.tryInit().isSome);
        Assert.True(parsed.lorvarelCfgSubsystem.future.isCompleted);
      }

      // Against the failing address the game config comes from the cache, with 3 levels and an
      // InitFromCache event, and tlpgame still yields a banner waterfall led by LORVARELAdNet.
      var fromCache = start(cache, urls(true, deadServer), gameConfig(deadServer).some());
      Host.wait(fromCache.lorvarelGameConfigJsonF);
      Host.wait(fromCache.immediateCfgsData.game.get.future);
      var cached = parse(fromCache);
      Assert.Equal(3, cached.immediateConfigs.game.getInt("levels"));
      Assert.Contains(analytics.ofType<AE_Loader_Config>(), e => e.kind == AE_Loader_Config.Kind.InitFromCache && e.name == "game");
      Assert.Equal(AdNetwork.LORVARELAdNet, cached.lorvarelCfgSubsystem.tryInit().get.banner.get.waterfallConfig.networks[0]);

      // An empty cache with a failing server leaves the game config at noConfig, tlpgame's
      // subsystem uninitialised, and a NoSource event logged.
      var none = start(freshCache(), urls(true, deadServer), gameConfig(deadServer).some());
      Host.wait(none.immediateCfgsData.game.get.future);
      var defaults = parse(none);
      Assert.Same(noConfig, defaults.immediateConfigs.game);
      Assert.True(defaults.lorvarelCfgSubsystem.tryInit().isNone);
      Assert.Contains(analytics.ofType<AE_Subsystem>(), e => e.name == "tlpgame" && e.kind == AE_Subsystem.Kind.NoSource);
    }

    [Fact]
    public void waitForImmediateConfigsEndsWhenTheirTimeRunsOut() {
      // Port 0 lets the system choose a free port; the listener never accepts or answers, so the
      // game config fetch stays pending.
      var silent = new TcpListener(IPAddress.Loopback, 0);
      silent.Start();
      try {
        var url = new Url($"http://127.0.0.1:{((IPEndPoint) silent.LocalEndpoint).Port}");
        var fetching = start(freshCache(), urls(true, deadServer), gameConfig(url).some());
        var waited = false;
        ASync.StartCoroutine(waitThen(fetching, () => waited = true));
        Host.waitFor(() => waited, 5);
        // The coroutine ended within the 5 s wait although the fetch never completed, so the wait
        // ended on its time limit.
        Assert.True(fetching.immediateCfgsData.game.get.future.value.isNone);
      }
      finally { silent.Stop(); }
    }

    /// <summary>
    /// The time limit is 0.1 s or 0.5 s depending on the cached flag, both well under the 5 s the
    /// test allows.
    /// </summary>
    static System.Collections.IEnumerator waitThen(LORVARELGameLoader.StartFetchConfigsStageResult s, Action then) {
      yield return s.waitForImmediateCfgEnumerator(
        TimeContext.realTime.passedSinceStartup, cached => Duration.fromSeconds(cached ? 0.1f : 0.5f), Log.d
      );
      then();
    }

    [Fact]
    public void parsersReportMissingKeysWrongTypesAndBadJson() {
      // Text that is not JSON and a JSON array, which is not an object, both parse to Left.
      Assert.True(Config.parseJson("{ not json").isLeft);
      Assert.True(Config.parseJson("[1, 2]").isLeft);
      var cfg = Config.parseJson("{\"a\": {\"b\": 5, \"s\": \"x\", \"n\": null, \"l\": [1, \"two\"]}}").rightOrThrow;

      // Dotted paths walk nested objects, so "a.b" reads 5 inside "a".
      Assert.Equal(5, cfg.get("a.b", Config.intParser));
      Assert.Equal(ConfigLookupError.Kind.KeyNotFound, cfg.eitherGet("a.c", Config.intParser).leftOrThrow.kind);
      Assert.Equal(ConfigLookupError.Kind.WrongType, cfg.eitherGet("a.s", Config.intParser).leftOrThrow.kind);
      // A list with one non-integer element, "two", fails as a whole with WrongType.
      Assert.Equal(ConfigLookupError.Kind.WrongType, cfg.eitherGet("a.l", Config.immutableListParser(Config.intParser)).leftOrThrow.kind);
      // optGet gives None for a null value and for a missing key, but throws ConfigLookupException
      // for a present value of the wrong type.
      Assert.True(cfg.optGet("a.n", Config.stringParser).isNone);
      Assert.True(cfg.optGet("a.missing", Config.stringParser).isNone);
      Assert.Throws<ConfigLookupException>(() => cfg.optGet("a.b", Config.stringParser));

      // flatMapTry turns the exception from reading the integer "a.b" as a string into a WrongType
      // Left.
      var throwing = Config.configParser.flatMapTry((path, c) => c.getString("a.b"));
      Assert.Equal(ConfigLookupError.Kind.WrongType, cfg.eitherAs(throwing).leftOrThrow.kind);
      // A flatMap that returns None gives Left: "x" is not "y".
      var failing = Config.stringParser.flatMap(s => s == "y" ? s.some() : F.none<string>());
      Assert.True(cfg.eitherGet("a.s", failing).isLeft);
    }

    static LORVARELConfig tlpgame() {
      var json = File.ReadAllText(Path.Combine(Host.repo, "stubs/server/data/config/tlpgame.json")).Replace("{base}", "http://127.0.0.1:1");
      return new LORVARELConfig(
        Config.parseJson(json).rightOrThrow, F.none<com.beltelor.LORVARELGame.Data.DeviceGeocodingResult>(),
        F.none<com.beltelor.LORVARELGame.Data.ServerIPGeocodingResult>(),
        new FallbackAdsCfg(() => F.none<ShowInterstitialFn>(), () => F.none<BannerShowHideFns>()),
        com.beltelor.LORVARELLib.Utilities.TimingNoOp.instance
      );
    }

    [Fact]
    public void frameworkConfigReadsEveryNetworkWithTestIdsInTestMode() {
      Host.freshStorage();
      var cfg = tlpgame();
      Assert.True(cfg.clientAndConfigSubversionsMatch);
      Assert.Equal("admob-banner-1", cfg.admobs._1.bannerId);
      Assert.Equal("admob-interstitial-8", cfg.admobs._8.interstitialId);
      Assert.Equal(new[] { AdNetwork.TestNetwork, AdNetwork.LORVARELAdNet, AdNetwork.AdMob }, cfg.interstitials.get.waterfallConfig.networks);
      Assert.Equal(Duration.fromSeconds(10), cfg.interstitials.get.waterfallConfig.controllerConfig.adFetchTimeout);
      Assert.Equal(new Url("http://127.0.0.1:1/adnet"), cfg.lorvarelAdNet.baseUrl);
      Assert.Contains("bootup", cfg.analyticsEventWhitelist.gaWhitelist);

      // Switching the shared test-mode flag replaces the configured ad ids with test ids; finally
      // sets it back so later tests read the configured ids.
      com.beltelor.LORVARELGame.LORVARELGame.adNetworkTestMode.value = true;
      try {
        Assert.StartsWith("ca-app-pub-3940256099942544/", tlpgame().admobs._1.bannerId);
        Assert.StartsWith("IMG_16_9_APP_INSTALL#", tlpgame().facebookAudiences._1.bannerPlacementId);
      }
      finally { com.beltelor.LORVARELGame.LORVARELGame.adNetworkTestMode.value = false; }
    }

    [Fact]
    public void crossPromotionLeavesOutThisGameAndKeepsNewFlags() {
      Host.freshStorage();
      var json = File.ReadAllText(Path.Combine(Host.repo, "stubs/server/data/config/tlpxpromo.json"));
      // The parser takes the CDN base and this game's bundle id; the game itself is left out of
      // the list, so only one app remains.
      var parser = TLPXPromoConfig.parser(new Url("http://cdn.example/xpromo/"), "com.beltelor.lorvarel.example".some());
      var xpromo = Config.parseJson(json).rightOrThrow.as_(parser);
      var racer = xpromo.apps.Single();
      Assert.Equal("com.beltelor.racer", racer.bundleIdentifier);
      // Image paths are resolved against the CDN base, and the space in the file name is encoded
      // as %20.
      Assert.Equal("http://cdn.example/xpromo/promo/racer%20main.png", racer.promoImageUrls[0].main.url);

      // First load: every listed app is known, none new.
      Assert.False(new XPromoGridButtonStatefulSettings(racer, isFirstLoad: true, isInstalled: false).isNew.value);
      // A relaunch lists one app more: only that one is new, until it is seen.
      var added = Config.parseJson(json.Replace("com.beltelor.racer", "com.beltelor.added")).rightOrThrow.as_(parser).apps.Single();
      // Each call builds new settings, so the value read back is stored outside the settings
      // object.
      Func<com.beltelor.LORVARELGame.Data.XPromoGridButtonSettings, IRxRef<bool>> isNew =
        app => new XPromoGridButtonStatefulSettings(app, isFirstLoad: false, isInstalled: false).isNew;
      // The previously listed app is not new and the added app is, until setting it to false
      // sticks across new settings objects.
      Assert.Equal(new[] { false, true }, new[] { isNew(racer).value, isNew(added).value });
      isNew(added).value = false;
      Assert.False(isNew(added).value);
    }
  }
}
