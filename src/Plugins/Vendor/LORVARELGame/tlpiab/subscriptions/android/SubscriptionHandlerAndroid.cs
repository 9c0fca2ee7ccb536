/*
 * Decides whether the player holds an active Android subscription by sending purchase tokens to a
 * validation server and keeping the outcome on disk for offline use. The factory first reads saved
 * subscription data to seed an offline verdict for the base class. The constructor then builds a
 * reactive list of tokens: fresh purchase details when the store reports a purchase, otherwise a
 * token cached in a per-IAP file. Every change to that list triggers validation, which updates
 * shared state, reports analytics and either deletes or keeps the cached token files depending on
 * whether the server answered.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Android.Bindings.android.accounts;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.tlpiab.subscriptions.android {
  // References:
  // * https://developer.android.com/google/play/billing/billing_subscriptions#subscription-verification
  // * http://blog.callfire.com/implementing-android-in-app-subscription-purchases/
  // * Legacy in-app billing: http://android-developers.blogspot.lt/2013/05/using-google-play-in-app-billing-to-sell.html
  public class SubscriptionHandlerAndroid : SubscriptionHandlerBase {
    /// <summary>
    /// Computed once per process from the device's Google account names; it is None when the device
    /// has no accounts, and then no server validation or shared-data saving takes place.
    /// </summary>
    static readonly Option<NonEmpty<ImmutableArray<string>>> accountsOpt = 
      AccountManager.getGoogleAccounts().map(a => a.name).toNonEmpty();

    readonly LORVARELAnalytics analytics;
    public override IRxVal<bool> contactingServer { get { return _contactingServer; } }
    readonly IRxRef<bool> _contactingServer = new RxRef<bool>(false);
    readonly DisposableTracker tracker = new DisposableTracker();
    /// <summary>
    /// One entry per IAP that currently has a token, each paired with the file blob it came from or
    /// should be written to, so validation can delete or keep that file.
    /// </summary>
    readonly IRxVal<Tpl<ServerSubscriptionValidator.AndroidSubscriptionToken, ICachedBlob<Option<ServerSubscriptionValidator.AndroidSubscriptionToken>>>[]> allSubscriptionsAndroidTokens;

    /// <summary>
    /// Builds the saved-data blob before the constructor runs, because the offline verdict must be
    /// passed to the base constructor.
    /// </summary>
    public static ISubscriptionHandler a(
      IAPStateProvider iab, string uniqueId, ICollection<SubscriptionIAP> iaps, LORVARELAnalytics analytics
    ) {
      var subsDataPath = AndroidSubscriptionPaths.subscriptionDataPath(uniqueId);
      var subsDataBlob = FileCachedBlob.a(
        SerializedRW.opt(ServerSubscriptionValidator.AndroidSharedSubscriptionData.serializedRW),
        subsDataPath, F.none<ServerSubscriptionValidator.AndroidSharedSubscriptionData>()
      );
      var subsDataOpt = ServerSubscriptionValidator.AndroidSharedSubscriptionData.readData(subsDataBlob);
      // Offline activity needs all of: at least one device account, saved data, a saved email
      // matching one of those accounts, and an expiry later than local now. If any part is
      // missing, the result is false.
      var subscriptionActiveWhileOffline = accountsOpt.zip(subsDataOpt).exists(t => {
        var (accounts, data) = t;
        return data.containsAnyEmail(accounts) && data.expirationDate > DateTime.Now;
      });
      return new SubscriptionHandlerAndroid(
        iab, uniqueId, iaps, analytics, subscriptionActiveWhileOffline, subsDataBlob
      );
    }

    SubscriptionHandlerAndroid(
      IAPStateProvider iab, string uniqueId, ICollection<SubscriptionIAP> iaps, LORVARELAnalytics analytics, bool subscriptionActiveWhileOffine,
      ICachedBlob<Option<ServerSubscriptionValidator.AndroidSharedSubscriptionData>> subsDataBlob
    ) : base(iab, uniqueId, iaps, subscriptionActiveWhileOffine) {
      this.analytics = analytics;
      
      // Token files store an Option, so an empty blob reads back as None rather than failing.
      var rw = SerializedRW.opt(ServerSubscriptionValidator.AndroidSubscriptionToken.serializedRW);

      var iapsWithCachedBlobs = iaps
        .Select(iap => F.t(iap, FileCachedBlob.a(
          rw, AndroidSubscriptionPaths.tokenFilePath(iap), F.none<ServerSubscriptionValidator.AndroidSubscriptionToken>()
        ))).ToArray();

      // Whenever the state carries a date, it is written to the shared data file together with the
      // current account names, so the factory can grant offline access on a later start.
      foreach (var accounts in accountsOpt) {
        state.subscribe(tracker, _state => {
          foreach (var stateHasDate in _state.s.cValue) {
            var data = ServerSubscriptionValidator.AndroidSharedSubscriptionData.fromRawEmails(accounts, stateHasDate.date);
            ServerSubscriptionValidator.SerializationToFile.saveToFile(subsDataBlob, data);
          }
        }); 
      }

      // Adds debug console commands to inspect or remove each IAP's cached token file.
      DConsole.instance.onShow += dc => {
        var registrar = dc.registrarFor(nameof(SubscriptionHandlerAndroid));

        foreach (var tpl in iapsWithCachedBlobs) {
          var (iap, tokenBlob) = tpl;
          registrar.register(
            $"{iap.uniqueId} readFromFile",
            () => ServerSubscriptionValidator.SerializationToFile.readFromFile(tokenBlob)
          );
          registrar.register(
            $"{iap.uniqueId} deleteFile",
            () => ServerSubscriptionValidator.SerializationToFile.deleteFile(tokenBlob)
          );
        }
      };
      allSubscriptionsAndroidTokens =
        iapsWithCachedBlobs
        .Select(t => {
          var (iap, tokenBlob) = t;
          // No purchase details means the cached token from a previous failed validation is used.
          // Purchase details are turned into a fresh token instead.
          return iab.getState(iap).isPurchased.flatMap(
            purchaseDetailsOpt => purchaseDetailsOpt.fold(
              () => RxVal.a(ServerSubscriptionValidator.SerializationToFile.readFromFile(tokenBlob)),
              f => f.collect(d => {
                var tokenOrError = ServerSubscriptionValidator.AndroidSubscriptionToken.createTokenAndroid(
                  GeneratedBuildInfo.bundleIdentifier, d.sku, d.token
                );
                // This should never happen
                if (tokenOrError.isLeft) {
                  // A token that can't be built is logged with the raw purchase details attached,
                  // and rightValue then supplies no token.
                  Log.d.log(Log.Level.ERROR, new LogEntry(
                    $"Could not create token from purchase details: {tokenOrError.__unsafeGetLeft}",
                    ImmutableArray<Tpl<string, string>>.Empty,
                    ImmutableArray.Create(F.t("purchase_details", d.ToString()))
                  ));
                }
                return tokenOrError.rightValue;
              }).toRxVal()
            )
          ).map(tokenOpt => tokenOpt.map(token => F.t(token, tokenBlob)));
        })
        .traverse(opts => opts.flatten().ToArray());
      // Each change to the token list starts a new validation, and the returned future is not
      // awaited here.
      allSubscriptionsAndroidTokens.subscribe(
        tracker, tokens => validateTokens(analytics, tokens)
      );
    }

    Future<Option<bool>> validateTokens(
      LORVARELAnalytics analytics, ICollection<Tpl<ServerSubscriptionValidator.AndroidSubscriptionToken, ICachedBlob<Option<ServerSubscriptionValidator.AndroidSubscriptionToken>>>> tokens
    ) {
      if (Log.d.isDebug()) Log.d.debug($"Subscription purchase data: {tokens.mkStringEnum()}");
      // Tokens without any device account can't be validated and are only reported, so the method
      // falls through to false.
      if (tokens.nonEmpty() && accountsOpt.isNone) Log.d.error($"No google accounts found after purchasing subscription!");

      foreach (var accounts in accountsOpt) {
        var checkingResult = checkSubscription(
          accounts, tokens.Select(b => b._1).ToArray(), analytics
        );
        checkingResult.onComplete(newState => {
          var contactedWithServer = newState.contactedWithServer;
          // Only a server answer may change the state. A network failure leaves the previous state
          // in place.
          if (contactedWithServer) updateState(newState);
          
          // After a server answer each token file is removed, since the server has judged the
          // token. Without an answer the token is written to its file, so the no-purchase branch
          // can still find it and retry.
          foreach (var (token, tokenBlob) in tokens) {
            if (contactedWithServer) {
              // if we contacted server we should be able to determine if token is valid
              // or not, if state is NoInfo, we will not delete token.
              ServerSubscriptionValidator.SerializationToFile.deleteFile(tokenBlob);
            }
            else {
              ServerSubscriptionValidator.SerializationToFile.saveToFile(tokenBlob, token);
            }
          }
        });
        // Maps the state to the caller's answer: noInfo becomes None, notSubscribed becomes false,
        // and a dated state becomes its validity flag.
        return checkingResult.map(newState =>
        newState.s.fold(
          noInfo => F.none<bool>(),
          notSubscribed => false.some(),
          hasDate => hasDate.valid.some()
        ));
      }
      // Reached only when there are no device accounts.
      return Future.successful(false.some());
    }

    /// <summary>
    /// Reruns validation on the current token list on demand, not only when the list changes.
    /// </summary>
    public override Future<Option<bool>> checkIfSubscribed() =>
      validateTokens(analytics, allSubscriptionsAndroidTokens.value);

    Future<State> checkSubscription(
      NonEmpty<ImmutableArray<string>> accounts,
      ICollection<ServerSubscriptionValidator.AndroidSubscriptionToken> subscriptionTokens,
      LORVARELAnalytics analytics
    ) {
      if (Log.d.isDebug()) {
        Log.d.debug(
          "Checking subscription for " +
          $"{nameof(accounts)}: [{accounts.a.mkStringEnum()}], " +
          $"{nameof(subscriptionTokens)}: {subscriptionTokens.mkStringEnum()}"
        );
      }
      // Marks the server call as in flight. The flag is cleared when the result is mapped below.
      _contactingServer.value = true;
      var checkResult = ServerSubscriptionValidator.validateSubscription(
        accounts, subscriptionTokens
      );
      checkResult.onComplete(result => {
        if (Log.d.isDebug()) Log.d.debug($"Checking subscription result: {result}");
      
        // Analytics are reported only for server responses that carry a subscription state. Errors
        // and no-internet results report nothing.
        foreach (var response in result.cValue.flatMap(_ => _.state)) {
          var purchaseSkusThatAreNew = response.purchaseSkusThatAreNew;
          if (purchaseSkusThatAreNew.Length > 1 && Log.d.isWarn()) {
            Log.d.warn(new LogEntry(
              "More than one subscription token purchased at a time!",
              ImmutableArray<Tpl<string, string>>.Empty,
              ImmutableArray.Create(
                F.t("accounts", accounts.a.mkStringEnum()),
                F.t("known-skus", subscriptionTokens.Select(_ => _.purchaseSku).mkStringEnum()),
                F.t("purchased-skus", purchaseSkusThatAreNew.mkStringEnum())
              )
            ));
          }
          foreach (var sku in purchaseSkusThatAreNew) {
            analytics.report(new AE_TLPIAB_Subscription(sku));
          }

          analytics.report(new AE_TLPIAB_Subscription_Valid(
            response.validSubscription.purchaseSku,
            response.validSubscription.freeTrial
          ));
          // Prices arrive in micros, so 4990000 becomes 4.99 in the currency given.
          foreach (var payment in response.newPayments) {
            analytics.report(new AE_FacebookPurchase(
              payment.priceAmountMicros / 1000000.0,
              payment.priceCurrencyCode,
              payment.sku,
              IAP.Type.Subscription
            )); 
          }
        }
      });
      return checkResult.map(result => {
        _contactingServer.value = false;
        // An error or no-internet result both become noInfo, which makes validateTokens keep the
        // token files. A response with no subscription state means notSubscribed, and a present
        // one records its expiry date.
        return result.fold(
          logEntry => {
            Log.d.error(logEntry.withMessage(
              s => $"Connection error while validating subscription: {s}"
            )); 
            return State.noInfo;
          },
          noInternet => {
            Log.d.debug($"Connection error while validating subscription: No internet, {noInternet.message}"); 
            return State.noInfo;
          },  
          response =>
          response.state.fold(
            State.notSubscribed,
            state => State.hasDate(state.validSubscription.until)
          ));
      });
    }
  }
}
