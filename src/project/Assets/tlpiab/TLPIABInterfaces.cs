using System;
using System.Collections.Generic;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.tlpiab {
  /// The in-app billing of the platform.
  public interface ITLPIAB {
    /// Some once the store is known to support billing on this device.
    Future<Option<ITLPSupportedIAB>> billingSupported { get; }
  }

  public interface ITLPSupportedIAB {
    /// None when the purchase did not go through.
    Future<Option<PurchaseResult>> purchase(IAP iap);
    void restorePurchases();
    void trackStoreView();
  }

  public interface IAPStateProvider {
    IAPState getState(IAP iap);
  }

  public interface IAPState {
    /// Some when purchased; the future completes with the store's details once they are known.
    IRxVal<Option<Future<IAPPurchaseDetails>>> isPurchased { get; }
    Future<StorePrice> storePrice { get; }
  }

  public struct PurchaseResult {
    public readonly IAP iap;
    public readonly IAPPurchaseDetails details;

    public PurchaseResult(IAP iap, IAPPurchaseDetails details) {
      this.iap = iap;
      this.details = details;
    }

    public override string ToString() => $"{nameof(PurchaseResult)}({iap}, {details})";
  }

  /// The purchase kept in player prefs; the store price is not known.
  public class IAPStatePrefStored : IAPState {
    readonly PrefVal<bool> purchased;

    public IAPStatePrefStored(IAP iap) {
      purchased = PrefVal.player.boolean($"tlpiab-purchased-{iap.uniqueId}", false);
      isPurchased = purchased.map(p => p ? Future<IAPPurchaseDetails>.unfulfilled.some() : F.none<Future<IAPPurchaseDetails>>());
    }

    public IRxVal<Option<Future<IAPPurchaseDetails>>> isPurchased { get; }
    public virtual Future<StorePrice> storePrice => Future<StorePrice>.unfulfilled;

    protected void setPurchased(bool value) => purchased.value = value;
  }

  /// One state per IAP, made on first use.
  public class IAPStateStorage<S> where S : IAPState {
    readonly Fn<IAP, S> create;
    readonly Dictionary<string, S> states = new Dictionary<string, S>();

    public IAPStateStorage(Fn<IAP, S> create) { this.create = create; }

    public S getState(IAP iap) {
      if (!states.TryGetValue(iap.uniqueId, out var state)) {
        state = create(iap);
        states[iap.uniqueId] = state;
      }
      return state;
    }
  }
}
