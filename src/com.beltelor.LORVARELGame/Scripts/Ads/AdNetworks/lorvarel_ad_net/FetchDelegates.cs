/*
 * Fetch function shapes for server ads, each taking fetch arguments and a log and returning a
 * FetchResult of its ad type.
 */
using System;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net {
  public delegate FetchResult<ServerAPI.BannerAd> FetchBanner(ServerAPI.FetchArgs args, ILog log);
  public delegate FetchResult<ServerAPI.InterstitialAd> FetchInterstitial(ServerAPI.FetchArgs args, ILog log);
  public delegate FetchResult<ServerAPI.RewardedAd> FetchRewarded(ServerAPI.FetchArgs args, ILog log);
  /// <summary>
  /// Generic form; processResponse maps a server response to a LogEntry or an A.
  /// </summary>
  public delegate FetchResult<A> Fetch<A>(
    ServerAPI.FetchArgs args, Fn<ServerAPI.AdServerResponse, Either<LogEntry, A>> processResponse, ILog log
  );
}
