/*
 * Game-facing ad contract that adds to rewarded ads interstitial and banner control, per-network
 * initialization checks, a settable operation mode, shared signals and an optional offerwall.
 */
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.data_monetization.huq_industries;
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public interface LORVARELAds : RewardedAds {
    IDisposableTracker tracker { get; }
    /// <summary>
    /// The result names the network that was used, wrapped in Option; the screen name goes to
    /// analytics.
    /// </summary>
    Option<AdNetwork> showInterstitial(string analyticsScreenName);
    IRxVal<Option<AdNetwork>> bannerShowing { get; }
    Option<AdNetwork> showBanner(string analyticsScreenName);
    void hideBanner();
    bool networkInitialized(AdNetwork network);
    IRxRef<OperationMode> mode { get; }
    AdNetworkSignals signals { get; }
    Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
  }
}
