using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Platform;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  class TestAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.TestNetwork;

    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<Unit>(
      network: NETWORK,
      platforms: Log.d.isDebug() ? RuntimePlatform2.all : new RuntimePlatform[0],
      initData: config => createData(F.unit),
      initDataDestructor: null,
      createInterstitialFns: data => {
        var cacheResult = new Subject<CacheResult>();
        return interstitialFns(
          NETWORK, beginCaching: () => {
            ASync.WithDelay(5f, () => cacheResult.push(CacheResult.Ad), null, TimeScale.Unity);
          }, showInterstitialSimple: report => {},
          cacheResults: cacheResult, checkIfHasAdNowFn: F.none<CheckIfHasAdNow>()
        );
      }, createRewardedFns: data => {
        var cacheResult = new Subject<CacheResult>();
        return rewardedFns(
          NETWORK, beginCaching: () => {
            ASync.WithDelay(5f, () => cacheResult.push(CacheResult.Ad), null, TimeScale.Unity);
          }, createShowRewarded: () => Future.successful(DevelQuestion.askDeveloper("Incentivized", false, "Was incentivized watched?", "Watched", "Skipped")),
          cacheResults: cacheResult, checkIfHasAdNowFn: F.none<CheckIfHasAdNow>()
        );
      }, null, false
    );
  }
}
