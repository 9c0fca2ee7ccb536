/*
 * Defines a fake ad network whose interstitial and rewarded slots report an ad five seconds after
 * each caching request. Showing an interstitial does nothing, and the rewarded outcome is whatever
 * DevelQuestion.askDeveloper returns.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Platform;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  class TestAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.TestNetwork;

    /// <summary>
    /// In debug builds the network is offered on every platform; otherwise the supported list is
    /// empty, so it is registered for no platform.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<Unit>(
      adNetwork: NETWORK,
      supportedPlatforms: Log.d.isDebug() ? RuntimePlatforms.all : new RuntimePlatform[0],
      initializer: config => createData(F.unit),
      setupInterstitials: data => {
        var cacheResult = new Subject<CacheResult>();
        return interstitialFns(
          NETWORK, beginCaching: () => {
            // Each beginCaching call schedules its own delayed push, so two calls produce two Ad
            // results, each five seconds after its own call.
            ASync.WithDelay(5f, () => cacheResult.push(CacheResult.Ad), null, TimeScale.Unity);
          }, showInterstitialSimple: report => {},
          cacheResults: cacheResult, checkIfHasAdNowFn: F.none<CheckIfHasAdNow>()
        );
      }, setupRewarded: data => {
        var cacheResult = new Subject<CacheResult>();
        return rewardedFns(
          NETWORK, beginCaching: () => {
            ASync.WithDelay(5f, () => cacheResult.push(CacheResult.Ad), null, TimeScale.Unity);
          }, createShowRewarded: () => Future.successful(DevelQuestion.askDeveloper("Incentivized", false, "Was incentivized watched?", "Watched", "Skipped")),
          cacheResults: cacheResult, checkIfHasAdNowFn: F.none<CheckIfHasAdNow>()
        );
      }
    );
  }
}
