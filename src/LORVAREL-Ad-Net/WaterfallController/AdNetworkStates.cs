using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  /// Where one network of a waterfall stands.
  public abstract class AdNetworkState<A> : IAdNetworkState<A> {
    public virtual Option<A> value => Option<A>.None;
    public abstract bool finished { get; }

    /// Fetching.
    public sealed class Started : AdNetworkState<A> {
      public override bool finished => false;
      public override string ToString() => nameof(Started);
    }

    /// The fetch failed: fetching again after the back-off.
    public sealed class StartedDelayed : AdNetworkState<A> {
      public readonly bool noFill;
      public StartedDelayed(bool noFill) { this.noFill = noFill; }
      public override bool finished => false;
      public override string ToString() => $"{nameof(StartedDelayed)}({(noFill ? "no fill" : "failure")})";
    }

    /// Has an ad to give.
    public sealed class Ready : AdNetworkState<A> {
      readonly A ad;
      public Ready(A ad) { this.ad = ad; }
      public override Option<A> value => ad.some();
      public override bool finished => true;
      public override string ToString() => $"{nameof(Ready)}({ad})";
    }

    /// Its ad was handed out and is being shown: fetches again once it is consumed.
    public sealed class Retrieved : AdNetworkState<A> {
      public override bool finished => true;
      public override string ToString() => nameof(Retrieved);
    }
  }

  /// What a waterfall shows in the debug console.
  public struct DebugState<A> {
    public readonly ImmutableList<Tpl<AdNetwork, IAdNetworkState<A>>> states;
    public readonly Option<Tpl<AdNetwork, DateTime>> lastRetrievedAd, lastConsumedAd;

    public DebugState(
      ImmutableList<Tpl<AdNetwork, IAdNetworkState<A>>> states,
      Option<Tpl<AdNetwork, DateTime>> lastRetrievedAd, Option<Tpl<AdNetwork, DateTime>> lastConsumedAd
    ) {
      this.states = states;
      this.lastRetrievedAd = lastRetrievedAd;
      this.lastConsumedAd = lastConsumedAd;
    }

    public override string ToString() =>
      $"{nameof(DebugState<A>)}(last retrieved: {lastRetrievedAd}, last consumed: {lastConsumedAd},\n" +
      string.Join("\n", states.Select(t => $"  {t._1}: {t._2}")) + ")";
  }
}
