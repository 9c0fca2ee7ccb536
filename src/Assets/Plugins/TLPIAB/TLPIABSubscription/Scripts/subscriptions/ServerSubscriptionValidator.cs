/*
 * Sends SHA-256 hashes of the device's Google account emails, plus its Android subscription
 * purchase tokens, to a subscription server. It turns the reply into one of three outcomes: a log
 * entry, a no-internet error, or a parsed check response. validateSubscription builds the form,
 * posts it and hands the body to parseResponse with CheckResponse.parser, which nests the
 * ServerResponseData, ValidSubscription and NewSubscriptionPayment parsers.
 * AndroidSubscriptionToken checks and serializes token triples. AndroidSharedSubscriptionData
 * stores hashed emails and an expiry date with a SHA-256 over both, and readData hands it back
 * only while that hash still matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Collection;
using UnityEngine.Networking;
using GenerationAttributes;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Concurrent.unity_web_request;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame.tlpiab.subscriptions {
  internal static class ServerSubscriptionValidator {
    // 구독 서버
    private const string LORVAREL_SUBSCRIPTIONS_SERVER =
      "https://subscriptions-server.example/";

    /// The "subscriptions" route of the settings' server (LORVARELSettings.serverUrl) when the settings name one.
    static string subscriptionsServer =>
      GeneratedBuildInfo.settings.optGet("serverUrl", Config.stringParser)
        .fold(LORVAREL_SUBSCRIPTIONS_SERVER, _ => $"{LORVARELSettings.serverUrl}/subscriptions/");

    /// <summary>
    /// Built on every access from subscriptionsServer, so it follows whatever serverUrl the build
    /// settings hold at call time.
    /// </summary>
    static string CHECK_URL => subscriptionsServer + "check-v2";

    /// <summary>
    /// Flattens two nested Either layers (request failure, then parse failure) into one three-way
    /// OneOf. An exception thrown while building the form or request comes back as an already
    /// completed future holding a LogEntry rather than propagating.
    /// </summary>
    public static Future<OneOf<LogEntry, NoInternetError, CheckResponse>>
      validateSubscription(
        NonEmpty<ImmutableArray<string>> googleAccountEmails,
        IEnumerable<AndroidSubscriptionToken> tokens
      ) {
      try {
        var wwwForm = new WWWForm();

        // NonEmpty guarantees at least one hashedEmails field, and each further email adds another
        // field under the same name. Emails are hashed with the same CryptoHash call that
        // AndroidSharedSubscriptionData.hashEmail uses.
        foreach (var email in googleAccountEmails.value) {
          wwwForm.AddField("hashedEmails", CryptoHash.calculate(email, CryptoHash.Kind.Sha256).asString().s());
        }

        // Each token adds three fields in a fixed order, so the n-th appSku, purchaseSku and
        // purchaseToken values belong together. With no tokens, only the email hashes are sent.
        foreach (var token in tokens) {
          wwwForm.AddField("appSku", token.appSku.s());
          wwwForm.AddField("purchaseSku", token.purchaseSku.s());
          wwwForm.AddField("purchaseToken", token.purchaseToken.s());
        }

        // Only 20X status codes reach the parse callback; any other code, or a failed connection,
        // arrives on the web-request-error side.
        return UnityWebRequest
          .Post(CHECK_URL.s(), wwwForm)
          .toFuture(AcceptedResponseCodes._20X, response =>
            parseResponse(response.downloadHandler.text, CheckResponse.parser)
          )
          .map(e => e.fold<OneOf<LogEntry, NoInternetError, CheckResponse>>(
            // web request error
            webReqErr => webReqErr.message.fold<OneOf<LogEntry, NoInternetError, CheckResponse>>(
              logEntry   => logEntry,
              noInternet => noInternet
            ),
            // parsed response
            logOrResponse => logOrResponse.fold<OneOf<LogEntry, NoInternetError, CheckResponse>>(
              logEntry => logEntry,
              response => response
            )
          ));
      }
      catch (Exception e) {
        // A synchronous failure is reported as a successful future carrying the LogEntry, so
        // callers handle it the same way as a server-side error.
        return Future<OneOf<LogEntry, NoInternetError, CheckResponse>>.successful(LogEntry.fromException(
          "validateSubscription", e
        ));
      }
    }

    /// <summary>
    /// Two steps chained through a LINQ query over Either: raw JSON parsing, then typed parsing
    /// with the given parser. The first Left stops the chain, and both error paths attach the raw
    /// JSON under the key "json".
    /// </summary>
    static Either<LogEntry, A> parseResponse<A>(string json, Config.Parser<object, A> parser) =>
      from cfg in Config.parseJson(json).mapLeft(parsingError => new LogEntry(
        "Error while parsing subscription server JSON",
        ImmutableArray<Tpl<string, string>>.Empty,
        ImmutableArray.Create(F.t("json", json)),
        true,
        default(Option<Backtrace>),
        default(Option<UnityEngine.Object>)
      ))
      from a in cfg.eitherAs(parser).mapLeft(lookupError => lookupError.toLogEntry(
        $"Error while parsing {typeof(A)} from JSON", F.t("json", json)
      ))
      select a;

    /// <summary>
    /// The server's timestamp is a long count of milliseconds since the Unix epoch, converted to
    /// the device's local time zone. For example, 0 becomes 1970-01-01 00:00 UTC shown in local
    /// time.
    /// </summary>
    static readonly Config.Parser<object, DateTime> timestampParser =
      Config.longParser.flatMapTry((path, milliseconds) =>
          milliseconds.fromUnixTimestampInMilliseconds().ToLocalTime()
      );

    [Record]
    public partial struct ValidSubscription { public readonly DateTime until; public readonly bool freeTrial; public readonly string purchaseSku;
      public ValidSubscription(DateTime until, bool freeTrial, string purchaseSku) {
        this.until = until;
        this.freeTrial = freeTrial;
        this.purchaseSku = purchaseSku;
      }
      public override string ToString() => $"{nameof(ValidSubscription)}({until}, {nameof(freeTrial)}: {freeTrial}, {purchaseSku})";
    }
    [Record]
    public partial struct ServerResponseData {
      public readonly ValidSubscription validSubscription;
      public readonly ImmutableArray<string> purchaseSkusThatAreNew;
      public readonly ImmutableArray<NewSubscriptionPayment> newPayments;

      public ServerResponseData(
        ValidSubscription validSubscription, ImmutableArray<string> purchaseSkusThatAreNew,
        ImmutableArray<NewSubscriptionPayment> newPayments
      ) {
        this.validSubscription = validSubscription;
        this.purchaseSkusThatAreNew = purchaseSkusThatAreNew;
        this.newPayments = newPayments;
      }
      public override string ToString() =>
        $"{nameof(ServerResponseData)}({validSubscription}, new: [{string.Join(", ", purchaseSkusThatAreNew)}], " +
        $"payments: [{string.Join(", ", newPayments)}])";

      [Record]
      public partial struct NewSubscriptionPayment {
        /// <summary>
        /// Read with getLong, so the JSON value must fit in a long.
        /// </summary>
        public readonly long priceAmountMicros;
        public readonly string priceCurrencyCode;
        public readonly string sku;

        public NewSubscriptionPayment(long priceAmountMicros, string priceCurrencyCode, string sku) {
          this.priceAmountMicros = priceAmountMicros;
          this.priceCurrencyCode = priceCurrencyCode;
          this.sku = sku;
        }
        public override string ToString() => $"{nameof(NewSubscriptionPayment)}({priceAmountMicros}, {priceCurrencyCode}, {sku})";

        /// <summary>
        /// Parses one element of the newPayments list from the keys priceAmountMicros,
        /// priceCurrencyCode and sku.
        /// </summary>
        public static readonly Config.Parser<object, NewSubscriptionPayment> parser = Config.configParser.flatMapTry(
            (_, cfg) => new NewSubscriptionPayment(
                cfg.getLong("priceAmountMicros"),
                cfg.getString("priceCurrencyCode"),
                cfg.getString("sku")
            )
        );
      }

      /// <summary>
      /// until, freeTrial and purchaseSku are read from the same flat object as the two lists, not
      /// from a nested object, and are then grouped into ValidSubscription. Both lists are copied
      /// into immutable arrays.
      /// </summary>
      public static readonly Config.Parser<object, ServerResponseData> parser = Config.configParser.flatMapTry(
        (_, cfg) => new ServerResponseData(
          new ValidSubscription(
            cfg.get("until", timestampParser),
            cfg.getBool("freeTrial"),
            cfg.getString("purchaseSku")),
          cfg.getList("purchaseSkusThatAreNew", Config.stringParser).ToImmutableArray(),
          cfg.getList("newPayments", NewSubscriptionPayment.parser).ToImmutableArray()
        )
      );
    }

    /// <summary>
    /// The "state" field is read through Config.opt, so a response without ServerResponseData still
    /// parses as a success with None. That case differs from a LogEntry parse failure.
    /// </summary>
    public class CheckResponse {
      /// <summary>
      /// Assigned in the static constructor. Type initialization of ServerResponseData makes its
      /// parser ready before stateOptParser wraps it.
      /// </summary>
      public static readonly Config.Parser<object, CheckResponse> parser;

      public Option<ServerResponseData> state { get; }

      /// <summary>
      /// Private, so instances come only from parser.
      /// </summary>
      CheckResponse(Option<ServerResponseData> state) {
        this.state = state;
      }

      public override string ToString() => $"{nameof(CheckResponse)}({state})";

      static CheckResponse() {
        var stateOptParser = Config.opt(ServerResponseData.parser);
        CheckResponse
          .parser = Config
          .configParser
          .flatMapTry(
            (_, cfg) => new CheckResponse(
              state: cfg.get("state", stateOptParser)
            )
          );
      }
    }

    /// <summary>
    /// Thin wrappers over ICachedBlob that log store and clear failures instead of throwing, so
    /// callers get no signal of failure beyond the log.
    /// </summary>
    public static class SerializationToFile {
      public static void saveToFile<A>(ICachedBlob<Option<A>> cachedBlob, A obj) {
        if (Log.d.isInfo()) Log.d.info($"{nameof(saveToFile)}({nameof(cachedBlob)} = {cachedBlob}, {nameof(obj)} = {obj})");
        // The object is stored wrapped in Some, so a successful read returns Some of it.
        var ret = cachedBlob.store(obj.some());
        if (ret.isError) {
          Log.d.error($"Exception in {nameof(saveToFile)}", ret.__unsafeException);
        }
      }

      public static void deleteFile<A>(ICachedBlob<Option<A>> cachedBlob) {
        var ret = cachedBlob.clear();
        if (ret.isError) {
          Log.d.error($"Exception in {nameof(deleteFile)}", ret.__unsafeException);
        }
      }

      /// <summary>
      /// Collapses the nested results. The outcome is None when the blob yields nothing, when the
      /// read fails (that failure is logged), or when the stored value is itself None.
      /// </summary>
      public static Option<A> readFromFile<A>(ICachedBlob<Option<A>> cachedBlob) =>
        cachedBlob.read()
          .flatMap(t => t.getOrLog("Error in readFromFile").flatten());
    }

    /// <summary>
    /// The constructor is private. Code outside the struct creates tokens through
    /// createTokenAndroid, which rejects empty fields, or through serializedRW, which does not
    /// check them.
    /// </summary>
    public struct AndroidSubscriptionToken : IEquatable<AndroidSubscriptionToken> {
      public readonly string appSku;
      public readonly string purchaseSku;
      public readonly string purchaseToken;

      AndroidSubscriptionToken(string appSku, string purchaseSku, string purchaseToken) {
        this.appSku = appSku;
        this.purchaseSku = purchaseSku;
        this.purchaseToken = purchaseToken;
      }

      /// <summary>
      /// Fields are checked in order and only the first failure is reported. For example, with
      /// appSku and purchaseToken both empty the Left is "appSku can't be empty". Both return types
      /// convert implicitly to Either.
      /// </summary>
      public static Either<string, AndroidSubscriptionToken> createTokenAndroid(
        string appSku,
        string purchaseSku,
        string purchaseToken
      ) {
        string Eyy(string name) => $"{name} can't be empty";

        if (appSku.isNullOrEmpty()) return Eyy(nameof(appSku));
        if (purchaseSku.isNullOrEmpty()) return Eyy(nameof(purchaseSku));
        if (purchaseToken.isNullOrEmpty()) return Eyy(nameof(purchaseToken));

        return new AndroidSubscriptionToken(appSku, purchaseSku, purchaseToken);
      }

      public override string ToString() =>
        "AndroidSubscriptionToken(appSku: " + appSku + ", purchaseSku: " + purchaseSku +
        ", purchaseToken: " + purchaseToken + ")";

      /// <summary>
      /// The multiplication binds tighter than ^, so each step is (hash * 397) ^ fieldHash, and a
      /// null field contributes 0. Overflow wraps in C#'s default unchecked context.
      /// </summary>
      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ (appSku?.GetHashCode() ?? 0);
        hash = hash * 397 ^ (purchaseSku?.GetHashCode() ?? 0);
        hash = hash * 397 ^ (purchaseToken?.GetHashCode() ?? 0);
        return hash;
      }

      /// <summary>
      /// Ordinal, case-sensitive string comparison; two null fields count as equal.
      /// </summary>
      public bool Equals(AndroidSubscriptionToken other) =>
        string.Equals(appSku, other.appSku)
        && string.Equals(purchaseSku, other.purchaseSku)
        && string.Equals(purchaseToken, other.purchaseToken);

      public override bool Equals(object obj) =>
        obj is AndroidSubscriptionToken token && Equals(token);

      public static bool operator ==(AndroidSubscriptionToken left, AndroidSubscriptionToken right) => left.Equals(right);
      public static bool operator !=(AndroidSubscriptionToken left, AndroidSubscriptionToken right) => !left.Equals(right);

      /// <summary>
      /// Writes and reads the three strings in the order appSku, purchaseSku, purchaseToken.
      /// Changing that order would misread previously stored tokens.
      /// </summary>
      public static readonly ISerializedRW<AndroidSubscriptionToken> serializedRW =
        SerializedRW.and(
          SerializedRW.str,
          SerializedRW.str,
          SerializedRW.str,
          (appSku, purchaseSku, purchaseToken) => new AndroidSubscriptionToken(appSku, purchaseSku, purchaseToken),
          token => token.appSku,
          token => token.purchaseSku,
          token => token.purchaseToken
        );
    }

    /* SHARED SUBSCRIPTION STUFF */

    public struct AndroidSharedSubscriptionData : IEquatable<AndroidSharedSubscriptionData> {
      // Actual data saved
      /// <summary>
      /// hashed by <see cref="hashEmail"/>.
      /// </summary>
      readonly ImmutableArray<string> emailHashes;
      /// <summary>
      /// The only public field. Email hashes and the integrity hash stay private and are reached
      /// through containsAnyEmail and readData.
      /// </summary>
      public readonly DateTime expirationDate;
      readonly string dataHash;

      AndroidSharedSubscriptionData(ImmutableArray<string> emailHashes, DateTime expirationDate, string dataHash) {
        this.emailHashes = emailHashes;
        this.expirationDate = expirationDate;
        this.dataHash = dataHash;
      }

      /// <summary>
      /// Raw emails are never kept: each one is hashed first, and dataHash is then computed over
      /// those hashes together with the date.
      /// </summary>
      public static AndroidSharedSubscriptionData fromRawEmails(ImmutableArray<string> emails, DateTime expirationDate) {
        var emailHashes = emails.map(hashEmail);
        return new AndroidSharedSubscriptionData(
          emailHashes, expirationDate, calculateHash(emailHashes, expirationDate)
        );
      }

      static string hashEmail(string email) => CryptoHash.calculate(email, CryptoHash.Kind.Sha256).asString(); 

      /// <summary>
      /// Hashes each given email and checks it against the stored hashes. An empty input array
      /// returns false.
      /// </summary>
      public bool containsAnyEmail(ImmutableArray<string> emails) {
        var emailHashes = this.emailHashes;
        return emails.Any(email => emailHashes.Contains(hashEmail(email)));
      }

      /// <summary>
      /// Tells that this data was not sourced from somewhere incorrectly.
      /// </summary>
      bool isValid() => calculateHash(emailHashes, expirationDate) == dataHash;

      /// <summary>
      /// Byte layout used only as input to calculateHash. Changing it changes every computed hash,
      /// so readData would then reject all previously saved data.
      /// </summary>
      static readonly ISerializedRW<Tpl<ImmutableArray<string>, DateTime>> serializedRWForHash =
        SerializedRW.tpl(SerializedRW.immutableArray(SerializedRW.str), SerializedRW.dateTime);

      /// <summary>
      /// SHA-256 over the serialized (emailHashes, expirationDate) pair. Any change to either value
      /// yields a different string, which is what isValid compares against dataHash.
      /// </summary>
      static string calculateHash(ImmutableArray<string> emailHashes, DateTime expirationDate) =>
        CryptoHash.calculate(
          serializedRWForHash.serialize(F.t(emailHashes, expirationDate)).toArray(),
          CryptoHash.Kind.Sha256
        ).asString();

      /// <summary>
      /// Data that reads back but whose stored dataHash no longer matches the recomputed one is
      /// dropped, so callers see None just as if nothing were saved.
      /// </summary>
      public static Option<AndroidSharedSubscriptionData> readData(
        ICachedBlob<Option<AndroidSharedSubscriptionData>> cachedBlob
      ) {
        Option<AndroidSharedSubscriptionData> data = SerializationToFile.readFromFile(cachedBlob);
        return data.filter(b => b.isValid());
      }

      public override string ToString() =>
        "AndroidSharedSubscriptionData(emailHashes: [" + GenerationAttributes.Helpers.enumerableToString(emailHashes) +
        "], expirationDate: " + expirationDate + ", dataHash: " + dataHash + ")";

      public override int GetHashCode() {
        var hash = 0;
        hash = hash * 397 ^ emailHashes.GetHashCode();
        hash = hash * 397 ^ expirationDate.GetHashCode();
        hash = hash * 397 ^ (dataHash?.GetHashCode() ?? 0);
        return hash;
      }

      public bool Equals(AndroidSharedSubscriptionData other) =>
        emailHashes.Equals(other.emailHashes)
        && expirationDate.Equals(other.expirationDate)
        && string.Equals(dataHash, other.dataHash);

      public override bool Equals(object obj) =>
        obj is AndroidSharedSubscriptionData data && Equals(data);

      public static bool operator ==(AndroidSharedSubscriptionData left, AndroidSharedSubscriptionData right) => left.Equals(right);
      public static bool operator !=(AndroidSharedSubscriptionData left, AndroidSharedSubscriptionData right) => !left.Equals(right);

      /// <summary>
      /// Persists dataHash alongside the data it covers, so readData can recompute and compare it
      /// after loading.
      /// </summary>
      public static readonly ISerializedRW<AndroidSharedSubscriptionData> serializedRW =
        SerializedRW.and(
          SerializedRW.immutableArray(SerializedRW.str), 
          SerializedRW.dateTime, 
          SerializedRW.str,
          (emailHashes, dateTime, dataHash) => new AndroidSharedSubscriptionData(emailHashes, dateTime, dataHash), 
          data => data.emailHashes, 
          data => data.expirationDate, 
          data => data.dataHash
        );
    }
  }
}
