/*
 * Keeps one state per network, changed only through setState, which also recomputes hasAd. The
 * constructor subscribes to every network's statuses and then starts every fetch. Statuses move a
 * network to Ready or into a delayed retry, and the timer set on each fetch or retry acts only if
 * the state it was set for is still current. retrieveAd marks the network whose ad it hands out as
 * Retrieved, and that ad's consumed call starts a new fetch.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  /// Keeps an ad fetched from every network of a waterfall and hands out the one of the first network, in config
  /// order, that has one (or the fallback's when none has). A network that fails, has no fill or takes longer than
  /// `adFetchTimeout` is fetched again after `resetMinPeriod`; an expired or consumed ad is fetched again at once.
  public class AdWaterfallController<A> : IAdWaterfallController<A> {
    readonly AdWaterfallControllerConfig config;
    readonly ImmutableList<AdWaterfallInit<A>> inits;
    readonly Fn<Option<A>> retrieveFallback;
    readonly AdFetchReport report;
    /// <summary>
    /// Keyed by network, so two inits for the same network would share one state.
    /// </summary>
    readonly Dictionary<AdNetwork, IAdNetworkState<A>> states = new Dictionary<AdNetwork, IAdNetworkState<A>>();
    readonly IRxRef<bool> _hasAd = RxRef.a(false);

    public IRxVal<bool> hasAd => _hasAd;
    public Option<Tpl<AdNetwork, DateTime>> lastRetrievedAd { get; private set; }
    public Option<Tpl<AdNetwork, DateTime>> lastConsumedAd { get; private set; }
    public IReadOnlyDictionary<AdNetwork, IAdNetworkState<A>> debugAdNetStates => states;

    public AdWaterfallController(
      AdWaterfallControllerConfig config, IEnumerable<AdWaterfallInit<A>> inits, Fn<Option<A>> retrieveFallback,
      AdFetchReport report
    ) {
      this.config = config;
      this.inits = inits.ToImmutableList();
      this.retrieveFallback = retrieveFallback;
      this.report = report;
      foreach (var init in this.inits) {
        var i = init;
        // Subscribing before any fetch starts means statuses pushed synchronously by a fetch are
        // not missed.
        i.adStatusChanged.subscribe(NeverDisposeDisposableTracker.instance, status => onStatus(i, status));
      }
      foreach (var init in this.inits) startFetch(init);
    }

    void setState(AdNetwork network, IAdNetworkState<A> state) {
      states[network] = state;
      // hasAd is recomputed from every state on each change.
      _hasAd.value = states.Values.Any(s => s.isReady());
    }

    void startFetch(AdWaterfallInit<A> init) {
      var started = new AdNetworkState<A>.Started();
      // The state is set before init.startFetch, so a got-ad pushed synchronously lands on Started
      // and is not overwritten afterwards.
      setState(init.network, started);
      report(init.network, AdFetchReportState.Start);
      TimeContext.realTime.after(config.adFetchTimeout, () => {
        // Compared by reference: the timeout acts only if this exact Started is still current, so
        // any later result or newer fetch makes it do nothing.
        if (states[init.network] != started) return;
        Log.d.warn($"{init.network} did not fetch an ad in {config.adFetchTimeout}");
        retryLater(init, AdStatus<A>.Failure.generalInstance);
      });
      init.startFetch();
    }

    void retryLater(AdWaterfallInit<A> init, AdStatus<A>.Failure failure) {
      report(init.network, failure.noFill ? AdFetchReportState.NoFill : AdFetchReportState.Fail);
      var delayed = new AdNetworkState<A>.StartedDelayed(failure.noFill);
      setState(init.network, delayed);
      report(init.network, AdFetchReportState.Delayed);
      TimeContext.realTime.after(config.resetMinPeriod, () => {
        // The same reference check: any newer state cancels this delayed fetch.
        if (states[init.network] == delayed) startFetch(init);
      });
    }

    void onStatus(AdWaterfallInit<A> init, IAdStatus<A> status) {
      if (!states.TryGetValue(init.network, out var state)) return;
      // A Retrieved network waits for its ad to be consumed; statuses that arrive until then are
      // reported and ignored.
      if (state is AdNetworkState<A>.Retrieved) {
        report(init.network, AdFetchReportState.IllegalStateSwitch);
        return;
      }
      foreach (var ad in status.gotAdValue()) {
        // A got-ad status makes the network Ready from any state except Retrieved.
        setState(init.network, new AdNetworkState<A>.Ready(ad));
        report(init.network, AdFetchReportState.Done);
      }
      foreach (var failure in status.asFailure()) if (state.isFetching()) retryLater(init, failure);
      if (status.isAdExpired() && state.isReady()) {
        report(init.network, AdFetchReportState.AdExpired);
        startFetch(init);
      }
    }

    public Option<AdWaterfallController.Ad<A>> retrieveAd() {
      foreach (var init in inits) {
        // Config order decides priority. Example: if the first and third networks both hold ads,
        // the first one's ad is handed out and the third stays Ready.
        foreach (var ad in states[init.network].value) {
          var retrieved = new AdNetworkState<A>.Retrieved();
          setState(init.network, retrieved);
          lastRetrievedAd = F.t(init.network, DateTime.Now).some();
          var i = init;
          return F.some<AdWaterfallController.Ad<A>>(new Ad(i.network, ad, () => {
            // Consuming twice, or after a newer state has replaced Retrieved, does nothing.
            if (states[i.network] != retrieved) return;
            lastConsumedAd = F.t(i.network, DateTime.Now).some();
            startFetch(i);
          }));
        }
      }
      // Fallback ads aren't tracked in any state, so consuming one does nothing.
      return retrieveFallback().map(ad => (AdWaterfallController.Ad<A>) new Ad(AdNetwork.Fallback, ad, () => {}));
    }

    public DebugState<A> debugState() => new DebugState<A>(
      inits.Select(i => F.t(i.network, states[i.network])).ToImmutableList(), lastRetrievedAd, lastConsumedAd
    );

    class Ad : AdWaterfallController.Ad<A> {
      public AdNetwork network { get; }
      public A value { get; }
      readonly Action onConsumed;

      public Ad(AdNetwork network, A value, Action onConsumed) {
        this.network = network;
        this.value = value;
        this.onConsumed = onConsumed;
      }

      public void consumed() => onConsumed();
      public override string ToString() => $"Ad({network}, {value})";
    }
  }
}
