/*
 * Models the client side of an ad server: value types for package and app ids, creatives, tracking
 * URLs and the ad shapes for each slot, plus config parsers that turn server JSON into them.
 * fetchMapping requests the package-name-to-app-id table. fetchBanner, fetchInterstitial and
 * fetchRewarded each wrap a caller-supplied Fetch delegate with a converter. The converter checks
 * the decoded AdServerResponse's format and builds the slot-specific ad, or returns a LogEntry
 * when the format does not fit. Request parameters come from FetchStaticArgs, which is fixed
 * across requests, and FetchArgs, which adds per-request values. Every struct hashes its fields by
 * multiplying by 397 and XOR-ing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using GenerationAttributes;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net {
  /// <summary>
  /// Stateless container; every member is a type, a pure converter or a request helper, so nothing
  /// here needs an order of calls.
  /// </summary>
  public static class ServerAPI {
    // package name -> app id
    public struct PackageName : IEquatable<PackageName> {
      public readonly string packageName;

      public PackageName(string packageName) {
        this.packageName = packageName;
      }

      public override string ToString() => "PackageName(packageName: " + packageName + ")";

      /// <summary>
      /// Hash starts at 0, so 0 * 397 ^ h is just h: the result equals the string's own hash code,
      /// and 0 for a null name.
      /// </summary>
      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ (packageName == null ? 0 : packageName.GetHashCode());
        return hash;
      }

      /// <summary>
      /// The static string.Equals accepts nulls, so two default-constructed PackageNames compare
      /// equal.
      /// </summary>
      public bool Equals(PackageName other) => string.Equals(packageName, other.packageName);
      public override bool Equals(object obj) => obj is PackageName && Equals((PackageName) obj);
      public static bool operator ==(PackageName left, PackageName right) => left.Equals(right);
      public static bool operator !=(PackageName left, PackageName right) => !left.Equals(right);
    }

    /// <summary>
    /// Returns the server's package-name-to-app-id table, or a LogEntry describing why the request
    /// or parse failed.
    /// </summary>
    public static Future<Either<LogEntry, Option<PackageNameMapping>>> fetchMapping(Url baseUrl) {
      // Appending DateTime.Now.Ticks as the query makes each call's URL differ from the previous
      // one, e.g. "apps?123" then "apps?456", joined to baseUrl by Url's / operator.
      var url = baseUrl / ("apps?" + DateTime.Now.Ticks);
      // The body is decoded as JSON with PackageNameMapping.parser. The request and parse results
      // arrive nested, and flatten merges them into the single Either the signature returns.
      return ServerFetch.unityWebRequestGet(url, response =>
        response.parse(
          Log.d, url,
          responseBody => responseBody.parseResponseBodyAsJson(PackageNameMapping.parser),
          () => ""
        )
      ).map(a => a.flatten());
    }

    public struct AppId : IEquatable<AppId> {
      public readonly string id;

      public AppId(string id) {
        this.id = id;
      }

      public override string ToString() => "AppId(id: " + id + ")";

      /// <summary>
      /// Same scheme as PackageName: the result is the id string's hash, or 0 when id is null.
      /// </summary>
      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ (id == null ? 0 : id.GetHashCode());
        return hash;
      }

      public bool Equals(AppId other) => string.Equals(id, other.id);
      public override bool Equals(object obj) => obj is AppId && Equals((AppId) obj);
      public static bool operator ==(AppId left, AppId right) => left.Equals(right);
      public static bool operator !=(AppId left, AppId right) => !left.Equals(right);

      /// <summary>
      /// Accepts any config string, including an empty one, and wraps it without validation.
      /// </summary>
      public static readonly Config.Parser<
        object, AppId
      > parser =
        Config.stringParser.map(_ => new AppId(_));
    }

    /// <summary>
    /// Lookup table keyed by PackageName; it is built by parser from a JSON object whose keys are
    /// package names.
    /// </summary>
    public struct PackageNameMapping : IEquatable<PackageNameMapping> {
      public readonly Dictionary<PackageName, AppId> dictionary;

      /// <summary>
      /// Prints one entry per line between brackets, joined by ",\n  ", to keep large tables
      /// readable in logs.
      /// </summary>
      public override string ToString() => $"{nameof(PackageNameMapping)}[{dictionary.mkStringEnumNewLines(",\n  ", "[\n  ", "\n]")}]";

      public PackageNameMapping(Dictionary<PackageName, AppId> dictionary) {
        this.dictionary = dictionary;
      }

      /// <summary>
      /// Dictionary does not override GetHashCode, so this hash follows the dictionary instance,
      /// not its contents.
      /// </summary>
      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ (dictionary == null ? 0 : dictionary.GetHashCode());
        return hash;
      }

      /// <summary>
      /// Dictionary.Equals is reference equality: two mappings with identical entries but separate
      /// dictionaries are not equal.
      /// </summary>
      public bool Equals(PackageNameMapping other) => dictionary.Equals(other.dictionary);
      public override bool Equals(object obj) => obj is PackageNameMapping && Equals((PackageNameMapping) obj);
      public static bool operator ==(PackageNameMapping left, PackageNameMapping right) => left.Equals(right);
      public static bool operator !=(PackageNameMapping left, PackageNameMapping right) => !left.Equals(right);

      /// <summary>
      /// Each object key is taken verbatim as a PackageName (the path argument is ignored). Each
      /// value must parse as a string through AppId.parser.
      /// </summary>
      public static readonly Config.Parser<
        object, PackageNameMapping
      > parser =
        Config.dictParser<PackageName, AppId>(
          (path, pkgName) => new PackageName(pkgName),
          AppId.parser
        ).map(_ => new PackageNameMapping(_));
    }

    /// <summary>
    /// Stored as a byte; its wire names live in AdFormat_, which must be updated together with any
    /// new member.
    /// </summary>
    public enum AdFormat : byte {
      Banner320x50, Static, Video
    }

    /// <summary>
    /// Pairs the outbound string form with the inbound parser; both must use the same three
    /// spellings or round trips break.
    /// </summary>
    private static class AdFormat_ {
      /// <summary>
      /// Throws for a value outside the declared members, e.g. (AdFormat) 5, rather than producing
      /// a string.
      /// </summary>
      public static readonly Str<AdFormat> str = new Str.LambdaStr<AdFormat>(f => {
        switch (f) {
        case AdFormat.Banner320x50: return "banner-320x50";
        case AdFormat.Static: return "static";
        case AdFormat.Video: return "video";
        default: throw new Exception($"Unknown ad format: {f}");
        }
      });

      /// <summary>
      /// Returning None for an unrecognised string makes the parse fail. Matching is exact and
      /// case-sensitive, so "Video" is rejected.
      /// </summary>
      public static readonly Config.Parser<object, AdFormat> parser =
        Config.stringParser.flatMap(s => {
          switch (s) {
            case "banner-320x50": return some(AdFormat.Banner320x50);
            case "static":        return some(AdFormat.Static);
            case "video":         return some(AdFormat.Video);
            default:              return Option<AdFormat>.None;
          }
        });
    }

    /// <summary>
    /// Raw, format-agnostic decoding of one ad-server answer; the fetch* converters below reshape
    /// it into a slot-specific ad.
    /// </summary>
    public struct AdServerResponse : IEquatable<AdServerResponse> {
      public readonly AdFormat format;
      public readonly Url file;
      /// <summary>
      /// Optional in the JSON; only parseVideoAd treats its absence as an error.
      /// </summary>
      public readonly Option<Url> videoFollowup;
      public readonly SharedAd shared;

      public AdServerResponse(AdFormat format, Url file, Option<Url> videoFollowup, SharedAd shared) {
        this.format = format;
        this.file = file;
        this.videoFollowup = videoFollowup;
        this.shared = shared;
      }

      public override string ToString() =>
        "AdServerResponse(format: " + format + ", file: " + (string) file +
        ", videoFollowup: " + videoFollowup + ", shared: " + shared + ")";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ format.GetHashCode();
        hash = hash * 397 ^ file.GetHashCode();
        hash = hash * 397 ^ videoFollowup.GetHashCode();
        hash = hash * 397 ^ shared.GetHashCode();
        return hash;
      }

      public bool Equals(AdServerResponse other) =>
        format == other.format && file.Equals(other.file) &&
        videoFollowup.Equals(other.videoFollowup) && shared.Equals(other.shared);
      public override bool Equals(object obj) => obj is AdServerResponse && Equals((AdServerResponse) obj);
      public static bool operator ==(AdServerResponse left, AdServerResponse right) => left.Equals(right);
      public static bool operator !=(AdServerResponse left, AdServerResponse right) => !left.Equals(right);

      /// <summary>
      /// Reads the keys "format", "file", "id", "click" and "track" as required, and
      /// "video-followup" as optional.
      /// </summary>
      public static readonly Config.Parser<
        object, AdServerResponse
      > parser =
        Config.configParser.flatMapTry((_, cfg) => {
          var format = cfg.get("format", AdFormat_.parser);
          var file = new Url(cfg.getString("file"));
          // Absence of the key yields None here instead of failing, so static and banner responses
          // can omit it.
          var videoFollowup = cfg.optGet("video-followup", Config.stringParser);
          return new AdServerResponse(
            format,
            file,
            videoFollowup.map(url => new Url(url)),
            new SharedAd(
              new CreativeId(cfg.getString("id")),
              new Url(cfg.getString("click")),
              TrackingUrl.create(new Url(cfg.getString("track"))).rightOrThrow
            )
          );
        });
    }

    /// <summary>
    /// Events reported through TrackingUrl.withAction; their wire names are in TrackAction_.
    /// </summary>
    public enum TrackAction : byte {
      AdDelivered, Impression, ImpressionClosed, ImpressionClicked, FollowupDelivered,
      ImpressionVideoSkipped, ImpressionVideoCompleted
    }

    /// <summary>
    /// Only an outbound conversion exists, because actions are sent to the server but never read
    /// back.
    /// </summary>
    private static class TrackAction_ {
      /// <summary>
      /// Several wire names differ from the member names, e.g. AdDelivered is "delivery" and
      /// ImpressionVideoSkipped is "skip".
      /// </summary>
      public static readonly Str<TrackAction> str = new Str.LambdaStr<TrackAction>(a => {
        switch (a) {
        case TrackAction.AdDelivered: return "delivery";
        case TrackAction.FollowupDelivered: return "followup-delivery";
        case TrackAction.Impression: return "impression";
        case TrackAction.ImpressionVideoSkipped: return "skip";
        case TrackAction.ImpressionVideoCompleted: return "complete";
        case TrackAction.ImpressionClosed: return "close";
        case TrackAction.ImpressionClicked: return "click";
        default: throw new ArgumentOutOfRangeException(nameof(a), a, null);
        }
      });
    }

    // TrackingUrl has __ACT__ replaced with actual action performed at the end.
    // Value is guaranteed to contain __ACT__.
    public struct TrackingUrl : IEquatable<TrackingUrl> {
      /// <summary>
      /// Must match the literal in the create error message and the text the server puts into the
      /// track URL.
      /// </summary>
      const string ACTION_PLACEHOLDER = "__ACT__";
      readonly Url url;

      /// <summary>
      /// Private, so create is the only way to build a TrackingUrl from a Url, and that enforces
      /// the placeholder rule.
      /// </summary>
      TrackingUrl(Url url) {
        this.url = url;
      }

      /// <summary>
      /// Contains is an ordinal, case-sensitive check. On failure the LogEntry carries the
      /// offending URL as a "url" extra for diagnostics.
      /// </summary>
      public static Either<LogEntry, TrackingUrl> create(Url url) =>
        url.url.Contains(ACTION_PLACEHOLDER)
        ? (Either<LogEntry, TrackingUrl>)new TrackingUrl(url)
        : new LogEntry(
            "Can't find '__ACT__' in tracking url",
            ImmutableArray<Tpl<string, string>>.Empty, ImmutableArray.Create(t("url", url.url))
          );

      /// <summary>
      /// Replace substitutes every occurrence, e.g. "x?a=__ACT__" with Impression becomes
      /// "x?a=impression". The stored URL is left unchanged, so the same TrackingUrl can be reused
      /// for each action.
      /// </summary>
      public Url withAction(TrackAction action) => 
        new Url(url.url.Replace(ACTION_PLACEHOLDER, action.s(TrackAction_.str)));

      public override string ToString() => "TrackingUrl(url: " + (string) url + ")";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ url.GetHashCode();
        return hash;
      }

      public bool Equals(TrackingUrl other) => url.Equals(other.url);
      public override bool Equals(object obj) => obj is TrackingUrl && Equals((TrackingUrl) obj);
      public static bool operator ==(TrackingUrl left, TrackingUrl right) => left.Equals(right);
      public static bool operator !=(TrackingUrl left, TrackingUrl right) => !left.Equals(right);
    }

    // ad when fetching form ad net, w/o front-end logic (i.e. close buttons, countdowns etc.).
    public struct StaticAd : IEquatable<StaticAd> {
      public readonly Url image;

      public StaticAd(Url image) {
        this.image = image;
      }

      public override string ToString() => "StaticAd(image: " + (string) image + ")";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ image.GetHashCode();
        return hash;
      }

      public bool Equals(StaticAd other) => image.Equals(other.image);
      public override bool Equals(object obj) => obj is StaticAd && Equals((StaticAd) obj);
      public static bool operator ==(StaticAd left, StaticAd right) => left.Equals(right);
      public static bool operator !=(StaticAd left, StaticAd right) => !left.Equals(right);
    }

    /// <summary>
    /// Both URLs are required. The followup image comes from the response's video-followup key, via
    /// parseVideoAd.
    /// </summary>
    public struct VideoAd : IEquatable<VideoAd> {
      public readonly Url video;
      public readonly Url followupImage;

      public VideoAd(Url video, Url followupImage) {
        this.video = video;
        this.followupImage = followupImage;
      }

      public override string ToString() =>
        "VideoAd(video: " + (string) video + ", followupImage: " + (string) followupImage + ")";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ video.GetHashCode();
        hash = hash * 397 ^ followupImage.GetHashCode();
        return hash;
      }

      public bool Equals(VideoAd other) => video.Equals(other.video) && followupImage.Equals(other.followupImage);
      public override bool Equals(object obj) => obj is VideoAd && Equals((VideoAd) obj);
      public static bool operator ==(VideoAd left, VideoAd right) => left.Equals(right);
      public static bool operator !=(VideoAd left, VideoAd right) => !left.Equals(right);
    }


    /// <summary>
    /// Fields every ad kind carries, taken from the id, click and track keys of the response.
    /// </summary>
    public struct SharedAd : IEquatable<SharedAd> {
      public readonly CreativeId id;
      public readonly Url clickUrl;
      public readonly TrackingUrl trackingUrl;

      public SharedAd(CreativeId id, Url clickUrl, TrackingUrl trackingUrl) {
        this.id = id;
        this.clickUrl = clickUrl;
        this.trackingUrl = trackingUrl;
      }

      public override string ToString() =>
        "SharedAd(id: " + id + ", clickUrl: " + (string) clickUrl + ", trackingUrl: " + trackingUrl + ")";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ id.GetHashCode();
        hash = hash * 397 ^ clickUrl.GetHashCode();
        hash = hash * 397 ^ trackingUrl.GetHashCode();
        return hash;
      }

      public bool Equals(SharedAd other) =>
        id.Equals(other.id) && clickUrl.Equals(other.clickUrl) && trackingUrl.Equals(other.trackingUrl);
      public override bool Equals(object obj) => obj is SharedAd && Equals((SharedAd) obj);
      public static bool operator ==(SharedAd left, SharedAd right) => left.Equals(right);
      public static bool operator !=(SharedAd left, SharedAd right) => !left.Equals(right);
    }


    public struct BannerAd : IEquatable<BannerAd> {
      public readonly SharedAd shared;
      public readonly StaticAd ad;

      public BannerAd(SharedAd shared, StaticAd ad) {
        this.shared = shared;
        this.ad = ad;
      }

      public override string ToString() => "BannerAd(shared: " + shared + ", ad: " + ad + ")";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ shared.GetHashCode();
        hash = hash * 397 ^ ad.GetHashCode();
        return hash;
      }

      public bool Equals(BannerAd other) => shared.Equals(other.shared) && ad.Equals(other.ad);
      public override bool Equals(object obj) => obj is BannerAd && Equals((BannerAd) obj);
      public static bool operator ==(BannerAd left, BannerAd right) => left.Equals(right);
      public static bool operator !=(BannerAd left, BannerAd right) => !left.Equals(right);
    }

    /// <summary>
    /// Left holds a static image, right holds a video with its followup image; the choice follows
    /// the response format.
    /// </summary>
    public struct InterstitialAd : IEquatable<InterstitialAd> {
      public readonly SharedAd shared;
      public readonly Either<StaticAd, VideoAd> ad;

      public InterstitialAd(SharedAd shared, Either<StaticAd, VideoAd> ad) {
        this.shared = shared;
        this.ad = ad;
      }

      public override string ToString() => "InterstitialAd(shared: " + shared + ", ad: " + ad + ")";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ shared.GetHashCode();
        hash = hash * 397 ^ ad.GetHashCode();
        return hash;
      }

      public bool Equals(InterstitialAd other) => shared.Equals(other.shared) && ad.Equals(other.ad);
      public override bool Equals(object obj) => obj is InterstitialAd && Equals((InterstitialAd) obj);
      public static bool operator ==(InterstitialAd left, InterstitialAd right) => left.Equals(right);
      public static bool operator !=(InterstitialAd left, InterstitialAd right) => !left.Equals(right);
    }

    /// <summary>
    /// Always video; fetchRewarded rejects any other format.
    /// </summary>
    public struct RewardedAd : IEquatable<RewardedAd> {
      public readonly SharedAd shared;
      public readonly VideoAd ad;

      public RewardedAd(SharedAd shared, VideoAd ad) {
        this.shared = shared;
        this.ad = ad;
      }

      public override string ToString() => "RewardedAd(shared: " + shared + ", ad: " + ad + ")";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ shared.GetHashCode();
        hash = hash * 397 ^ ad.GetHashCode();
        return hash;
      }

      public bool Equals(RewardedAd other) => shared.Equals(other.shared) && ad.Equals(other.ad);
      public override bool Equals(object obj) => obj is RewardedAd && Equals((RewardedAd) obj);
      public static bool operator ==(RewardedAd left, RewardedAd right) => left.Equals(right);
      public static bool operator !=(RewardedAd left, RewardedAd right) => !left.Equals(right);
    }

    /// <summary>
    /// Adapts a generic Fetch into a FetchBanner by supplying the response converter. Args and log
    /// pass through unchanged, and only Banner320x50 is accepted.
    /// </summary>
    public static FetchBanner fetchBanner(Fetch<BannerAd> fetch) =>
      (args, log) => fetch(args, resp =>
        resp.format == AdFormat.Banner320x50
        ? (Either<LogEntry, BannerAd>) new BannerAd(resp.shared, new StaticAd(resp.file))
        : LogEntry.simple($"Expected banner to have banner format, but it had {resp.format}"),
        log
      );

    /// <summary>
    /// Static becomes a left ad and Video a right ad. The video branch can still fail inside
    /// parseVideoAd.
    /// </summary>
    public static FetchInterstitial fetchInterstitial(Fetch<InterstitialAd> fetch) =>
      (args, log) => fetch(args, resp => {
        switch (resp.format) {
          case AdFormat.Static:
            // The InterstitialAd converts implicitly to the right side of the Either the lambda
            // returns.
            return new InterstitialAd(resp.shared, parseStaticAd(resp));
          case AdFormat.Video:
            return parseVideoAd(resp).mapRight(ad => new InterstitialAd(resp.shared, ad));
        }
        // Reached for Banner320x50 and for any value not matched above.
        return LogEntry.simple($"Expected interstitial to have other format than {resp.format}");
      }, log);

    /// <summary>
    /// Only Video is accepted, and even then parseVideoAd fails when video-followup was absent.
    /// </summary>
    public static FetchRewarded fetchRewarded(Fetch<RewardedAd> fetch) =>
      (args, log) => fetch(args, resp =>
        resp.format == AdFormat.Video
        ? parseVideoAd(resp).mapRight(ad => new RewardedAd(resp.shared, ad))
        : LogEntry.simple($"Expected rewarded to have other format than {resp.format}"),
        log
      );

    /// <summary>
    /// Uses only file and ignores any video-followup that came with the response.
    /// </summary>
    static StaticAd parseStaticAd(AdServerResponse resp) =>
      new StaticAd(resp.file);

    /// <summary>
    /// The isSome test guards __unsafeGetValue, so the value is read only when present; without a
    /// followup the result is a LogEntry.
    /// </summary>
    internal static Either<LogEntry, VideoAd> parseVideoAd(AdServerResponse resp) =>
      resp.videoFollowup.isSome
      ? (Either<LogEntry, VideoAd>) new VideoAd(resp.file, resp.videoFollowup.__unsafeGetValue)
      : LogEntry.simple("Video ad does not have a followup image link!");

    public struct CreativeId : IEquatable<CreativeId> {
      public readonly string v;

      public CreativeId(string v) {
        this.v = v;
      }

      public override string ToString() => "CreativeId(v: " + v + ")";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ (v == null ? 0 : v.GetHashCode());
        return hash;
      }

      public bool Equals(CreativeId other) => string.Equals(v, other.v);
      public override bool Equals(object obj) => obj is CreativeId && Equals((CreativeId) obj);
      public static bool operator ==(CreativeId left, CreativeId right) => left.Equals(right);
      public static bool operator !=(CreativeId left, CreativeId right) => !left.Equals(right);

      /// <summary>
      /// Ordinal comparison orders by character code, so "B" sorts before "a".
      /// </summary>
      [PublicAPI]
      public static IComparer<CreativeId> comparer { get; } =
        Comparable.lambda<CreativeId>((a, b) =>
          CompareResultExts.asCmpRes(string.Compare(a.v, b.v, StringComparison.Ordinal))
        );
    }

    // Fetch args that stay the same between requests.
    public struct FetchStaticArgs : IEquatable<FetchStaticArgs> {
      /// <summary>
      /// Carried in these args but not emitted by toParams.
      /// </summary>
      public readonly Url baseUrl;
      public readonly string variant;
      public readonly string app;
      public readonly string countryCode;
      /// <summary>
      /// Held as given; it is neither copied nor turned into a request parameter by this type.
      /// </summary>
      public readonly IEnumerable<AppId> installedApps;
      /// <summary>
      /// NonEmpty guarantees at least one format parameter; the sorted set emits them in enum
      /// order.
      /// </summary>
      public readonly NonEmpty<ImmutableSortedSet<AdFormat>> formats;

      public FetchStaticArgs(
        Url baseUrl, string variant, string app, string countryCode,
        IEnumerable<AppId> installedApps, NonEmpty<ImmutableSortedSet<AdFormat>> formats
      ) {
        this.baseUrl = baseUrl;
        this.variant = variant;
        this.app = app;
        this.countryCode = countryCode;
        this.installedApps = installedApps;
        this.formats = formats;
      }

      /// <summary>
      /// Emits one "format" pair per requested format, e.g. {Static, Video} gives format=static,
      /// format=video.
      /// </summary>
      public IEnumerable<KeyValuePair<string, string>> toParams() =>
        formats.item.Select(f => kv("format", f.s(AdFormat_.str)));

      public override string ToString() =>
        $"{nameof(FetchStaticArgs)}(" +
          $"{nameof(baseUrl)}: {(string) baseUrl}, " +
          $"{nameof(variant)}: {variant}, " +
          $"{nameof(app)}: {app}, " +
          $"{nameof(countryCode)}: {countryCode}, " +
          $"{nameof(installedApps)}: [{Helpers.enumerableToString(installedApps)}], " +
          $"{nameof(formats)}: {formats}" +
        ")";

      /// <summary>
      /// installedApps contributes its instance hash, so equal contents in different collections
      /// hash differently.
      /// </summary>
      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ baseUrl.GetHashCode();
        hash = hash * 397 ^ (variant == null ? 0 : variant.GetHashCode());
        hash = hash * 397 ^ (app == null ? 0 : app.GetHashCode());
        hash = hash * 397 ^ (countryCode == null ? 0 : countryCode.GetHashCode());
        hash = hash * 397 ^ (installedApps == null ? 0 : installedApps.GetHashCode());
        hash = hash * 397 ^ formats.GetHashCode();
        return hash;
      }

      /// <summary>
      /// installedApps.Equals is reference equality for List and array instances, so args built
      /// from separate but equal lists compare unequal.
      /// </summary>
      public bool Equals(FetchStaticArgs other) =>
        baseUrl.Equals(other.baseUrl) && string.Equals(variant, other.variant) &&
        string.Equals(app, other.app) && string.Equals(countryCode, other.countryCode) &&
        installedApps.Equals(other.installedApps) && formats.Equals(other.formats);
      public override bool Equals(object obj) => obj is FetchStaticArgs && Equals((FetchStaticArgs) obj);
      public static bool operator ==(FetchStaticArgs left, FetchStaticArgs right) => left.Equals(right);
      public static bool operator !=(FetchStaticArgs left, FetchStaticArgs right) => !left.Equals(right);
    }

    // Args which change between different fetch requests
    public struct FetchArgs : IEquatable<FetchArgs> {
      public readonly FetchStaticArgs staticArgs;
      /// <summary>
      /// Sent verbatim as the decimal "request-index" parameter.
      /// </summary>
      public readonly uint requestIndex;
      /// <summary>
      /// Each id becomes a "shown" parameter. The sequence is enumerated lazily when toParams'
      /// result is enumerated, not when FetchArgs is built.
      /// </summary>
      public readonly IEnumerable<CreativeId> creativeIdsShownInThisSession;

      /// <summary>
      /// Static params come first, then request-index, then one shown pair per creative. E.g.
      /// formats {Video}, index 3 and shown [a, b] give format=video, request-index=3, shown=a,
      /// shown=b.
      /// </summary>
      public IEnumerable<KeyValuePair<string, string>> toParams() =>
        staticArgs.toParams()
          .Concat(kv("request-index", requestIndex.ToString()).Yield())
          .Concat(creativeIdsShownInThisSession.Select(c => kv("shown", c.v)));

      public FetchArgs(FetchStaticArgs staticArgs, uint requestIndex, IEnumerable<CreativeId> creativeIdsShownInThisSession) {
        this.staticArgs = staticArgs;
        this.requestIndex = requestIndex;
        this.creativeIdsShownInThisSession = creativeIdsShownInThisSession;
      }

      public override string ToString() =>
        "FetchArgs(staticArgs: " + staticArgs + ", requestIndex: " + requestIndex +
        ", creativeIdsShownInThisSession: [" + Helpers.enumerableToString(creativeIdsShownInThisSession) + "])";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ staticArgs.GetHashCode();
        // The unchecked cast wraps values above int.MaxValue to negatives, e.g. 4294967295 becomes
        // -1, which is harmless for hashing.
        hash = hash * 397 ^ (int) requestIndex;
        hash = hash * 397 ^ (creativeIdsShownInThisSession == null ? 0 : creativeIdsShownInThisSession.GetHashCode());
        return hash;
      }

      /// <summary>
      /// Like FetchStaticArgs, the shown-ids sequence is compared by its own Equals, not element by
      /// element.
      /// </summary>
      public bool Equals(FetchArgs other) =>
        staticArgs.Equals(other.staticArgs) && requestIndex == other.requestIndex &&
        creativeIdsShownInThisSession.Equals(other.creativeIdsShownInThisSession);
      public override bool Equals(object obj) => obj is FetchArgs && Equals((FetchArgs) obj);
      public static bool operator ==(FetchArgs left, FetchArgs right) => left.Equals(right);
      public static bool operator !=(FetchArgs left, FetchArgs right) => !left.Equals(right);
    }
  }
}
