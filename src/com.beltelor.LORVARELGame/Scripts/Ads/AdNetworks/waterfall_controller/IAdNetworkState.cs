using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Implicits.FunctionalC;
using com.beltelor.LORVARELLib.Implicits.ReactiveC;
using com.beltelor.LORVARELLib.Implicits.SystemC;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELLib.Components.DelayedTaskComponent;
using static com.beltelor.LORVARELLib.Components.UnityThread;
using static com.beltelor.LORVARELLib.Concurrent.FutureMatchWithTimeout;
using static com.beltelor.LORVARELLib.Implicits.FutureC.FutureExts;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public interface IAdNetworkState<A> {
    Option<A> value { get; }
    bool finished { get; }
  }
}
