/*
 * Builds the factory that plugs this ad network into the ad waterfall for bottom banners,
 * interstitials and rewarded video. On creation it starts a retrying fetch of a package-name
 * mapping and bundles the config, two reactive flags, the lazy views and geocoding into Data. Each
 * setup function turns that Data into a waterfall entry whose fetch action waits for the mapping,
 * builds request arguments from a per-format State, asks the server for an ad descriptor,
 * downloads its image or video and pushes the outcome as an ad status. Showing an ad flips the
 * shared adShowing/soundOff refs and records the creative id in State, so later requests send it
 * back. Tracking URLs are POSTed on delivery, impression, click, close and video completion or
 * skip.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELGame.LORVARELGameAds.lorvarel_adnet.controllers;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Platform;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using Smooth.Dispose;
using UnityEngine;
using UnityEngine.Networking;
using static com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net.FileManagement;
using static com.beltelor.LORVARELLib.Functional.F;
using static com.beltelor.LORVARELLib.Functional.MonadTransformers;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class LORVARELAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.LORVARELAdNet;
    static readonly ILog log = Log.d.withScope("LORVARELAdNet: ");

    /// <summary>
    /// The factory is built for every RuntimePlatform value and takes four functions: one builds
    /// Data and signals once, the others build banner, interstitial and rewarded entries from that
    /// Data, each with its own server fetch.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = 
      new AdNetworkProvider.Factory<Data>(
        NETWORK, EnumUtils.GetValues<RuntimePlatform>(),
        initData => {
          var cfg = initData.cfg.lorvarelAdNet;
          // Two optional geocoding results are merged with ||; whatever comes out is used only for
          // the country code sent with requests.
          var masterGeocoding =
            initData.cfg.deviceGeocoding.map(_ => _.result) ||
            initData.cfg.ipGeocoding.map(_ => _.result);

          var adShowing = RxRef.a(false);
          var soundOff = RxRef.a(false);
          // The same adShowing ref fills both of the last two signal slots, so both follow one
          // value; soundOff is set and cleared together with it while video plays.
          var signals = new AdNetworkSignals(
            RxVal.a(AdNetworkSignals.DisableUIInput.False), soundOff, adShowing, adShowing
          );

          // The mapping fetch starts right away, when Data is built, so the first ad request may
          // already find it resolved.
          var mappingFuture = fetchMapping(cfg, 1.seconds());

          return createData(
            new Data(mappingFuture, new EagerData(
              cfg, adShowing, soundOff, 
              initData.deps.bannerAdView, initData.deps.interstitialAdView, 
              masterGeocoding
            )), signals
          );
        }, 
        (data, type) => setupBanners(
          data, type,
          ServerAPI.fetchBanner(
            ServerFetch.fetch<ServerAPI.BannerAd>(ServerFetch.unityWebRequestPost<Either<LogEntry, Option<ServerAPI.BannerAd>>>)
          ),
          Log.d
        ),
        data => setupInterstitials(
          data: data,
          fetchInterstitial: ServerAPI.fetchInterstitial(
            ServerFetch.fetch<ServerAPI.InterstitialAd>(ServerFetch.unityWebRequestPost<Either<LogEntry, Option<ServerAPI.InterstitialAd>>>)
          ),
          log: Log.d
        ),
        data => setupRewarded(
          data: data,
          fetchRewarded: ServerAPI.fetchRewarded(
            ServerFetch.fetch<ServerAPI.RewardedAd>(ServerFetch.unityWebRequestPost<Either<LogEntry, Option<ServerAPI.RewardedAd>>>)
          ),
          log: Log.d
        )
      );

    /// <summary>
    /// Value-type equality over the mapping future and the eager part; neither field is ever
    /// reassigned after construction.
    /// </summary>
    struct Data : IEquatable<Data> {
      public readonly Future<ServerAPI.PackageNameMapping> mappingFuture;
      public readonly EagerData eager;

      public Data(
        Future<ServerAPI.PackageNameMapping> mappingFuture, EagerData eager
      ) {
        this.mappingFuture = mappingFuture;
        this.eager = eager;
      }

      public override string ToString() => 
        $"Data(" +
        $"mappingFuture: {mappingFuture}, " +
        $"eager: {eager}" +
        $")";
      public override int GetHashCode() {
        unchecked {
          int hashCode = 0;
          // hashCode starts at 0, so this line yields just mappingFuture's hash; the next
          // multiplies it by 397 and XORs in eager's hash.
          hashCode = (hashCode * 397) ^ mappingFuture.GetHashCode();
          hashCode = (hashCode * 397) ^ eager.GetHashCode();
          return hashCode;
        }
      }
      public bool Equals(Data other) =>
        mappingFuture.Equals(other.mappingFuture) &&
        eager.Equals(other.eager);
      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is Data && Equals((Data) obj);
      }
      public static bool operator ==(Data left, Data right) => left.Equals(right);
      public static bool operator !=(Data left, Data right) => !left.Equals(right);
    }

    /// <summary>
    /// Fields that are ready as soon as the factory runs, unlike the mapping, which arrives through
    /// a future.
    /// </summary>
    struct EagerData : IEquatable<EagerData> {
      public readonly LORVARELAdNetCfg cfg;
      public readonly IRxRef<bool> adShowing, soundOff;
      public readonly LazyVal<LORVARELAdNetBannerAdView> bannerAdView;
      public readonly LazyVal<LORVARELAdNetInterstitialAdView> interstitialAdView;
      public readonly Option<GeocodeResult> masterGeocoding;

      public EagerData(
        LORVARELAdNetCfg cfg, IRxRef<bool> adShowing, IRxRef<bool> soundOff, 
        LazyVal<LORVARELAdNetBannerAdView> bannerAdView,
        LazyVal<LORVARELAdNetInterstitialAdView> interstitialAdView,
        Option<GeocodeResult> masterGeocoding
      ) {
        this.cfg = cfg;
        this.adShowing = adShowing;
        this.soundOff = soundOff;
        this.bannerAdView = bannerAdView;
        this.interstitialAdView = interstitialAdView;
        this.masterGeocoding = masterGeocoding;
      }

      public override string ToString() => 
        $"EagerData(" +
        $"cfg: {cfg}, " +
        $"adShowing: {adShowing}, " +
        $"soundOff: {soundOff}, " +
        $"bannerAdView: {bannerAdView}, " +
        $"interstitialAdView: {interstitialAdView}, " +
        $"masterGeocoding: {masterGeocoding}" +
        $")";
      public override int GetHashCode() {
        unchecked {
          int hashCode = 0;
          hashCode = (hashCode * 397) ^ cfg.GetHashCode();
          hashCode = (hashCode * 397) ^ (adShowing != null ? adShowing.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (soundOff != null ? soundOff.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (bannerAdView != null ? bannerAdView.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (interstitialAdView != null ? interstitialAdView.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ masterGeocoding.GetHashCode();
          return hashCode;
        }
      }
      /// <summary>
      /// The ref and view fields are compared with object.Equals, which handles null on either
      /// side; cfg and masterGeocoding use their own Equals.
      /// </summary>
      public bool Equals(EagerData other) => 
        cfg.Equals(other.cfg) && 
        Equals(adShowing, other.adShowing) && 
        Equals(soundOff, other.soundOff) && 
        Equals(bannerAdView, other.bannerAdView) && 
        Equals(interstitialAdView, other.interstitialAdView) && 
        masterGeocoding.Equals(other.masterGeocoding);
      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is EagerData && Equals((EagerData) obj);
      }
      public static bool operator ==(EagerData left, EagerData right) => left.Equals(right);
      public static bool operator !=(EagerData left, EagerData right) => !left.Equals(right);
    }

    /// <summary>
    /// The returned future completes only once a mapping arrives; failures and empty answers never
    /// end it, they just schedule another attempt.
    /// </summary>
    static Future<ServerAPI.PackageNameMapping> fetchMapping(
      LORVARELAdNetCfg cfg, Duration waitFor
    ) {
      Future<ServerAPI.PackageNameMapping> retry() {
        if (log.isDebug()) 
          log.debug($"Waiting {waitFor} until next {nameof(ServerAPI.PackageNameMapping)} fetch.");
        // Each retry waits 1.2 times longer than the last: starting at 1 second the waits are 1s,
        // 1.2s, 1.44s, 1.728s and so on, with no upper limit.
        return Future.delay(waitFor, F.unit).flatMap(_ => fetchMapping(cfg, waitFor * 1.2f));
      }

      // A Left (request error) is logged at error level, a Right(None) (server not reached) only
      // at debug level; both lead to retry.
      return ServerAPI.fetchMapping(cfg.baseUrl).flatMap(either =>
        either.fold(
          err => {
            log.error(err.withMessage(msg => $"While fetching {nameof(ServerAPI.PackageNameMapping)}: {msg}"));
            return retry();
          },
          maybeMapping => maybeMapping.fold(
            () => {
              if (log.isDebug())
                log.debug($"Could not reach {NETWORK} for {nameof(ServerAPI.PackageNameMapping)}");
              return retry();
            },
            mapping => {
              if (log.isDebug()) log.debug($"Fetched: {mapping}");
              return Future.successful(mapping);
            }
          )
        )
      );
    }

    /// <summary>
    /// Builds the request fields that stay the same across fetches for a format: base URL, game
    /// variant, product, country and the known package ids.
    /// </summary>
    static ServerAPI.FetchStaticArgs getFetchStaticArgs(
      EagerData data, NonEmpty<ImmutableSortedSet<ServerAPI.AdFormat>> formats,
      ServerAPI.PackageNameMapping mapping
    ) {
      var localPackageNames = PlatformPackageManager.packageManager.packageNames;
      var bundleIdentifier = GeneratedBuildInfo.bundleIdentifier;
      // The game's own bundle id is always included. For example, installed [a, b] and bundle c
      // give [a, b, c]; if the mapping knows only b and c, collect keeps just those two ids.
      if (!localPackageNames.Contains(bundleIdentifier)) localPackageNames = localPackageNames.Add(bundleIdentifier);
      // "google-play" is the variant used when the build has none, and "??" is the country code
      // when the geocoding Option is empty.
      return new ServerAPI.FetchStaticArgs(
        data.cfg.baseUrl, GeneratedBuildInfo.gameVariantName.getOrElse("google-play"), 
        GeneratedBuildInfo.productShortName, data.masterGeocoding.fold("??", _ => _.countryCode),
        localPackageNames.collect(packageName => mapping.dictionary.get(new ServerAPI.PackageName(packageName))),
        formats
      );
    }
    
    // returns whether the video was watched fully
    delegate Future<bool> ShowVideoAd(ReportAdEvents report);

    /// <summary>
    /// Downloads the video and optional follow-up image, then hands mapper a ShowVideoAd callback;
    /// the callback plays the ad and its future yields whether the video was watched.
    /// </summary>
    static Future<Either<LogEntry, A>> handleVideoAd<A>(
      FilesystemDataCache cache, ServerAPI.SharedAd ad, ServerAPI.VideoAd videoAd,
      Data data, LORVARELAdNetInterstitialController controller, SortedSet<ServerAPI.CreativeId> shown,
      bool allowSkipping, Fn<ShowVideoAd, A> mapper
    ) => downloadVideo(cache, videoAd.video, videoAd.followupImage, asset => {
      switch (asset) {
        // Delivery tracking fires from the download callback, once per downloaded asset kind.
        case DownloadedAsset.Video: track(ad.trackingUrl.withAction(ServerAPI.TrackAction.AdDelivered)); break;
        case DownloadedAsset.FollowUpImage: track(ad.trackingUrl.withAction(ServerAPI.TrackAction.FollowupDelivered)); break;
      }
    }, log).result.mapT(videoResult => mapper(report => {
      // Both flags stay true until adClosed completes, which covers the follow-up image as well as
      // the video itself.
      data.eager.adShowing.value = data.eager.soundOff.value = true;
      return controller.startDisplayVideo(
        report, new Uri(videoResult.video), videoResult.followUpImage.value, ad.clickUrl, allowSkipping: allowSkipping
      ).flatMap(playResult => {
        // Completion or skip is tracked as soon as playback ends, before the ad is closed.
        track(ad.trackingUrl.withAction(playResult.videoWatched 
          ? ServerAPI.TrackAction.ImpressionVideoCompleted 
          : ServerAPI.TrackAction.ImpressionVideoSkipped));
        return playResult.adClosed.map(_ => {
          // The id is recorded only after close; dispose and flag reset happen here too, so a
          // close that never comes leaves the flags set.
          shown.Add(ad.id);
          videoResult.followUpImage.Dispose();
          data.eager.adShowing.value = data.eager.soundOff.value = false;
          return playResult.videoWatched;
        });
      });
    }));

    static Future<Either<LogEntry, BannerShowHideFns>> onBannerAdDescriptionReceived(
      ServerAPI.BannerAd ad, LORVARELAdNetBannerController controller
    ) {
      // The banner cache is resolved here; when present, it is cleaned with a 7-day argument
      // before each new download.
      var maybeCache = bannersCache.strict;
      foreach (var cache in maybeCache) cleanupCache(cache, 7.days());

      return downloadStaticImage(maybeCache, ad.ad.image, log).future.mapT(texture => {
        // The texture is wrapped with an empty dispose action, so the controller's Ad never frees
        // it; the hide function below does that.
        var ctrlAd = Future.successful(Either<LogEntry, LORVARELAdNetBannerController.Ad>.Right(
          new LORVARELAdNetBannerController.Ad(
            Disposable.unpooled(texture.value, _ => {}),
            ad.shared.clickUrl
          )
        ));
        // The loader hands back the same completed future on every call, so each load reuses this
        // one texture.
        controller.setAds(new LORVARELAdNetBannerController.Ad.Loader(() => ctrlAd));

        // Hiding also clears the controller's ads and frees the texture, so a hidden banner cannot
        // be shown again through these functions.
        return new BannerShowHideFns(controller.bannerShowHideFn.show, () => {
          controller.bannerShowHideFn.hide();
          controller.clearAds();
          texture.Dispose();
        });
      });
    }

    /// <summary>
    /// A static image ad needs no cache; a video ad is only usable when a cache exists, otherwise
    /// the result is a Left error.
    /// </summary>
    static Future<Either<LogEntry, ShowInterstitialFn>> onInterstitialAdDescriptionReceived(
      ServerAPI.InterstitialAd ad, Data data, LORVARELAdNetInterstitialController controller,
      SortedSet<ServerAPI.CreativeId> shown, Option<FilesystemDataCache> maybeCache
    ) {
      foreach (var cache in maybeCache) cleanupCache(cache, 7.days());

      return ad.ad.fold<Future<Either<LogEntry, ShowInterstitialFn>>>(
        staticAd => downloadStaticImage(maybeCache, staticAd.image, log).future.mapT(texture => {
          // Static ads are tracked as delivered right after the image download, before any show.
          track(ad.shared.trackingUrl.withAction(ServerAPI.TrackAction.AdDelivered));
          // Show reports success at once; the cleanup runs later, when the controller's display
          // future completes.
          return new ShowInterstitialFn(_report => {
            data.eager.adShowing.value = true;
            var finished = controller.startDisplayImage(
              addTrackingToReport(_report, ad.shared), texture.value, ad.shared.clickUrl
            );
            finished.onComplete(_ => {
              shown.Add(ad.shared.id);
              texture.Dispose();
              data.eager.adShowing.value = false;
            });
            return AdShowResult.success;
          });
        }),
        videoAd => maybeCache.fold(
          () => Future.successful(new Either<LogEntry, ShowInterstitialFn>(
            new ErrorMsg("Received video ad for lorvarel ad net, even though we did not request it, because we have no cache.")
          )),
          cache => handleVideoAd(
            cache, ad.shared, videoAd, data, controller, shown, allowSkipping: true,
            mapper: (ShowVideoAd show) => new ShowInterstitialFn(report => {
              show.Invoke(addTrackingToReport(report, ad.shared));
              return AdShowResult.success;
            })
          )
        )
      );
    }

    /// <summary>
    /// Wraps a reporter so every event POSTs its tracking URL before being forwarded; any other
    /// event throws before it is forwarded.
    /// </summary>
    static ReportAdEvents addTrackingToReport(
      ReportAdEvents _report, ServerAPI.SharedAd ad
    ) => evt => {
      switch (evt) {
        case AdEvent.Shown: track(ad.trackingUrl.withAction(ServerAPI.TrackAction.Impression)); break;
        case AdEvent.Clicked: track(ad.trackingUrl.withAction(ServerAPI.TrackAction.ImpressionClicked)); break;
        case AdEvent.Closed: track(ad.trackingUrl.withAction(ServerAPI.TrackAction.ImpressionClosed)); break;
        default: throw new Exception($"Unknown {nameof(AdEvent)}: {evt}");
      }
      _report(evt);
    };

    /// <summary>
    /// Rewarded ads are always video, cannot be skipped, and resolve to whether the video was
    /// watched fully.
    /// </summary>
    static Future<Either<LogEntry, ShowRewardedFn>> onRewardedAdDescriptionReceived(
      ServerAPI.RewardedAd ad, Data data, LORVARELAdNetInterstitialController controller,
      SortedSet<ServerAPI.CreativeId> shown, FilesystemDataCache cache
    ) {
      cleanupCache(cache, 7.days());

      return handleVideoAd(
        cache, ad.shared, ad.ad, data, controller, shown, allowSkipping: false,
        mapper: show => new ShowRewardedFn(() => new AdShowResult<Future<bool>>(show.Invoke(ReportAdEvents_.empty)))
      );
    }

    /// <summary>
    /// Fire-and-forget POST: nothing waits for or checks the response.
    /// </summary>
    static void track(Url url) => new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST).Send();

    /// <summary>
    /// Per-format request state that lives as long as the waterfall entry and is read at every
    /// fetch.
    /// </summary>
    sealed class State {
      /// <summary>
      /// Ids of creatives already shown, sent with each request; ordering and duplicates follow
      /// CreativeId.comparer.
      /// </summary>
      public readonly SortedSet<ServerAPI.CreativeId> shown = 
        new SortedSet<ServerAPI.CreativeId>(ServerAPI.CreativeId.comparer);
      /// <summary>
      /// Counts successful server responses, with or without an ad: the first request sends 0, the
      /// next sends 1.
      /// </summary>
      public uint requestIndex;

      public ServerAPI.FetchArgs toFetchArgs(
        ServerAPI.FetchStaticArgs staticArgs
      ) => new ServerAPI.FetchArgs(staticArgs, requestIndex, shown);
    }

    /// <summary>
    /// Only bottom banners are supported; for other types every fetch pushes a general failure.
    /// </summary>
    static BannerFns setupBanners(
      Data data, BannerCfg.Type type, FetchBanner fetchBanner, ILog log
    ) {
      var adStatusChanged = new Subject<IAdStatus<BannerShowHideFns>>();

      BannerFns fn(Action startFetch) => new BannerFns(
        new AdWaterfallInit<BannerShowHideFns>(NETWORK, startFetch, adStatusChanged)
      );

      if (type == BannerCfg.Type.Bottom) {
        // Built once at setup, so all banner fetches share one wait for the mapping and one set of
        // static args.
        var staticArgsFuture =
          data.mappingFuture.map(mapping => getFetchStaticArgs(
            data.eager, NonEmpty.sortedSet(ServerAPI.AdFormat.Banner320x50), mapping
          ));
        var state = new State();
        var controller = new LORVARELAdNetBannerController(data.eager.bannerAdView.strict);

        // Each waterfall fetch call reads the State again, so requestIndex and shown reflect
        // earlier results.
        return fn(() => {
          var result = new FetchResult<BannerShowHideFns>(
            staticArgsFuture.flatMap(staticArgs => {
              var fetchArgs = state.toFetchArgs(staticArgs);
              return fetchAd<ServerAPI.BannerAd, BannerShowHideFns>(
                fetchBanner(fetchArgs, log), state, ad => onBannerAdDescriptionReceived(ad, controller)
              ).result;
            })
          );

          pushAdStatusChange(result, adStatusChanged, "BannerFns");
        });
      }
      else {
        Log.d.error($"We want {type} banners in {NETWORK}, but they are not implemented!");
        return fn(() => adStatusChanged.push(AdStatus<BannerShowHideFns>.Failure.generalInstance));
      }
    }

    static InterstitialFns setupInterstitials(
      Data data, FetchInterstitial fetchInterstitial, ILog log
    ) {
      // The cache is left lazy; lazyMap defers resolving it until the first fetch forces
      // staticArgsFutureLazy.
      var cache = interstitialsCache;

      var staticArgsFutureLazy =
        cache.lazyMap(maybeCache =>
          data.mappingFuture.map(mapping =>
            getFetchStaticArgs(data.eager, (maybeCache.isSome
              ? NonEmpty.sortedSet(ServerAPI.AdFormat.Static, ServerAPI.AdFormat.Video)
              : NonEmpty.sortedSet(ServerAPI.AdFormat.Static)), mapping))
        );
      var state = new State();
      var adStatusChanged = new Subject<IAdStatus<ShowInterstitialFn>>();
      // A separate controller for the interstitial view; rewarded ads build their own from the
      // same lazy view.
      var controller = new LORVARELAdNetInterstitialController(data.eager.interstitialAdView.strict);

      return new InterstitialFns(
        new AdWaterfallInit<ShowInterstitialFn>(
          NETWORK, () => {
            var staticArgsFuture = staticArgsFutureLazy.strict;
            var result = new FetchResult<ShowInterstitialFn>(
              staticArgsFuture.flatMap(staticArgs => {
                var fetchArgs = state.toFetchArgs(staticArgs);
                return fetchAd<ServerAPI.InterstitialAd, ShowInterstitialFn>(
                  fetchInterstitial(fetchArgs, log), state, 
                  ad => onInterstitialAdDescriptionReceived(ad, data, controller, state.shown, cache.strict)
                ).result;
              })
            );
            pushAdStatusChange(result, adStatusChanged, "InterstitialFns");
          },
          adStatusChanged
        )
      );
    }

    static RewardedFns setupRewarded(
      Data data, FetchRewarded fetchRewarded, ILog log
    ) {
      var adStatusChanged = new Subject<IAdStatus<ShowRewardedFn>>();
      var controller = new LORVARELAdNetInterstitialController(data.eager.interstitialAdView.strict);

      // Without a rewarded cache the entry still exists, but every fetch pushes a general failure.
      return new RewardedFns(rewardedCache.strict.fold(
        () => {
          AdWaterfallInit<ShowRewardedFn> dummy(Action startFetch) => 
            new AdWaterfallInit<ShowRewardedFn>(NETWORK, startFetch, adStatusChanged);

          return dummy(() => adStatusChanged.push(AdStatus<ShowRewardedFn>.Failure.generalInstance));
        },
        cache => {
          var staticArgsFuture =
            data.mappingFuture.map(mapping => getFetchStaticArgs(
              data.eager, NonEmpty.sortedSet(ServerAPI.AdFormat.Video), mapping
            ));
          var state = new State();

          AdWaterfallInit<ShowRewardedFn> fn(Action startFetch) => new AdWaterfallInit<ShowRewardedFn>(
            NETWORK, startFetch, adStatusChanged
          );

          return fn(() => {
            var result = new FetchResult<ShowRewardedFn>(
              staticArgsFuture.flatMap(staticArgs => {
                var fetchArgs = state.toFetchArgs(staticArgs);
                return fetchAd<ServerAPI.RewardedAd, ShowRewardedFn>(
                  fetchRewarded(fetchArgs, log), state, ad =>
                    onRewardedAdDescriptionReceived(ad, data, controller, state.shown, cache)
                ).result;
              })
            );
            pushAdStatusChange(result, adStatusChanged, "RewardedFns");
          });
        }
      ));
    }

    /// <summary>
    /// requestIndex goes up only when the first stage returns Right; a Left leaves it unchanged. An
    /// empty answer becomes Right(None) without calling mapper.
    /// </summary>
    static FetchResult<B> fetchAd<A, B>(
      FetchResult<A> fetchResult, State state,
      Fn<A, Future<Either<LogEntry, Option<B>>>> mapper
    ) => new FetchResult<B>(
      fetchResult.result.flatMapT(adOpt => {
        state.requestIndex++;
        return adOpt.fold(
          () => Future.successful(Either<LogEntry, Option<B>>.Right(Option<B>.None)),
          mapper
        );
      })
    );

    /// <summary>
    /// Overload for mappers that always produce an ad: their Right value is wrapped with some, so a
    /// received descriptor never counts as no fill.
    /// </summary>
    static FetchResult<B> fetchAd<A, B>(
      FetchResult<A> firstStage, State state, Fn<A, Future<Either<LogEntry, B>>> mapper
    ) => fetchAd<A, B>(firstStage, state, a => mapper(a).map(either => either.map(err => err, some)));

    /// <summary>
    /// Maps the final result to a status: Left is logged with the prefix and becomes a general
    /// failure, Right(None) becomes no fill, Right(Some) becomes GotAd.
    /// </summary>
    static void pushAdStatusChange<A>(
      FetchResult<A> result, LORVARELLib.Reactive.IObserver<IAdStatus<A>> adStatusChanged, string errorPrefix
    ) =>
      result.result.map(either =>
        either.fold(
          error => {
            Log.d.error(error.withMessage(m => $"{errorPrefix}: {m}"));
            return AdStatus<A>.Failure.generalInstance;
          },
          maybeA => maybeA.fold(
            (IAdStatus<A>) AdStatus<A>.Failure.noFillInstance,
            AdStatus<A>.GotAd.a
          )
        )
      ).onComplete(adStatusChanged.push);
  }
}
