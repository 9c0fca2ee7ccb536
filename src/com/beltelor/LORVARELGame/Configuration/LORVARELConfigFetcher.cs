/*
 * Fetches the game's remote config by requesting every configured URL and keeping the first
 * success. fetch gathers build, device and player details into one query string and into tag and
 * extra lists, and appends that query to each base URL. It then hands the URLs to fetchConfig,
 * which requests each one with a timeout, can require a server header, and maps the body and any
 * IP geocoding header into the result. When no URL succeeds, all errors are gathered into one
 * Failure and logged. A no-op fetcher returns a future that is left unfulfilled.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Net;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELGame.LORVARELGame;
using Str = com.beltelor.LORVARELLib.Data.typeclasses.Str;

namespace com.beltelor.LORVARELGame.Configuration {
  public class LORVARELConfigFetcherUrls {
    public readonly ImmutableArray<Url> urls; 
    public readonly bool checkServerHeaders;

    public LORVARELConfigFetcherUrls(ImmutableArray<Url> urls, bool checkServerHeaders) {
      this.urls = urls;
      this.checkServerHeaders = checkServerHeaders;
    }
  }

  public static class ITLPConfigFetcherExts {
    /// <summary>
    /// Always passes the fixed LORVARELConfig.cfgVer, so callers choose only the URLs, timeout and
    /// the optional device and player details.
    /// </summary>
    public static Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetchLORVARELGameCfg(
      this ITLPConfigFetcher fetcher, Duration fetchTimeout, LORVARELConfigFetcherUrls urls,
      Option<DeviceGeocodingResult> deviceGeocoding,
      Option<DeviceInfo> deviceInfo,
      Option<Age> playerAge,
      ILog log
    ) {
      return fetcher.fetch(
        LORVARELConfig.cfgVer, deviceGeocoding, deviceInfo, fetchTimeout, urls, playerAge, log
      );
    }
  }

  /// <summary>
  /// Anything waiting on this fetcher's future never gets a value; one shared instance exists
  /// because the constructor is private.
  /// </summary>
  public class LORVARELConfigFetcherNoOp : ITLPConfigFetcher {
    public static readonly ITLPConfigFetcher instance = new LORVARELConfigFetcherNoOp();
    
    LORVARELConfigFetcherNoOp() {}
    
    public Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetch(
      CfgVer cfgVer, Option<DeviceGeocodingResult> deviceGeocoding,
      Option<DeviceInfo> deviceInfo, Duration fetchTimeout,
      LORVARELConfigFetcherUrls urls, Option<Age> playerAge, ILog log
    ) => Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>.unfulfilled;
  }

  public class LORVARELConfigFetcher : ITLPConfigFetcher {
    /// <summary>
    /// Carries every error collected from the URLs that were tried, so logs and callers can see why
    /// each one failed.
    /// </summary>
    public struct Failure {
      public readonly ImmutableArray<ConfigFetchError> errors;

      public Failure(ImmutableArray<ConfigFetchError> errors) {
        this.errors = errors;
      }

      public override string ToString() => $"{nameof(LORVARELConfigFetcher)}.{nameof(Failure)}({errors.asDebugString()})";
    }

    public static readonly ITLPConfigFetcher instance = new LORVARELConfigFetcher();

    /// <summary>
    /// Starts true. While it is true, WWW errors are logged at ERROR; otherwise they drop to DEBUG.
    /// </summary>
    static readonly IRxRef<bool> showConfigFetchErrors = RxRef.a(true);
    
    LORVARELConfigFetcher() {}

    public Future<Either<Failure, ConfigJsonWithURLAndCfgVer>> fetch(
      CfgVer cfgVer, Option<DeviceGeocodingResult> deviceGeocoding, 
      Option<DeviceInfo> deviceInfo, Duration fetchTimeout,
      LORVARELConfigFetcherUrls urls, Option<Age> playerAge, ILog log
    ) {
      // Each tags or extras call appends the pair both to qs and to its own builder, so the
      // request URL and the log context carry the same pairs.
      var qs = new QueryString();
      var tagsBuilder = ImmutableArray.CreateBuilder<Tpl<string, string>>();
      var extrasBuilder = ImmutableArray.CreateBuilder<Tpl<string, string>>();
      Act<string, string> tbuild(ImmutableArray<Tpl<string, string>>.Builder builder) => 
        (key, value) => {
          qs.append(key, value);
          builder.Add(F.t(key, value));
        };
      var tags = tbuild(tagsBuilder);
      var extras = tbuild(extrasBuilder);

      tags("game", GeneratedBuildInfo.productShortName);
      tags("app-ver", appVersion);
      // Optional values add their tags only when a value is present, so absent ones leave no key
      // in the query.
      foreach (var variant in GeneratedBuildInfo.gameVariantName) 
        tags("game-variant", variant);
      tags("cfg-ver", cfgVer.value);
      tags("build", Debug.isDebugBuild ? "debug" : "prod");
      foreach (var geocoding in deviceGeocoding) 
        tags("device-country", geocoding.result.countryCode);
      foreach (var di in deviceInfo) {
        tags("device-manufacturer", di.manufacturer);
        tags("device-modelcode", di.modelCode);
      }
      foreach (var age in playerAge) {
        tags("age", age.s());
      }

      // Extras also go into the query but are kept apart from tags; the tick count changes over
      // time, so requests made at different moments get different URLs.
      extras("t", DateTime.Now.Ticks.s());
      extras("segment", LORVARELGameAnalytics.segment.value.s());

      // This is read only after every pair is appended, and the same query and the same immutable
      // lists are shared by all URLs.
      var fetchUrlQs = qs.queryString;
      var immutableTags = tagsBuilder.MoveToImmutableSafe();
      var immutableExtras = extrasBuilder.MoveToImmutableSafe();
      // Each base URL gets the shared query appended after a "?", along with the tags and extras
      // used as context when logging errors.
      Fn<Url, ConfigFetcher.UrlWithContext> fetchUrlMapper = url =>
        new ConfigFetcher.UrlWithContext(
          new Uri($"{url.s()}?{fetchUrlQs.s()}"),
          immutableTags,
          immutableExtras
        );

      return fetchConfig(
        fetchTimeout, urls.urls, urls.checkServerHeaders, fetchUrlMapper, (cfg, fetchUrl, ipGeocoding) =>
          new ConfigJsonWithURLAndCfgVer(new ConfigJsonWithURL(cfg, fetchUrl), cfgVer, ipGeocoding),
        log
      );
    }

    /// <summary>
    /// Starts one fetch per URL, each bounded by fetchTimeout. The result is the first success
    /// mapped through resultMapper, or a Left holding a Failure with all errors, which is logged
    /// before it is returned.
    /// </summary>
    public static Future<Either<Failure, A>> fetchConfig<A>(
      Duration fetchTimeout, ImmutableArray<Url> urls, bool checkServerHeaders, 
      Fn<Url, ConfigFetcher.UrlWithContext> fetchUrlMapper,
      Fn<string, ConfigFetcher.UrlWithContext, Option<ServerIPGeocodingResult>, A> resultMapper,
      ILog log
    ) {
      var result = urls.Select(url => {
        var fetchUrl = fetchUrlMapper(url);
        return (
          ConfigFetcher.fetch(fetchUrl)
          .withTimeout(fetchTimeout)
          .mapVal(e => checkServerHeaders 
            ? ConfigFetcher.checkingServerHeader(e, "X-Organization", "Sample Studio")
            : e
          )._2
          .mapT<ConfigFetchError, WWWWithHeaders, A>(wwwWithHeaders => {
            // The optional X-IP-Geocode header, when present, is wrapped as the server's IP
            // geocoding result; without it, ipGeocoding is empty.
            var ipGeocoding = wwwWithHeaders.headers.get("X-IP-Geocode").map(
              (string ipGeocodeRes) => new ServerIPGeocodingResult(
                new GeocodeResult(ipGeocodeRes)
              )
            );
            return resultMapper(wwwWithHeaders.www.text, fetchUrl, ipGeocoding);
          })
        );
      });

      // The errors from the failed requests are collected into an ImmutableArray. Only this
      // failure path builds a Failure and logs it.
      return result.firstOfSuccessfulCollect(_ => _.ToImmutableArray()).map((Either<ImmutableArray<ConfigFetchError>, A> e) => e.mapLeft(errs => {
        var failure = new Failure(errs);
        logErrors(failure, log);
        return failure;
      }));
    }

    public static void logErrors(Failure failure, ILog log) {
      foreach (var error in failure.errors) {
        // Only WWW errors can reach ERROR; every other error type is logged at DEBUG. The willLog
        // check skips building the entry when the level is off, and the failing URL is added next
        // to the request's own extras.
        var level =
          error is ConfigWWWError && showConfigFetchErrors.value ? Log.Level.ERROR : Log.Level.DEBUG;
        if (log.willLog(level)) log.log(level, new LogEntry(
          $"Error while fetching configs: {error.message}", error.url.tags,
          error.url.extras.Add(F.t("url", error.url.url.ToString())), true
        ));
      }
    }
  }
}
