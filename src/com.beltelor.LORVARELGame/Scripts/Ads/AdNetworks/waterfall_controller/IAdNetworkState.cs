/*
 * Per-network state exposed through a waterfall controller's debugAdNetStates: an optional current
 * value of A and a finished flag.
 */
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public interface IAdNetworkState<A> {
    Option<A> value { get; }
    bool finished { get; }
  }
}
