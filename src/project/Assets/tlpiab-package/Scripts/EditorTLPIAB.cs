using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Purchases;
using UnityEngine;

namespace com.beltelor.LORVARELGame.tlpiab {
  /* A dummy IAP functionality for the editor. */
  public class EditorTLPIAB : ITLPIAB, IAPStateProvider, ITLPSupportedIAB {
    readonly Option<SweetPricingInitialized> sweetPricing;

    const string testPurchaseData = "TEST PURCHASE JSON";
    const string testPurchaseSignature = "TEST PURCHASE SIGNATURE";

    public IAP.Store store { get; }

    public EditorTLPIAB(IAP.Store store, Option<SweetPricingInitialized> sweetPricing) {
      this.sweetPricing = sweetPricing;
      this.store = store;
    }

    public Future<Option<ITLPSupportedIAB>> billingSupported =>
      Future.successful(F.some((ITLPSupportedIAB) this));

    public IAPState getState(IAP iap) => states.getState(iap);
    /// <summary>
    /// Creates an IAPStateEditor through this factory for each IAP the storage needs a state for.
    /// </summary>
    readonly IAPStateStorage<IAPStateEditor> states = new IAPStateStorage<IAPStateEditor>(iap => new IAPStateEditor(iap));
 
    public void trackStoreView() => sweetPricing.trackStoreView();

    /// <summary>
    /// Completes at once with no result, so callers see no purchase made.
    /// </summary>
    public Future<Option<PurchaseResult>> purchase(IAP iap) {
      return Future.successful(Option<PurchaseResult>.None);  
    }

    public void restorePurchases() { }

    class IAPStateEditor : IAPStatePrefStored {
      public override Future<StorePrice> storePrice { get; }

      public IAPStateEditor(IAP iap) : base(iap) {
        storePrice = Future.successful(new StorePrice("EDTR", 666, "ECOIN"));
      }

      /// <summary>
      /// Forwards to the base setPurchased with true.
      /// </summary>
      public void setPurchased() => setPurchased(true);
    }
  }
}
