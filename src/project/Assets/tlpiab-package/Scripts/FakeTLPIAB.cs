/*
 * Placeholder billing object with a single shared instance. It always reports billing as
 * unsupported, while still handing out pref-stored states for each IAP.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Purchases;
using UnityEngine;

namespace com.beltelor.LORVARELGame.tlpiab {
  /** Useful as a non-null placeholder. */
  public class FakeTLPIAB : ITLPIAB, IAPStateProvider {
    public static readonly FakeTLPIAB instance = new FakeTLPIAB(); 
    FakeTLPIAB() { }

    readonly IAPStateStorage<IAPStatePrefStored> purchases =
      new IAPStateStorage<IAPStatePrefStored>(iap => new IAPStatePrefStored(iap));

    /// <summary>
    /// Created once and completed already, so every caller gets the same empty answer.
    /// </summary>
    public Future<Option<ITLPSupportedIAB>> billingSupported { get; } = Future.successful(Option<ITLPSupportedIAB>.None);
    public IAPState getState(IAP iap) => purchases.getState(iap);
  }
}
