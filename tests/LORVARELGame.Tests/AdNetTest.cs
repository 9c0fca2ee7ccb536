/*
 * Drives the game's own ad net end to end against the local HTTP server from StandInServer. Each
 * test edits files under data/ to shape what the server answers, builds the ads from a config
 * whose waterfalls hold only the own ad net, then steps engine frames until a show succeeds.
 * Assertions read back several things: the requests the server recorded under its "adnet" route,
 * the views' textures and active states, and the URLs the application opened. The edits come
 * before ads(...), because requests begin once the ads are initialized, with no show asked for.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using Smooth.Dispose;
using UnityEngine;
using Xunit;

namespace LORVARELGame.Tests {
  /// The stand-in server on loopback with a copy of stubs/server/data, a fresh persistent data path, the ad views
  /// loaded from the resources as the start loads them, and the ads built as the loader builds them.
  public abstract class AdsFixture : IDisposable {
    /// <summary>
    /// Each fixture instance gets its own temp folder. It serves both as the persistent data path
    /// and as the parent of the data/ folder the server serves, so tests share no cache and no
    /// edited file.
    /// </summary>
    protected readonly string dir = Path.Combine(Path.GetTempPath(), "adnet-" + Guid.NewGuid().ToString("N"));
    protected readonly StandInServer.Server server;
    /// <summary>
    /// Assigned only when the ads first ask for their views through the lazies passed in ads();
    /// null until then.
    /// </summary>
    protected LORVARELAdNetInterstitialAdView iView;
    protected LORVARELAdNetBannerAdView bView;

    protected AdsFixture() {
      // Set before the server and the ads are built, so caches made through FileManagement land in
      // this test's folder.
      Application.persistentDataPath = dir;
      Log.d.level = Log.Level.DEBUG; // as a developer's build, where the test network runs
      // The server reads its files on every request, so a test's edits under data(...) change its
      // very next answer.
      server = new StandInServer.Server(Host.freePort(), Host.copyServerData(data(""))).start();
    }

    /// <summary>
    /// Stopping the listener makes GetContextAsync throw, which ends the server's accept loop.
    /// </summary>
    public void Dispose() => server.Dispose();

    /// <summary>
    /// data("") is the folder handed to the server; data("adnet/ads.json") is the file its ad route
    /// reads.
    /// </summary>
    protected string data(string path) => Path.Combine(dir, "data", path);

    /// Runs frames of 1/60 s (with a short sleep, so that HTTP answers arrive) until `done`.
    protected static void until(Func<bool> done, float seconds = 10) => Host.waitFor(done, seconds, 1 / 60f, 3);

    /// <summary>
    /// Waits on a library future with the same 10 s limit and frame stepping as until.
    /// </summary>
    protected static A await<A>(Future<A> f) => Host.wait(f, 10, 1 / 60f, 3);

    /// The stand-in server's config, with the own ad net alone in every waterfall and no wait for interstitials.
    protected LORVARELConfig config(Action<JsonNode> edit = null, FallbackAdsCfg fallback = null) {
      // {base} is replaced as the server's config route replaces it, so every URL in the config
      // points at this server's port.
      var json = JsonNode.Parse(File.ReadAllText(data("config/tlpgame.json")).Replace("{base}", server.baseUrl));
      var ads = json["tlpgame"]["ads"];
      // Zero delay and zero cooldown let a test show interstitials back to back without running
      // engine time between them.
      ads["interstitials"]["first-interstitial-delay"] = 0;
      ads["interstitials"]["cooldown-between-interstitials"] = 0;
      foreach (var t in new[] { "interstitials", "incentivized", "banner" }) {
        // One entry per waterfall, so every ad shown can come only from the own ad net. The large
        // fetch timeout keeps a fetch alive through the tests' 10 s waits.
        ads[t]["waterfall-config"]["networks"] = JsonNode.Parse("[{\"ad-net\": \"lorvarel-adnet\", \"times\": 1}]");
        ads[t]["waterfall-config"]["ad-fetch-timeout"] = 600000;
      }
      // edit runs after the defaults, so a test can override any of them.
      if (edit != null) edit(json);
      // No geocoding results are given, and both fallback functions return None, so nothing else
      // fills in when the ad net has no ad.
      return new LORVARELConfig(
        Config.parseJson(json.ToJsonString()).rightOrThrow, Option<DeviceGeocodingResult>.None,
        Option<ServerIPGeocodingResult>.None,
        fallback ?? new FallbackAdsCfg(() => Option<ShowInterstitialFn>.None, () => Option<BannerShowHideFns>.None),
        TimingNoOp.instance
      );
    }

    /// <summary>
    /// The view lazies assign iView and bView as they build them, which is how tests reach the very
    /// views the ads use.
    /// </summary>
    protected LORVARELAds ads(LORVARELConfig cfg, LORVARELAnalytics analytics = null) =>
      LORVARELAdsInitializer.initialize(
        cfg, analytics ?? new RecordingAnalytics(), TimingNoOp.instance, Log.d,
        new AdTargetingData(Option<Gender>.None, Option<Age>.None, ThingRestriction.Unrestricted),
        F.lazy(() => bView = Ads.bannerView()), F.lazy(() => iView = Ads.interstitialView()), OperationMode.AllAds
      ).get;

    /// <summary>
    /// Calls the pointer handler directly with no event data, as a tap would.
    /// </summary>
    protected static void click(LORVARELAdNetButton b) => b.OnPointerClick(null);

    /// Whether the interstitial just shown comes in with the random drop animation (its background starts above).
    protected static bool dropsIn(LORVARELAdNetInterstitialAdView view) {
      // After 0.1 s a drop-in is still under way, so a background above y = 0 tells that entrance
      // apart from the others.
      EngineHost.run(0.1f);
      return view.interstitialBackground.transform.localPosition.y > 0;
    }
  }

  public class AdNetTest : AdsFixture {
    /// <summary>
    /// The click URL the served creatives carry; opening it shows up in Application.openedURLs.
    /// </summary>
    const string CLICK = "https://play.google.com/store/apps/details?id=com.beltelor.racer";

    /// <summary>
    /// Reads the file as the server holds it, after any edits made in the test.
    /// </summary>
    byte[] file(string name) => File.ReadAllBytes(data("adnet/files/" + name));

    /// The actions tracked for a creative, in order.
    IEnumerable<string> tracked(string creative, bool deliveries = true) =>
      server.recordedFor("adnet").Select(r => r.path).Where(p => p.StartsWith($"/adnet/track/{creative}/"))
        .Select(p => p.Substring(p.LastIndexOf('/') + 1)).Where(a => deliveries || !a.EndsWith("delivery"));

    /// The tracking POSTs are not waited for: they reach the server in their own time and order.
    void assertTracked(string creative, bool deliveries, params string[] actions) {
      // A timeout is swallowed so the Assert below reports which actions are missing or extra. The
      // wait ends as soon as enough track paths have arrived.
      try { until(() => tracked(creative, deliveries).Count() >= actions.Length, 3); } catch (TimeoutException) {}
      // Both sides are sorted because arrival order is not fixed; an extra or repeated action
      // still fails the equality.
      Assert.Equal(actions.OrderBy(x => x), tracked(creative, deliveries).OrderBy(x => x));
    }

    /// <summary>
    /// Exact path match, so requests("ad") leaves out /adnet/apps and track paths.
    /// </summary>
    IEnumerable<StandInServer.Recorded> requests(string path) => server.recordedFor("adnet").Where(r => r.path == "/adnet/" + path);

    [Fact]
    public void interstitialsAreFetchedCachedShownAndTrackedADozenInARow() {
      // Emptied first, so the later Contains check can only match a file this test downloaded.
      var cache = FileManagement.interstitialsCache.strict.get;
      foreach (var f in cache.files.value.get) File.Delete(f);
      // Static creatives enough for every show: the ad net serves each once.
      var creative = JsonNode.Parse(File.ReadAllText(data("adnet/ads.json"))).AsArray()
        .Single(c => (string) c["format"] == "static").ToJsonString();
      // The server skips ids posted as shown, so each show needs its own creative. Replace turns
      // the id creative-static-1 into creative-static-7 in copy 7, and so on up to 40.
      File.WriteAllText(data("adnet/ads.json"),
        "[" + string.Join(",", Enumerable.Range(1, 40).Select(i => creative.Replace("static-1", "static-" + i))) + "]");
      var a = ads(config());
      var shown = Option<AdNetwork>.None;
      // shown keeps the first Some; until retries the show every frame while the fetch and the
      // download are in flight.
      until(() => (shown = a.showInterstitial("level-end")).isSome);
      Assert.Equal(AdNetwork.LORVARELAdNet, shown.get);

      // Banner and rewarded fetches post other formats. The interstitial request is the one that
      // lists static, and it asks for static and video together.
      var request = requests("ad").Single(r => r.form["format"].Contains("static"));
      Assert.Equal(new[] { "static", "video" }, request.form["format"]);
      // request-index 0 marks the first interstitial request of this ads instance.
      Assert.Equal(new[] { "0" }, request.form["request-index"]);
      Assert.Contains(cache.files.value.get, f => File.ReadAllBytes(f).SequenceEqual(file("interstitial.png")));
      // The shown texture's bytes equal the served PNG, so the image came through unchanged.
      Assert.Equal(file("interstitial.png"), ((Texture2D) iView.image.texture).bytes);

      // The first show already counts toward the drop-in the loop below waits for.
      var drops = dropsIn(iView) ? 1 : 0;
      EngineHost.run(2);
      click(iView.downloadGameButton);
      Assert.Equal(CLICK, Application.openedURLs.Last());
      EngineHost.run(1);
      Assert.False(iView.gameObject.activeSelf);
      // The first creative tracks delivery, impression and click, and its view is hidden one
      // second after the click.
      assertTracked("creative-static-1", true, "delivery", "impression", "click");

      // The next ones closed: a dozen in a row, and on until the random drop animation has come.
      for (var i = 2; i <= 12 || drops == 0; i++) {
        until(() => a.showInterstitial("level-end").isSome);
        if (dropsIn(iView)) drops++;
        EngineHost.run(2);
        click(iView.exitButton);
        EngineHost.run(1);
        Assert.False(iView.gameObject.activeSelf);
        assertTracked("creative-static-" + i, true, "delivery", "impression", "close");
      }
    }

    [Fact]
    public void videoShowsATimerUnlessSkippingIsAllowedThenTheFollowUpImage() {
      // With the static format renamed, the server has only video creatives left for interstitial
      // and rewarded requests.
      File.WriteAllText(data("adnet/ads.json"), File.ReadAllText(data("adnet/ads.json")).Replace("\"static\"", "\"none\""));
      var a = ads(config());
      until(() => a.rewardedAdAvailable.value);
      var rewarded = a.showRewarded("shop").get;
      EngineHost.run(1);
      // The video plays into a RenderTexture, with the timer visible.
      Assert.True(iView.timerParent.activeSelf);
      Assert.IsType<RenderTexture>(iView.image.texture);
      // This click leaves the view open; 1.5 s later the follow-up image has replaced the video
      // and the timer is gone.
      click(iView.exitButton); // not while the timer runs
      EngineHost.run(1.5f);
      Assert.Equal(file("interstitial.png"), ((Texture2D) iView.image.texture).bytes);
      Assert.False(iView.timerParent.activeSelf);
      click(iView.exitButton);
      EngineHost.run(1);
      Assert.False(iView.gameObject.activeSelf);
      // videoWatched settles to Some(true) once the follow-up is closed after the full video.
      Assert.True(rewarded.videoWatched.value.get);

      // The same creative as an interstitial shows no timer: skipping is allowed there.
      until(() => a.showInterstitial("level-end").isSome);
      EngineHost.run(1);
      Assert.False(iView.timerParent.activeSelf);
      click(iView.exitButton);
      EngineHost.run(1);
      Assert.False(iView.gameObject.activeSelf);
      // creative-video-1 is tracked for both shows. complete comes from the rewarded video, and
      // skip and close come from the interstitial.
      assertTracked("creative-video-1", true, "delivery", "followup-delivery", "complete",
        "delivery", "followup-delivery", "impression", "close", "skip");
    }

    [Fact]
    public void videoThatCannotBePlayedShowsTheFollowUpImageToClose() {
      File.WriteAllText(data("adnet/ads.json"), File.ReadAllText(data("adnet/ads.json")).Replace("\"static\"", "\"none\""));
      // A text file in place of the mp4 makes playback fail; the follow-up image is expected
      // within 2 s.
      File.WriteAllText(data("adnet/files/video.mp4"), "not a video");
      var a = ads(config());
      until(() => a.rewardedAdAvailable.value);
      var rewarded = a.showRewarded("shop").get;
      EngineHost.run(2);
      Assert.Equal(file("interstitial.png"), ((Texture2D) iView.image.texture).bytes);
      click(iView.exitButton);
      EngineHost.run(1);
      Assert.False(iView.gameObject.activeSelf);
      // Only that the reward outcome has settled is checked, not which way.
      Assert.True(rewarded.videoWatched.value.isSome);
    }

    [Fact]
    public void bannerShowsOpensItsClickUrlAndTheNextIsFetchedAfterIt() {
      var a = ads(config());
      until(() => a.showBanner("menu").isSome);
      EngineHost.run(1);
      Assert.True(bView.canvas.gameObject.activeSelf);
      Assert.Equal(file("banner.png"), ((Texture2D) bView.image.texture).bytes);
      click(bView.downloadGameButton);
      Assert.Equal(CLICK, Application.openedURLs.Last());

      a.hideBanner();
      Assert.False(bView.canvas.gameObject.activeSelf);
      until(() => a.showBanner("menu").isSome);
      // The banner after the hidden one carries request-index 1: the index counts banner requests
      // of this ads instance from 0.
      Assert.Equal(new[] { "0", "1" }, requests("ad").Where(r => r.form["format"][0] == "banner-320x50")
        .Select(r => r.form["request-index"][0]));
    }

    /// <summary>
    /// Calls the fetch path directly, with no ads instance: static format only, request index 0,
    /// and the given ids posted as already shown. baseUrl picks which server route answers.
    /// </summary>
    FetchResult<ServerAPI.InterstitialAd> fetch(string baseUrl, params string[] shown) =>
      ServerAPI.fetchInterstitial(ServerFetch.fetch<ServerAPI.InterstitialAd>(
        ServerFetch.unityWebRequestPost<Either<LogEntry, Option<ServerAPI.InterstitialAd>>>
      ))(new ServerAPI.FetchArgs(
        new ServerAPI.FetchStaticArgs(
          new Url(baseUrl), "google-play", "app", "??", Enumerable.Empty<ServerAPI.AppId>(),
          NonEmpty.sortedSet(ServerAPI.AdFormat.Static)
        ), 0, shown.Select(s => new ServerAPI.CreativeId(s))
      ), Log.d);

    [Fact]
    public void noFillAndAnAnswerNotFromTheAdNetMeanNoAd() {
      var adnet = server.baseUrl + "/adnet";
      // With nothing marked shown, the server answers with the single static creative in ads.json.
      Assert.Equal("creative-static-1", await(fetch(adnet).result).rightValue.get.get.shared.id.v);
      // Once that id is posted as shown, no static creative is left, and the server's null is read
      // as no ad.
      Assert.True(await(fetch(adnet, "creative-static-1").result).rightValue.get.isNone);
      // Another server answers 200 but without X-LORVAREL-AdNet.
      Assert.True(await(fetch(server.baseUrl + "/track").result).rightValue.get.isNone);
    }

    [Fact]
    public void filesAreReusedFromTheCacheAndOldOnesRemoved() {
      // A cache scoped under a fresh GUID, so files from other tests never count.
      var cache = FilesystemDataCache.persistent.strict.get.scoped(Guid.NewGuid().ToString("N")).value.get;
      Disposable<Texture2D> download(string name) => await(FileManagement.downloadStaticImage(
        cache.some(), new Url($"{server.baseUrl}/adnet/files/{name}"), Log.d
      ).future).rightValue.get;
      int downloads(string name) => requests("files/" + name).Count();

      download("banner.png");
      Assert.Equal(file("banner.png"), download("banner.png").value.bytes);
      // The second download came from the cache: the server recorded one request.
      Assert.Equal(1, downloads("banner.png"));

      download("interstitial.png");
      var banner = cache.files.value.get.Single(f => File.ReadAllBytes(f).SequenceEqual(file("banner.png")));
      // Backdated to 8 days, the banner lies between the two cleanup ages below: kept at 30 days,
      // removed at 7.
      File.SetLastAccessTime(banner, DateTime.Now.AddDays(-8));
      FileManagement.cleanupCache(cache, 30.days());
      Assert.Equal(2, cache.files.value.get.Count());
      FileManagement.cleanupCache(cache, 7.days());
      Assert.Single(cache.files.value.get);
      download("banner.png");
      download("interstitial.png");
      // Only the removed banner is fetched again: 2 banner requests in all, while the interstitial
      // stays at 1.
      Assert.Equal(2, downloads("banner.png"));
      Assert.Equal(1, downloads("interstitial.png"));
    }

    [Fact]
    public void videoThatCannotBeStoredIsNotReadyToPlay() {
      var cache = FilesystemDataCache.persistent.strict.get.scoped(Guid.NewGuid().ToString("N")).value.get;
      Directory.Delete((string) cache.root, true); // the system has cleared the cache's folder
      var video = await(FileManagement.downloadVideo(
        cache, new Url($"{server.baseUrl}/adnet/files/video.mp4"), new Url($"{server.baseUrl}/adnet/files/interstitial.png"),
        _ => {}, Log.d
      ).result);
      // The download ends Left instead of reporting a video ready to play.
      Assert.True(video.isLeft);
    }

    [Fact]
    public void appMappingIsFetchedAgainUntilTheServerAnswers() {
      var apps = data("adnet/apps.json");
      var mapping = File.ReadAllText(apps);
      // With apps.json gone, the server answers 404 on the apps route. The ads keep asking, three
      // requests are awaited, and no ad request is posted meanwhile.
      File.Delete(apps);
      var a = ads(config());
      until(() => requests("apps").Count() >= 3);
      Assert.Empty(requests("ad"));
      // Restoring the mapping lets a later apps request succeed, and then an interstitial follows.
      File.WriteAllText(apps, mapping);
      until(() => a.showInterstitial("level-end").isSome);
    }
  }
}
