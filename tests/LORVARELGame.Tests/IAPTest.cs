/*
 * Tests in-app purchases end to end. It checks the catalogue's SKU and price rules per store and
 * sweet-pricing variant, validation and onValidate cleanup of entries, and the editor and fake
 * billing back ends. It also covers the Android subscription check against a local server. The
 * constructor points persistentDataPath at a new temp folder, so player prefs and cached files
 * start empty. Dispose restores the platform, data path and identifier, and clears
 * LORVAREL_SERVER_URL. Subscription tests fake a device with two Google accounts, register
 * subscriptions on the server over HTTP, and wait on futures by running frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELGame.Services.Purchases;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELGame.tlpiab.subscriptions;
using com.beltelor.LORVARELGame.tlpiab.subscriptions.android;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using Xunit;
using Token = com.beltelor.LORVARELGame.tlpiab.subscriptions.ServerSubscriptionValidator.AndroidSubscriptionToken;

namespace LORVARELGame.Tests {
  public class IAPTest : IDisposable {
    /// <summary>
    /// These are the two accounts android() reports; the server matches them only by their SHA-256
    /// hashes.
    /// </summary>
    static readonly string[] emails = { "player@example.com", "second@example.com" };
    /// <summary>
    /// The values are captured when the test instance is built, before any test changes them, so
    /// Dispose can put them back.
    /// </summary>
    readonly RuntimePlatform platform = Application.platform;
    readonly string dataPath = Application.persistentDataPath, identifier = Application.identifier;

    public IAPTest() {
      // A GUID folder per test keeps player prefs and token files from leaking between tests.
      Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "iap-" + Guid.NewGuid().ToString("N"));
    }

    public void Dispose() {
      Application.platform = platform;
      Application.persistentDataPath = dataPath;
      Application.identifier = identifier;
      Environment.SetEnvironmentVariable("LORVAREL_SERVER_URL", null);
    }

    static IAPListing listing(string title) => new IAPListing { title = title, description = "desc" };

    /// <summary>
    /// Prices are in cents, and the optional sweet-pricing group adds variant SKUs.
    /// </summary>
    static PermanentIAP permanent(string sku, int cents, Option<SweetPricingGroup> sp) =>
      new PermanentIAP(listing("No ads"), new Price(cents), sku, sp);

    /// <summary>
    /// A monthly Google Play subscription at 499 cents with a one-day free trial, which onValidate
    /// later raises.
    /// </summary>
    static SubscriptionIAP subscription(string sku) => new SubscriptionIAP(
      listing("VIP"), new Price(499), sku, Option<SweetPricingGroup>.None,
      SubscriptionIAP.GooglePlay.BillingPeriod.Monthly, F.some(1u)
    );

    // --- the catalogue

    [Fact]
    public void skusAndPricesPerStoreAndVariant() {
      // The app identifier prefixes the SKU on Google Play and Apple but not on Amazon, as the
      // first two assertions show.
      Application.identifier = "com.example.game";
      // Variant n selects the group's nth price and appends noads_spN, so variant 1 means 149
      // cents and suffix noads_sp1.
      var iap = permanent("no_ads", 199, F.some(new SweetPricingGroup("noads", new[] { 99, 149 })));
      ((IDictionary<IAP.StoreKind, int>) field(iap, "overridePriceOnStore"))[IAP.StoreKind.Amazon] = 299;

      Assert.Equal("com.example.game.no_ads", iap.skuForSession(new IAP.GooglePlayStore("key"), F.none<Variant>()).sku);
      Assert.Equal("no_ads", iap.skuForSession(IAP.AmazonStore.instance, F.none<Variant>()).sku);
      var sp = iap.skuForSession(IAP.AppleStore.instance, F.some(new Variant(1)));
      Assert.Equal("com.example.game.no_ads.noads_sp1", sp.sku);
      Assert.Equal(F.some(new SPSku("noads_sp1")), sp.spSku);

      // Google Play uses the base price, while Amazon uses the 299 override written into the
      // private dictionary above.
      Assert.Equal(new Price(199), iap.price(IAP.StoreKind.GooglePlay));
      Assert.Equal(new Price(299), iap.price(IAP.StoreKind.Amazon));
      // With sweet pricing on, the list holds the base SKU and then one SKU per group price, in
      // group order.
      Assert.Equal(
        new[] {
          new SkuAndPrice("com.example.game.no_ads", new Price(199)),
          new SkuAndPrice("com.example.game.no_ads.noads_sp0", new Price(99)),
          new SkuAndPrice("com.example.game.no_ads.noads_sp1", new Price(149)),
        },
        iap.allSkusForStore(IAP.AppleStore.instance, sweetPricingEnabled: true)
      );
      // With sweet pricing off, only the unprefixed base SKU comes back, at Amazon's overridden
      // price.
      Assert.Equal(new[] { new SkuAndPrice("no_ads", new Price(299)) }, iap.allSkusForStore(IAP.AmazonStore.instance, false));
    }

    [Fact]
    public void validationFindsEmptySkuEmptyTitleAndTheAmazonMinimum() {
      // A whitespace-only SKU counts as empty, and 50 cents is below the Amazon minimum, so three
      // errors are expected.
      var iap = permanent(" ", 50, F.none<SweetPricingGroup>());
      iap.defaultLanguageListing.title = "  ";
      var errors = iap.validate(IAP.AmazonStore.instance).ToArray();
      Assert.Equal(3, errors.Length);
      Assert.Contains("androidSku cannot be empty", errors);
      Assert.Contains("defaultLanguageListing: title can't be empty", errors);
      Assert.Contains("Price on Amazon cannot be lower than 0.69€", errors);
      // Google Play has no such minimum, so only the SKU and title errors remain.
      Assert.Equal(2, iap.validate(new IAP.GooglePlayStore("key")).Count());

      // Exactly 69 cents meets the Amazon minimum.
      var ok = permanent("no_ads", 69, F.none<SweetPricingGroup>());
      Assert.Empty(ok.validate(IAP.AmazonStore.instance));
    }

    [Fact]
    public void onValidateCleansTheSkuClampsTheTrialAndTrimsTheListing() {
      // The raw SKU has upper case, a space, a hyphen and 200 x's, 212 characters in all.
      var sub = subscription("VIP Month-1." + new string('x', 200));
      sub.defaultLanguageListing.title = new string('t', 60);
      sub.defaultLanguageListing.description = new string('d', 90);
      // The 60-character title is flagged as too long before onValidate runs.
      Assert.Contains("Too long", help(sub.defaultLanguageListing, "titleHelp"));
      sub.onValidate();
      // After cleanup the id is lower case, with the space and hyphen turned into underscores and
      // the dot kept, cut from 212 to 141 characters.
      Assert.Equal(141, sub.uniqueId.Length);
      Assert.StartsWith("vip_month_1.xxx", sub.uniqueId);
      // The one-day trial is raised to three.
      Assert.Equal(F.some(3u), sub.googlePlayFreeTrialDays);
      // The title is cut from 60 to 55 characters and the description from 90 to 80.
      Assert.Equal(55, sub.defaultLanguageListing.title.Length);
      Assert.Equal(80, sub.defaultLanguageListing.description.Length);
    }

    const System.Reflection.BindingFlags PRIVATE =
      System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
    /// <summary>
    /// The lookup goes through typeof(IAP) because reflection on a subclass type does not return
    /// private fields declared on its base class.
    /// </summary>
    static object field(object o, string name) => typeof(IAP).GetField(name, PRIVATE).GetValue(o);
    /// <summary>
    /// Reads a private property declared on the object's own type and returns it as text.
    /// </summary>
    static string help(object o, string prop) => o.GetType().GetProperty(prop, PRIVATE).GetValue(o).ToString();

    // --- buying and restoring

    [Fact]
    public void editorStoreAnswersNoPurchaseAndATestSetPurchaseShowsAsPurchased() {
      var sp = new SweetPricingInitialized(new Variant(0));
      var iab = new EditorTLPIAB(new IAP.GooglePlayStore("key"), F.some(sp));
      var iap = permanent("no_ads", 199, F.none<SweetPricingGroup>());
      // The editor store always reports billing as supported.
      var supported = iab.billingSupported.value.get.get;
      // A purchase completes at once with no result.
      Assert.Equal(F.some(Option<PurchaseResult>.None), supported.purchase(iap).value);
      supported.restorePurchases();
      supported.trackStoreView();
      // trackStoreView is forwarded to sweet pricing, which counts one store view.
      Assert.Equal(1, sp.storeViews);
      var state = iab.getState(iap);
      Assert.False(state.isPurchasedBool().value);
      // The editor shows the placeholder price EDTR instead of a store price.
      Assert.Equal("EDTR", state.storePrice.value.get.displayPrice);

      // The parameterless setPurchased overload is called through reflection.
      state.GetType().GetMethod("setPurchased", Type.EmptyTypes).Invoke(state, null);
      Assert.True(state.isPurchasedBool().value);
      // Kept in the player prefs: a new store session sees it.
      var again = new EditorTLPIAB(new IAP.GooglePlayStore("key"), F.none<SweetPricingInitialized>());
      Assert.True(again.getState(iap).isPurchasedBool().value);
    }

    [Fact]
    public void fakeStoreReportsBillingUnsupportedAndNothingPurchased() {
      // A GUID SKU keeps any earlier stored purchase from matching.
      var iap = permanent("fake_" + Guid.NewGuid().ToString("N"), 199, F.none<SweetPricingGroup>());
      Assert.Equal(F.some(Option<ITLPSupportedIAB>.None), FakeTLPIAB.instance.billingSupported.value);
      Assert.False(FakeTLPIAB.instance.getState(iap).isPurchasedBool().value);
      // The price future never completes in the fake store.
      Assert.False(FakeTLPIAB.instance.getState(iap).storePrice.isCompleted);
    }

    // --- the subscription check

    /// An Android device with two Google accounts (read once, when the handler's class is first used).
    static void android() {
      Application.platform = RuntimePlatform.Android;
      // Maps each created Account object to its email, so the name answer can return the right
      // address.
      var names = new Dictionary<AndroidJavaObject, string>();
      AndroidDevice.answer("android.accounts.AccountManager", "get", _ => new AndroidJavaObject("android.accounts.AccountManager"));
      AndroidDevice.answer("android.accounts.AccountManager", "getAccountsByType", _ => emails.Select(e => {
        var account = new AndroidJavaObject("android.accounts.Account", e, "com.google");
        names[account] = e;
        return account;
      }).ToArray());
      AndroidDevice.answer("android.accounts.Account", "name", c => names[c.target]);
    }

    static StandInServer.Server server(int port) {
      // The URL is set before the handler is built, so the handler sends its requests to this
      // server.
      Environment.SetEnvironmentVariable("LORVAREL_SERVER_URL", $"http://127.0.0.1:{port}");
      return new StandInServer.Server(port, Path.GetTempPath()).start();
    }

    /// <summary>
    /// Runs frames until the future completes, failing after ten seconds of real time.
    /// </summary>
    static A wait<A>(Future<A> f) => Host.wait(f);

    static string sha256(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

    /// <summary>
    /// Posts the JSON body to the server's register endpoint and throws on any non-success status.
    /// </summary>
    static void register(StandInServer.Server server, string json) {
      using (var http = new HttpClient())
        http.PostAsync(server.baseUrl + "/subscriptions/register", new StringContent(json)).Result.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// The local DateTime is read with the machine's offset, so the result is correct Unix
    /// milliseconds.
    /// </summary>
    static long ms(DateTime d) => new DateTimeOffset(d).ToUnixTimeMilliseconds();

    /// <summary>
    /// Uses the editor store for Google Play, the app name "game" and this single subscription.
    /// </summary>
    static ISubscriptionHandler handler(SubscriptionIAP iap, RecordingAnalytics analytics) => SubscriptionHandlerAndroid.a(
      new EditorTLPIAB(new IAP.GooglePlayStore("key"), F.none<SweetPricingInitialized>()), "game", new[] { iap }, analytics
    );

    /// <summary>
    /// Reads and writes the optional stored purchase token kept for this IAP, which defaults to
    /// None.
    /// </summary>
    static ICachedBlob<Option<Token>> tokenBlob(SubscriptionIAP iap) => FileCachedBlob.a(
      SerializedRW.opt(Token.serializedRW), AndroidSubscriptionPaths.tokenFilePath(iap), F.none<Token>()
    );

    [Fact]
    public void notSubscribedFromTheServerThenHasUntilAfterARegistration() {
      android();
      var analytics = new RecordingAnalytics();
      var iap = subscription("vip");
      using (var srv = server(Host.freePort())) {
        var subs = handler(iap, analytics);
        // Nothing is registered yet, so the server answers not subscribed: some(false), not None.
        Assert.Equal(F.some(false), wait(subs.checkIfSubscribed()));
        Assert.False(subs.subscriptionActive.value);
        // The request carried the hashes of both device accounts, in order.
        Assert.Equal(emails.Select(sha256), srv.recordedFor("subscriptions").Last().form["hashedEmails"]);

        var until = DateTime.Now.AddDays(3);
        // The registration is made for the second account only, valid for three days and marked as
        // a free trial.
        register(srv, $"{{\"hashedEmail\": \"{sha256(emails[1])}\", \"purchaseSku\": \"vip\", \"until\": {ms(until)}, \"freeTrial\": true}}");
        Assert.Equal(F.some(true), wait(subs.checkIfSubscribed()));
        Assert.True(subs.subscriptionActive.value);
        // The dates are compared as strings, which keep only whole seconds, so the millisecond
        // round trip does not matter.
        Assert.Equal(until.ToString(), ((SubscriptionHandlerBase) subs).state.value.s.cValue.get.date.ToString());
        Assert.Contains(new AE_TLPIAB_Subscription_Valid("vip", true), analytics.events);
      }
      // Offline, the subscription the reply stored counts.
      Assert.True(handler(iap, analytics).subscriptionActive.value);
    }

    [Fact]
    public void serverDownGivesNoInfoAndKeepsTheTokenThenAReplyReportsTheNewPurchaseAndDeletesIt() {
      android();
      var analytics = new RecordingAnalytics();
      var iap = subscription("vip");
      // A purchase token is stored before any server is running, as if an earlier report had
      // failed.
      ServerSubscriptionValidator.SerializationToFile.saveToFile(
        tokenBlob(iap), Token.createTokenAndroid("com.example.game", "com.example.game.vip", "tok-1").rightValue.get
      );
      var port = Host.freePort();
      // Nothing listens on this port, so the check cannot reach a server.
      Environment.SetEnvironmentVariable("LORVAREL_SERVER_URL", $"http://127.0.0.1:{port}");
      var subs = handler(iap, analytics);
      // None means no information, as opposed to some(false), which means not subscribed.
      Assert.Equal(F.none<bool>(), wait(subs.checkIfSubscribed()));
      Assert.False(subs.subscriptionActive.value);
      // The token is kept so it can be sent on a later check.
      Assert.True(tokenBlob(iap).cached);

      using (var srv = server(port)) {
        // This record matches by purchase token and not by email, since "other" is no device
        // account.
        register(srv, $"{{\"hashedEmail\": \"other\", \"purchaseSku\": \"com.example.game.vip\", " +
          $"\"until\": {ms(DateTime.Now.AddDays(30))}, \"freeTrial\": false, \"purchaseToken\": \"tok-1\", " +
          "\"priceAmountMicros\": 4990000, \"priceCurrencyCode\": \"EUR\"}");
        Assert.Equal(F.some(true), wait(subs.checkIfSubscribed()));
        var form = srv.recordedFor("subscriptions").Last().form;
        // The request sends the stored token together with the app SKU.
        Assert.Equal(new[] { "com.example.game" }, form["appSku"]);
        Assert.Equal(new[] { "tok-1" }, form["purchaseToken"]);
        // The token file is deleted once the server has answered.
        Assert.False(tokenBlob(iap).cached);
        Assert.Contains(analytics.events, e => e is AE_TLPIAB_Subscription && ((AE_TLPIAB_Subscription) e).sku == "com.example.game.vip");
        // 4990000 micros divided by one million gives 4.99 EUR for the purchase event.
        Assert.Contains(new AE_FacebookPurchase(4.99, "EUR", "com.example.game.vip", IAP.Type.Subscription), analytics.events);
      }
    }

    [Fact]
    public void aSubscriptionCountsUntilItExpiresAlsoOfflineForTheseAccounts() {
      android();
      var iap = subscription("vip");
      using (var srv = server(Host.freePort())) {
        // The subscription expired an hour ago.
        register(srv, $"{{\"hashedEmail\": \"{sha256(emails[0])}\", \"purchaseSku\": \"vip\", " +
          $"\"until\": {ms(DateTime.Now.AddHours(-1))}, \"freeTrial\": false}}");
        var subs = handler(iap, new RecordingAnalytics());
        Assert.Equal(F.some(false), wait(subs.checkIfSubscribed()));
        Assert.False(subs.subscriptionActive.value);
      }
      // This file holds the shared subscription data the server reply stored for "game".
      var blob = FileCachedBlob.a(
        SerializedRW.opt(ServerSubscriptionValidator.AndroidSharedSubscriptionData.serializedRW),
        AndroidSubscriptionPaths.subscriptionDataPath("game"), F.none<ServerSubscriptionValidator.AndroidSharedSubscriptionData>()
      );
      // A port with nothing listening, so only the stored file decides the result.
      Environment.SetEnvironmentVariable("LORVAREL_SERVER_URL", $"http://127.0.0.1:{Host.freePort()}");
      // Writes the shared data with one email and an end date, then builds a new handler and reads
      // its current state.
      Fn<DateTime, string, bool> activeOffline = (until, email) => {
        ServerSubscriptionValidator.SerializationToFile.saveToFile(blob,
          ServerSubscriptionValidator.AndroidSharedSubscriptionData.fromRawEmails(
            System.Collections.Immutable.ImmutableArray.Create(email), until));
        return handler(iap, new RecordingAnalytics()).subscriptionActive.value;
      };
      // A future end date on a device account counts; a past date, or an email not on the device,
      // does not.
      Assert.True(activeOffline(DateTime.Now.AddHours(1), emails[0]));
      Assert.False(activeOffline(DateTime.Now.AddHours(-1), emails[0]));
      Assert.False(activeOffline(DateTime.Now.AddHours(1), "someone@else.com"));
    }
  }
}
