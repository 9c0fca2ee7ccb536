/*
 * Starts the network fetches for the game's configs early in startup and turns the results into
 * usable config values later, pairing each config with an optional on-disk cache blob. The
 * `startFetchConfigs` overloads all lead to one method that starts a future for each immediate
 * config, the tlpgame config and the xpromo config, and packs them into
 * `StartFetchConfigsStageResult`. The caller can run `waitForImmediateCfgEnumerator` as a
 * coroutine to give those futures time to finish, then calls `parseConfigs`. That call resolves
 * the immediate configs right away from the network, the cache or the defaults, and wraps tlpgame
 * and xpromo in delayed-init subsystems that parse on demand. Each config that parses is stored
 * back to its cache blob, and analytics events record fetch starts, fetch failures and where each
 * config came from.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using GenerationAttributes;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;
using static com.beltelor.LORVARELLib.Functional.F;
using static com.beltelor.LORVARELLib.Configuration.Config; // configParser

namespace com.beltelor.LORVARELGame.Init {
    [PublicAPI]
    public static class LORVARELGameLoader {
        /// <summary>
        /// Used as the analytics and log name of the tlpgame config and of its delayed-init
        /// subsystem.
        /// </summary>
        const string CONFIG_NAME_TLPGAME = "tlpgame";
        /// <summary>
        /// Used as the xpromo subsystem's name and as part of the xpromo cache file name.
        /// </summary>
        const string CONFIG_NAME_TLPXPROMO = "tlpxpromo";

        /// <summary>
        /// Used as the background-fetch timeout passed to every fetcher call when a caller uses the
        /// overload without an explicit duration.
        /// </summary>
        public static readonly Duration DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING = Duration.fromSeconds(120);
        public static readonly Duration DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED = Duration.fromSeconds(10);
        public static readonly Duration DEFAULT_WAIT_FOR_CONFIGS_CACHED = Duration.fromSeconds(3);

        /// <summary>
        /// Ties one immediate config's name to its optional cache blob and to the fetch future
        /// started for it.
        /// </summary>
        public struct StartFetchConfigsImmediateConfig {
            public readonly string name;
            public readonly Option<ICachedBlob<byte[]>> cache;
            public readonly Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> future;

            public StartFetchConfigsImmediateConfig(
                string name, Option<ICachedBlob<byte[]>> cache,
                Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> future
            ) {
                this.name = name;
                this.cache = cache;
                this.future = future;
            }
            
            /// <summary>
            /// Is false when there is no cache blob at all, so a config with no cache counts as
            /// uncached when `configFetchMaxTime` picks its wait.
            /// </summary>
            public bool cached => cache.exists(a => a.cached);
        }
        
        /// <summary>
        /// Starts fetching configs, should be called as early as possible.
        /// </summary>
        public static StartFetchConfigsStageResult startFetchConfigs(
            ImmediateConfigsData<ImmediateConfigData> immediateConfigsData,
            Option<LORVARELConfigFetcherUrls> xpromoUrls,
            Option<DeviceGeocodingResult> deviceGeocoding,
            Option<Age> playerAge,
            Option<LORVARELConfigFetcherUrls> lorvarelGameUrls, LORVARELAnalytics analytics, ILog log
        ) => startFetchConfigs(
            DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING, deviceGeocoding, playerAge,
            immediateConfigsData, lorvarelGameUrls, xpromoUrls, analytics, log
        );
        
        /// <summary>
        /// Starts fetching configs, should be called as early as possible.
        /// </summary>
        /// <param name="waitForBackgroundFetchForCaching">
        /// Timeout for fetching in background for the cached versions of configs.
        /// </param>
        public static StartFetchConfigsStageResult startFetchConfigs(
            Duration waitForBackgroundFetchForCaching,
            Option<DeviceGeocodingResult> deviceGeocoding,
            Option<Age> playerAge,
            ImmediateConfigsData<ImmediateConfigData> immediateConfigsData,
            Option<LORVARELConfigFetcherUrls> lorvarelGameUrls,
            Option<LORVARELConfigFetcherUrls> xpromoUrls,
            LORVARELAnalytics analytics,
            ILog log
        ) => startFetchConfigs(
            waitForBackgroundFetchForCaching, deviceGeocoding, playerAge,
            immediateConfigsData, lorvarelGameUrls, xpromoUrls, analytics,
            configsCache.strict,
            Parts.tlpgame_config ? (ITLPConfigFetcher) LORVARELConfigFetcher.instance : LORVARELConfigFetcherNoOp.instance,
            log
        );

        /// <summary>
        /// Built lazily from the persistent filesystem cache, narrowed to a "configs" scope. It is
        /// None when there is no persistent cache or the scope cannot be made, and every blob below
        /// is then None too.
        /// </summary>
        static readonly LazyVal<Option<ICache<byte[]>>> configsCache =
            FilesystemDataCache.persistent.lazyMap(maybeCache => {
                var lorvarelCfgsCache = maybeCache
                    .flatMap(a => a.scoped("configs").value);
                return lorvarelCfgsCache.map(a => a.asCache());
            });

        /// <summary>
        /// Starts fetching configs, should be called as early as possible.
        /// </summary>
        /// <param name="waitForBackgroundFetchForCaching">
        /// Timeout for fetching in background for the cached versions of configs.
        /// </param>
        public static StartFetchConfigsStageResult startFetchConfigs(
            Duration waitForBackgroundFetchForCaching,
            Option<DeviceGeocodingResult> deviceGeocoding, Option<Age> playerAge,
            ImmediateConfigsData<ImmediateConfigData> immediateConfigsData,
            Option<LORVARELConfigFetcherUrls> lorvarelGameUrls, Option<LORVARELConfigFetcherUrls> xpromoUrls,
            LORVARELAnalytics analytics,
            Option<ICache<byte[]>> cacheOpt, ITLPConfigFetcher cfgFetcher, ILog log,
            ITimeContext __timeContext = null
        ) {
            // A null `__timeContext` is replaced with the default, so callers only pass one when
            // they need to control the clock.
            var timeContext = __timeContext.orDefault();
            // Created once and shared by all fetch closures below.
            var deviceInfo = DeviceInfo.create();
            
            // The cache blob name is the config name, "-", then a file name derived from `cfgVer`
            // and `cfgSubVer`. A new config version therefore reads and writes a different blob
            // and never loads data cached for an older version.
            var immediateCfgsFtrs = immediateConfigsData.map(cfg => {
                var cache = cacheOpt.map(c => c.blobFor(
                    cfg.name + "-" + LORVARELConfigsWithURLAndCfgVerCacheOps.instance.cacheFileNameFor(
                        cfg.cfgVer, cfg.cfgSubVer.some()
                    )
                ));
                // `fetchConfig` calls the closure at once, so each immediate fetch has already
                // started when this map returns.
                var future = fetchConfig(
                    cfg.name, log, analytics, timeContext,
                    () => {
                        var fetchResult = cfgFetcher.fetch(
                            cfg.cfgVer, deviceGeocoding, deviceInfo, waitForBackgroundFetchForCaching,
                            cfg.urls, playerAge, log
                        );
                        // The debug line is written after `fetch` returns, so it follows the start
                        // of the request rather than coming before it.
                        if (log.isDebug()) log.debug(
                            $"Fetching {cfg.name} configs for {cfg.cfgVer}, {deviceGeocoding}, " +
                            $"timeout={waitForBackgroundFetchForCaching} from {cfg.urls.asDebugString()}"
                        );
                        return fetchResult;
                    }
                );
                return new StartFetchConfigsImmediateConfig(cfg.name, cache, future);
            });

            // The tlpgame fetch starts only when URLs are given. Its cache blob below is still
            // created, so `parseConfigs` can fall back to cached data.
            var lorvarelGameFtrOpt = lorvarelGameUrls.map(urls => fetchConfig(
                CONFIG_NAME_TLPGAME, log, analytics, timeContext, () => cfgFetcher.fetchLORVARELGameCfg(
                    waitForBackgroundFetchForCaching, urls, deviceGeocoding, deviceInfo, playerAge, log
                )
            ));
            // Keyed by "lorvarel-" plus a file name from `LORVARELConfig`'s own version and
            // sub-version, so cached data is tied to that config format.
            var lorvarelCfgCache = cacheOpt.map(
                c => c.blobFor(
                    "lorvarel-" + 
                    LORVARELConfigsWithURLAndCfgVerCacheOps.instance.cacheFileNameFor(
                        LORVARELConfig.cfgVer, LORVARELConfig.cfgSubVersion.some()
                    )
                )
            );

            // Xpromo goes straight to `LORVARELConfigFetcher.fetchConfig` and skips both the
            // injected `cfgFetcher` and the `fetchConfig` helper. It therefore gets no FetchStart
            // or FetchFailed analytics and no fetch-time log. Each URL string becomes a `Uri` with
            // empty tag and extra lists, and the result keeps the JSON with the URL it came from.
            var xpromoFtrOpt = xpromoUrls.map(urls => LORVARELConfigFetcher.fetchConfig(
                waitForBackgroundFetchForCaching, urls.urls, urls.checkServerHeaders,
                url => new ConfigFetcher.UrlWithContext(
                    new Uri((string) url), ImmutableArray<Tpl<string, string>>.Empty, ImmutableArray<Tpl<string, string>>.Empty
                ), (json, fetchUrl, _) => new ConfigJsonWithURL(json, fetchUrl), log
            ));
            var xpromoCacheBlob = cacheOpt.map(
                c => c.blobFor(
                    LORVARELConfigsWithURLOps.instance.cacheFileNameFor(CONFIG_NAME_TLPXPROMO, TLPXPromoConfig.version)
                )
            );

            // Missing URLs become futures that never complete. Later stages therefore see no
            // network value and use the cache.
            var lorvarelGameConfigJsonF = lorvarelGameFtrOpt
                .getOrElse(Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>.unfulfilled);
            var xpromoConfigJsonF = xpromoFtrOpt
                .getOrElse(Future.unfulfilled<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURL>>());
            return new StartFetchConfigsStageResult(
                immediateCfgsFtrs, lorvarelCfgCache, xpromoCacheBlob, deviceGeocoding,
                lorvarelGameConfigJsonF, xpromoConfigJsonF
            );
        }

        /// <summary>
        /// Takes a start time from `timeContext`, reports FetchStart, starts the fetch and, on
        /// completion, logs the elapsed time. Only a failure sends another analytics event
        /// (FetchFailed). Success is reported later, when the config is initialized.
        /// </summary>
        private static Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetchConfig(
            string name, ILog log, LORVARELAnalytics analytics, ITimeContext timeContext,
            System.Func<Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>> fetch
        ) {
            var startTime = timeContext.passedSinceStartup;
            analytics.report(new AE_Loader_Config(AE_Loader_Config.Kind.FetchStart, name));
            var ftr = fetch();
            ftr.onComplete(e => {
                var time = timeContext.passedSinceStartup - startTime;
                e.voidFold(
                    fail => {
                        analytics.report(new AE_Loader_Config(AE_Loader_Config.Kind.FetchFailed, name));
                        if (log.isInfo()) log.info($"Config {name} fetch failed in {time}: {fail}");
                    },
                    _ => {
                        if (log.isInfo()) log.info($"Config {name} fetch completed in {time}");
                    }
                );
            });
            return ftr;
        }


        /// <summary>
        /// Result of the fetch stage: pending futures and cache blobs, consumed by the waiting
        /// coroutine and then by `parseConfigs`.
        /// </summary>
        [PublicAPI]
        public struct StartFetchConfigsStageResult : IEquatable<StartFetchConfigsStageResult> {
            public readonly ImmediateConfigsData<StartFetchConfigsImmediateConfig> immediateCfgsData;
            public readonly Option<ICachedBlob<byte[]>> lorvarelCfgCache;
            public readonly Option<ICachedBlob<byte[]>> xpromoCfgCache;
            public readonly Option<DeviceGeocodingResult> deviceGeocoding;
            public readonly Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> lorvarelGameConfigJsonF;
            public readonly Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURL>> xpromoConfigJsonF;

            /// <summary>
            /// Gives the longest time to wait for one config, depending on whether a cached copy
            /// exists. A cached config can use a shorter limit because a fallback is available.
            /// </summary>
            public delegate Duration ConfigFetchMaxTime(bool isCached);

            public StartFetchConfigsStageResult(
                ImmediateConfigsData<StartFetchConfigsImmediateConfig> immediateCfgsData,
                Option<ICachedBlob<byte[]>> lorvarelCfgCache,
                Option<ICachedBlob<byte[]>> xpromoCfgCache,
                Option<DeviceGeocodingResult> deviceGeocoding,
                Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> lorvarelGameConfigJsonF,
                Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURL>> xpromoConfigJsonF
            ) {
                this.immediateCfgsData = immediateCfgsData;
                this.lorvarelCfgCache = lorvarelCfgCache;
                this.xpromoCfgCache = xpromoCfgCache;
                this.deviceGeocoding = deviceGeocoding;
                this.lorvarelGameConfigJsonF = lorvarelGameConfigJsonF;
                this.xpromoConfigJsonF = xpromoConfigJsonF;
            }

            /// <summary>
            /// Yields every 0.2 s of real time until all immediate futures have completed or the
            /// time since `startRealtime` passes the largest limit among the configs. For example,
            /// with one cached config at 3 s and one uncached at 10 s, it waits at most 10 s. With
            /// no immediate configs, or when `Parts.tlpgame_config` is off, it ends at once and
            /// logs nothing.
            /// </summary>
            public IEnumerator waitForImmediateCfgEnumerator(
                Duration startRealtime, ConfigFetchMaxTime configFetchMaxTime,
                ILog log, ITimeContext timeContext = null
            ) {
                timeContext = timeContext.orDefault();
                if (Parts.tlpgame_config) {
                    // A struct's `this` cannot be captured by a lambda or local function, so the
                    // code works on a local copy.
                    var self = this;
                    bool stillFetching() => self.immediateCfgsData.Any(b => b.future.value.isNone);
                    var max = self
                        .immediateCfgsData.map(cfg => configFetchMaxTime(cfg.cached))
                        .max(Duration.comparable);
                    // `max` is None only when there are no immediate configs.
                    if (max.isNone) yield break;
                    var waitTime = max.get;
                    // One wait object is reused for every yield instead of allocating a new one
                    // each loop.
                    var waitForSecondsRealtime = new WaitForSecondsRealtimeReusable(0.2f);
                    // Elapsed time is `passedSinceStartup - startRealtime`, so `startRealtime`
                    // must be read from that same clock.
                    while (stillFetching() && timeContext.passedSinceStartup - startRealtime <= waitTime) {
                        yield return waitForSecondsRealtime;
                    }

                    // Runs after the loop, so each config is logged as loaded, as an error or as
                    // still not loaded when time ran out.
                    foreach (var cfg in self.immediateCfgsData) {
                        reportConfigState(cfg.name, cfg.future, log);
                    }
                }
            }

            /// <summary>
            /// A pending future prints "not loaded". A completed one prints the failure text or
            /// "loaded".
            /// </summary>
            private static void reportConfigState(string name, Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> configF, ILog log) {
                if (log.isInfo()) {
                    var status = configF.value.fold("not loaded", e => e.fold(
                        err => $"error: {err}",
                        _ => "loaded"
                    ));
                    log.info($"Config {name}: {status}");
                }
            }

            /// <summary>
            /// Extracts the JSON-with-URL from the source and runs it through
            /// `LORVARELConfigCreator` with the given parser. Each error is logged with the URL's
            /// tags, and the URL is added to the error's extras. It returns the parsed value, or
            /// None on failure.
            /// </summary>
            private static Option<A> parseConfig<Src, A>(
                Src cfgSrc, Fn<Src, ConfigJsonWithURL> extract, Config.Parser<object, A> parser,
                ILog log, ITiming timing
            ) {
                var outerCfg = extract(cfgSrc);
                var e = LORVARELConfigCreator.apply(outerCfg, parser, timing);
                foreach (var err in e.leftValue) {
                    log.error(new LogEntry(
                        $"Error while parsing config: {err.message}", outerCfg.url.tags,
                        outerCfg.url.extras.Add(t("url", outerCfg.url.url.ToString())).AddRange(err.extras)
                    ));
                }
                var s = e.rightValue;
                // Verbose level logs the whole parsed config, while debug level only notes that it
                // was read.
                foreach (var cfg in s) {
                    if (log.isVerbose()) log.verbose($"Config {typeof(A)} from {cfgSrc} read: {cfg}");
                    else if (log.isDebug()) log.debug($"Config {typeof(A)} from {cfgSrc} read");
                }
                return s;
            }

            /// <summary>
            /// Parses inside a "parse cfg" timing scope and then writes to the cache inside a
            /// "cache cfg" scope. It stores the raw source, not the parsed value, and only when
            /// parsing succeeded, so the cache never holds a config that failed to parse.
            /// </summary>
            private static Option<A> parseAndCacheConfig<Src, A>(
                Src cfgSrc, Fn<Src, ConfigJsonWithURL> extract, 
                Config.Parser<object, A> parser,
                Option<ICachedBlob<byte[]>> cacheBlobOpt,
                LORVARELCacheOpsBase<Src> ops,
                ILog log, ITiming timing
            ) {
                timing.openScope("parse cfg");
                var result = parseConfig(cfgSrc, extract, parser, log, timing);
                timing.closeScope();

                timing.openScope("cache cfg");
                if (result.isSome) foreach (var cachedBlob in cacheBlobOpt) ops.store(cachedBlob, cfgSrc, log);
                else if (log.isDebug()) log.debug($"Not caching to {cacheBlobOpt}, because config couldn't be parsed.");
                timing.closeScope();

                return result;
            }
            
            /// <param name="timing">Timing should be muted if log level is higher than debug, otherwise will be noisy with all the logs.</param>    
            public ParseConfigsStageResult<GameCommonCfg, GameCfg> parseConfigs<GameCommonCfg, GameCfg>(
                Config.Parser<object, GameCommonCfg> gameCommonCfgParser, GameCommonCfg defaultGameCommonCfg,
                Config.Parser<object, GameCfg> gameCfgParser, GameCfg defaultGameCfg,
                string selfBundleIdentifier, LORVARELAnalytics analytics, ILog log, FallbackAdsCfg fallbackAdsCfg,
                ITiming timing = null
            ) {
                // A null timing becomes a no-op. It is then kept only at debug log level, as the
                // parameter note requires.
                timing = timing ?? TimingNoOp.instance;
                timing = timing.ifLogLevel(Log.Level.DEBUG, log);
                var self = this;

                // Fetch failures are dropped here, so the subsystem only ever sees a successful
                // network response or falls back to the cache.
                var lorvarelGameFtr = self.lorvarelGameConfigJsonF.dropError();
                // The parser is built per response so the `LORVARELConfig` gets both the device
                // geocoding from this stage and the IP geocoding carried in that response.
                var lorvarelCfgSubsystem = initSubsystem(
                    CONFIG_NAME_TLPGAME, lorvarelGameFtr, lorvarelCfgCache, LORVARELConfigsWithURLAndCfgVerCacheOps.instance,
                    _ => _.configJson, response => configParser.flatMapTry(
                        (path, cfg) => new LORVARELConfig(
                            cfg, self.deviceGeocoding, response.ipGeocoding, fallbackAdsCfg, timing
                        )
                    ), analytics, timing, log
                );
                
                var xpromoConfigFtr = self.xpromoConfigJsonF.dropError();
                var lorvarelXPromoCfgSubsystem = initSubsystem(
                    CONFIG_NAME_TLPXPROMO, xpromoConfigFtr, xpromoCfgCache, LORVARELConfigsWithURLOps.instance, 
                    _ => _, cfgSrc => {
                        // Resolving "." against the fetch URL gives its containing directory: a
                        // path ending ".../a/b/x.json" becomes ".../a/b/". That directory is the
                        // base URL the xpromo parser receives.
                        var xpromoUrl = new Url(new Uri(cfgSrc.url.url, ".").AbsoluteUri);
                        return TLPXPromoConfig.parser(xpromoUrl, selfBundleIdentifier.some());
                    },
                    analytics, timing, log
                );

                // Each entry becomes (name, source and config, cache blob). The futures are read
                // as they are now, without waiting, so one still pending counts like a failure and
                // the cache is tried. With `Parts.tlpgame_config` off, no source is used and the
                // defaults apply.
                var immediateCfg = immediateCfgsData.map(cfg => t(cfg.name, 
                        Parts.tlpgame_config
                            ? getOrTryRecoverFromCache(cfg.future.value, cfg.cache, log, LORVARELConfigsWithURLAndCfgVerCacheOps.instance)
                            : Option<Tpl<Source, ConfigJsonWithURLAndCfgVer>>.None, 
                        cfg.cache)
                );

                // Prefers the IP geocoding from the game-common config response and uses the game
                // config's only when the first has none.
                Option<ServerIPGeocodingResult> ipGeocoding() => 
                    immediateCfg.gameCommon.flatMap(_ => _._2.flatMap(_1 => _1._2.ipGeocoding))
                    || immediateCfg.game.flatMap(_ => _._2.flatMap(_1 => _1._2.ipGeocoding));

                // For each immediate config, the parse result or default is reported to analytics
                // with its source. A config with no entry at all gets its default value without
                // any analytics event.
                return new ParseConfigsStageResult<GameCommonCfg, GameCfg>(
                    lorvarelCfgSubsystem, 
                    new ImmediateConfigs<GameCommonCfg, GameCfg>(
                        immediateCfg.gameCommon.fold(defaultGameCommonCfg, _ => analyticsReportInit(analytics, _._1, parseOrDefaults(_._2, _._3, gameCommonCfgParser, defaultGameCommonCfg, log, timing))), 
                        immediateCfg.game.fold(defaultGameCfg, _ => analyticsReportInit(analytics, _._1, parseOrDefaults(_._2, _._3, gameCfgParser, defaultGameCfg, log, timing)))
                    ),
                    self.deviceGeocoding,
                    ipGeocoding(),
                    lorvarelXPromoCfgSubsystem
                );
            }

            /// <summary>
            /// Builds a subsystem whose input step picks the network value if its future has
            /// already completed, else the cached value read at that moment. Its init step parses
            /// that input and caches it. Only the first init attempt reports analytics: the source
            /// kind on success, InitFail otherwise. Later retries report nothing. `GC.Collect` runs
            /// after each attempt to reclaim memory used while parsing.
            /// </summary>
            private static IDelayedInitSubsystem<Ret> initSubsystem<In, Ret>(
                string configName, Future<In> future, Option<ICachedBlob<byte[]>> cacheOpt, 
                LORVARELCacheOpsBase<In> cacheOps, Fn<In, ConfigJsonWithURL> extract,
                Fn<In, Config.Parser<object, Ret>> parser, LORVARELAnalytics analytics,
                ITiming timing, ILog log
            ) {
                bool firstTry = true;

                return DelayedInitSubsystem.a(() => {
                    // The cache is read again on every init attempt rather than once, so a retry
                    // sees whatever was stored since.
                    var cachedValOpt = cacheOpt.flatMap(blob => cacheOps.read(blob, log));
                    return readCacheInit(future, cachedValOpt);
                }, inT => {
                    timing.openScope(configName);
                    var result = parseAndCacheConfig(inT._2, extract, parser(inT._2), cacheOpt, cacheOps, log, timing);
                    if (firstTry) {
                        analytics.report(new AE_Loader_Config(result.isSome ? analyticsKind(inT._1) : AE_Loader_Config.Kind.InitFail, configName));
                        firstTry = false;
                    }
                    GC.Collect();
                    timing.closeScope();
                    return result;
                }, configName, log, analytics);
            }

            /// <summary>
            /// A network value that has already arrived always wins over the cache. If neither
            /// exists, the result is None.
            /// </summary>
            private static Option<Tpl<Source, A>> readCacheInit<A>(Future<A> netFtr, Option<A> cacheOpt) {
                var download = netFtr.value.map(cfg => t(Source.Net, cfg));
                return download || (
                    cacheOpt.map(cfg => t(Source.Cache, cfg))
                );
            }

            /// <summary>
            /// Where a config value came from, mapped by `analyticsKind` to the analytics event
            /// kind.
            /// </summary>
            enum Source: byte {
                Net,
                Cache,
                Defaults
            }
            
            /// <summary>
            /// Reports the source of a resolved config and returns just the value.
            /// </summary>
            private static A analyticsReportInit<A>(LORVARELAnalytics analytics, string name, Tpl<Source, A> t) {
                var (source, a) = t;
                analytics.report(new AE_Loader_Config(analyticsKind(source), name));
                return a;
            }

            /// <summary>
            /// Parses the chosen source, keeping its Net or Cache tag on success. Any parse
            /// failure, or a missing source, gives the default tagged Defaults. A network config
            /// that fails to parse does not fall back to the cache here.
            /// </summary>
            private static Tpl<Source, A> parseOrDefaults<A>(
                Option<Tpl<Source, ConfigJsonWithURLAndCfgVer>> cfgSrcOpt,
                Option<ICachedBlob<byte[]>> cacheOpt,
                Config.Parser<object, A> parser, A defaultValue, ILog log, ITiming timing
            ) =>
                cfgSrcOpt.flatMap(
                    cfgSrcT => parseAndCacheConfig(
                        cfgSrcT._2, _ => _.configJson, parser, cacheOpt,
                        LORVARELConfigsWithURLAndCfgVerCacheOps.instance, log, timing
                    ).map(cfg => t(cfgSrcT._1, cfg))
                ).getOrElse(() => t(Source.Defaults, defaultValue));

            /// <summary>
            /// Any value outside the three cases goes to `matchErr` with the enum name and value.
            /// </summary>
            private static AE_Loader_Config.Kind analyticsKind(Source source) {
                switch (source) {
                    case Source.Net: return AE_Loader_Config.Kind.InitFromNet;
                    case Source.Cache: return AE_Loader_Config.Kind.InitFromCache;
                    case Source.Defaults: return AE_Loader_Config.Kind.InitFromDefaults;
                    default: return matchErr<AE_Loader_Config.Kind>("Source", source.ToString());
                }
            }

            /// <summary>
            /// A successful network result is used first. A failure or a pending future falls
            /// through to reading the cache blob, which yields None if reading fails. With no blob,
            /// the result is None.
            /// </summary>
            private static Option<Tpl<Source, A>> getOrTryRecoverFromCache<A>(
                Option<Either<LORVARELConfigFetcher.Failure, A>> configOpt,
                Option<ICachedBlob<byte[]>> cachedBlobOpt,
                ILog log, LORVARELCacheOpsBase<A> lorvarelCache
            ) {
                foreach (var cfg in configOpt.flatMap(e => e.rightValue)) return some(t(Source.Net, cfg));
                foreach (var cachedBlob in cachedBlobOpt) 
                    return lorvarelCache.read(cachedBlob, log).map(cfg => t(Source.Cache, cfg));
                return Option<Tpl<Source, A>>.None;
            }

            public override string ToString() =>
                $"StartFetchConfigsStageResult(immediateCfgsData: [{Helpers.enumerableToString(immediateCfgsData)}], " +
                $"lorvarelCfgCache: {lorvarelCfgCache}, xpromoCfgCache: {xpromoCfgCache}, deviceGeocoding: {deviceGeocoding}, " +
                $"lorvarelGameConfigJsonF: {lorvarelGameConfigJsonF}, xpromoConfigJsonF: {xpromoConfigJsonF})";

            /// <summary>
            /// Combines the field hashes by multiplying by 397 and XOR-ing, inside `unchecked` so
            /// overflow wraps around instead of throwing. Only `immediateCfgsData` gets a null
            /// check.
            /// </summary>
            public override int GetHashCode() {
                unchecked {
                    var hash = 0;
                    hash = hash * 397 ^ (immediateCfgsData == null ? 0 : immediateCfgsData.GetHashCode());
                    hash = hash * 397 ^ lorvarelCfgCache.GetHashCode();
                    hash = hash * 397 ^ xpromoCfgCache.GetHashCode();
                    hash = hash * 397 ^ deviceGeocoding.GetHashCode();
                    hash = hash * 397 ^ lorvarelGameConfigJsonF.GetHashCode();
                    hash = hash * 397 ^ xpromoConfigJsonF.GetHashCode();
                    return hash;
                }
            }

            /// <summary>
            /// Compares field by field using each field's own `Equals`, so futures and blobs count
            /// as equal only as far as their types define equality.
            /// </summary>
            public bool Equals(StartFetchConfigsStageResult other) =>
                immediateCfgsData.Equals(other.immediateCfgsData)
                && lorvarelCfgCache.Equals(other.lorvarelCfgCache)
                && xpromoCfgCache.Equals(other.xpromoCfgCache)
                && deviceGeocoding.Equals(other.deviceGeocoding)
                && lorvarelGameConfigJsonF.Equals(other.lorvarelGameConfigJsonF)
                && xpromoConfigJsonF.Equals(other.xpromoConfigJsonF);

            public override bool Equals(object obj) =>
                obj is StartFetchConfigsStageResult other && Equals(other);

            public static bool operator ==(StartFetchConfigsStageResult left, StartFetchConfigsStageResult right) =>
                left.Equals(right);

            public static bool operator !=(StartFetchConfigsStageResult left, StartFetchConfigsStageResult right) =>
                !left.Equals(right);
        }

        /// <summary>
        /// Output of the parse stage: resolved immediate configs, the delayed tlpgame and xpromo
        /// subsystems, and both geocoding results. The ads subsystem is built from it.
        /// </summary>
        [PublicAPI]
        public class ParseConfigsStageResult<GameCommonCfg, GameCfg> {
            public IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem { get; }
            public IDelayedInitSubsystem<TLPXPromoConfig> lorvarelXPromoCfgSubsystem { get; }
            public ImmediateConfigs<GameCommonCfg, GameCfg> immediateConfigs { get; }
            public Option<DeviceGeocodingResult> deviceGeocoding { get; }
            public Option<ServerIPGeocodingResult> ipGeocoding { get; }

            public ParseConfigsStageResult(
                IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem,
                ImmediateConfigs<GameCommonCfg, GameCfg> immediateConfigs,
                Option<DeviceGeocodingResult> deviceGeocoding,
                Option<ServerIPGeocodingResult> ipGeocoding,
                IDelayedInitSubsystem<TLPXPromoConfig> lorvarelXPromoCfgSubsystem
            ) {
                this.lorvarelCfgSubsystem = lorvarelCfgSubsystem;
                this.immediateConfigs = immediateConfigs;
                this.deviceGeocoding = deviceGeocoding;
                this.ipGeocoding = ipGeocoding;
                this.lorvarelXPromoCfgSubsystem = lorvarelXPromoCfgSubsystem;

                // Both subsystems are exposed in the debug console as soon as this result is
                // built.
                registerSubsystemToDConsole("lorvarelCfgSubsystem", lorvarelCfgSubsystem);
                registerSubsystemToDConsole("lorvarelXPromoCfgSubsystem", lorvarelXPromoCfgSubsystem);
            }

            /// <summary>
            /// Adds a handler to `DConsole.instance.onShow` that registers a "current" entry
            /// showing the subsystem's future value and a "try init" action. The handler is added
            /// on each call and is never removed.
            /// </summary>
            void registerSubsystemToDConsole<A>(string name, IDelayedInitSubsystem<A> subsystem) {
                DConsole.instance.onShow += dc => {
                    var registrar = dc.registrarFor(name);
                    registrar.register("current", () => subsystem.future.value);
                    registrar.register("try init", subsystem.tryInit);
                };
            }

            /// <summary>
            /// The ads subsystem depends on the tlpgame config subsystem: its input step calls that
            /// subsystem's `tryInit`. Ads therefore only initialize once the config does.
            /// </summary>
            public IDelayedInitSubsystem<LORVARELAds> initLORVARELAds(
                LORVARELGame tlpgame, ITiming timing,
                AdTargetingData targetingData, LazyVal<LORVARELAdNetBannerAdView> bannerAdView,
                LazyVal<LORVARELAdNetInterstitialAdView> interstitialAdView, ILog log, LORVARELAnalytics analytics,
                Fn<OperationMode> initialModeFn
            ) {
                var lorvarelAdsSubsystem = DelayedInitSubsystem.a(
                    () => {
                        var initialMode = initialModeFn();
                        // NoAds mode or a disabled `Parts.tlpgame_ads` gives no input, so the ads
                        // subsystem does not initialize on that attempt.
                        var shouldUseNetwork = initialMode != OperationMode.NoAds && Parts.tlpgame_ads;
                        if (log.isDebug()) log.debug(
                            $"LORVARELAds subsystem trying to initialize: " +
                            $"{nameof(initialMode)} {initialMode} " +
                            $"{nameof(Parts.tlpgame_ads)} {Parts.tlpgame_ads}"
                        );
                        // The mode is read from `initialModeFn` on each attempt and passed through
                        // with the config, so the initializer gets the mode current at that time.
                        return shouldUseNetwork
                            ? lorvarelCfgSubsystem.tryInit().map(cfg => t(cfg, initialMode))
                            : Option<Tpl<LORVARELConfig, OperationMode>>.None;
                    },
                    tpl => {
                        var (cfg, mode) = tpl;
                        var result = LORVARELAdsInitializer.initialize(
                            cfg, tlpgame.analytics, timing, log, targetingData, bannerAdView,
                            interstitialAdView, mode
                        );
                        // Runs after ad initialization to reclaim the memory it allocated, as the
                        // config subsystems do after parsing.
                        GC.Collect();
                        return result;
                    }, "tlpads", log, analytics
                );

                registerSubsystemToDConsole("lorvarelAdsSubsystem", lorvarelAdsSubsystem);
                
                return lorvarelAdsSubsystem;
            }
        }
    }
}
