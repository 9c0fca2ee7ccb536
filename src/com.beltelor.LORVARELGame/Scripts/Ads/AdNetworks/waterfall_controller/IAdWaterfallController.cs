/*
 * Waterfall controller contract: a reactive hasAd flag, the network and time of the last retrieved
 * and last consumed ads, retrieval of one ad, and debug views of its state.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public interface IAdWaterfallController<A> {
    IRxVal<bool> hasAd { get; }
    Option<Tpl<AdNetwork, DateTime>> lastRetrievedAd { get; }

    Option<Tpl<AdNetwork, DateTime>> lastConsumedAd { get; }

    Option<AdWaterfallController.Ad<A>> retrieveAd();
    DebugState<A> debugState();
    IReadOnlyDictionary<AdNetwork, IAdNetworkState<A>> debugAdNetStates {get;}
  }
}
