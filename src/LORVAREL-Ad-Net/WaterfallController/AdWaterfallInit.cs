/*
 * Bundles one ad network's place in a waterfall: the network, an action that starts a fetch, and
 * the stream of statuses that fetch reports. The static class's `a` builds one with the ad type
 * inferred from its arguments, and ToString names only the network.
 */
using System;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  /// One network's part in a waterfall: `startFetch` asks for an ad, `adStatusChanged` tells how it went.
  public class AdWaterfallInit<A> {
    public readonly AdNetwork network;
    public readonly Action startFetch;
    public readonly LORVARELLib.Reactive.IObservable<IAdStatus<A>> adStatusChanged;

    public AdWaterfallInit(
      AdNetwork network, Action startFetch, LORVARELLib.Reactive.IObservable<IAdStatus<A>> adStatusChanged
    ) {
      this.network = network;
      this.startFetch = startFetch;
      this.adStatusChanged = adStatusChanged;
    }

    public override string ToString() => $"{nameof(AdWaterfallInit)}({network})";
  }

  public static class AdWaterfallInit {
    public static AdWaterfallInit<A> a<A>(
      AdNetwork network, Action startFetch, LORVARELLib.Reactive.IObservable<IAdStatus<A>> adStatusChanged
    ) => new AdWaterfallInit<A>(network, startFetch, adStatusChanged);
  }
}
