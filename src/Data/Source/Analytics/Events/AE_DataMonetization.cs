/*
 * Builds an analytics event that pairs a device advertising ID with optional user data. The
 * Android factory returns nothing when ad tracking is limited or no emails are given. Otherwise it
 * packs the ID, its kind and, unless the user opted out, the system user agent and hashed emails.
 * The crunchy property then flattens this into ordered key/value pairs, writing one hashed_emails
 * pair per email, formatted as md5|sha1|sha256 of the trimmed, lower-cased UTF-8 address.
 */
#pragma warning disable 1591
#pragma warning disable 1587
#pragma warning disable 1570

using System;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.android.gms.ads.identifier;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Extensions;
using System.Linq;
using com.beltelor.Cryptography;

namespace com.beltelor.LORVARELGame.Analytics {
  public class AE_DataMonetization : ICrunchyEvent {
    public readonly String id;
    public readonly IdKind idKind;
    public readonly Option<Data> data;

    public AE_DataMonetization(string id, IdKind idKind, Option<Data> data) {
      this.id = id;
      this.idKind = idKind;
      this.data = data;
    }

    /// <summary>
    /// Opting out still yields an event with the ID, but with no data, so the receiver gets only
    /// id, id_kind and opted_out set to the text of true.
    /// </summary>
    public static Option<AE_DataMonetization> createForAndroid(AdvertisingIdClientInfo adInfo, bool optedOut, ImmutableArray<string> emails, Option<string> userAgent) {
      if (
        // Ad tracking must not be limited and there must be at least one email.
        adInfo.limitAdTrackingEnabled || emails.IsEmpty
      ) return Option<AE_DataMonetization>.None;

      return F.some(new AE_DataMonetization(
        id: adInfo.id,
        idKind: IdKind.AAID,
        data: optedOut
          ? Option<Data>.None
          : F.some(new Data(
            userAgent,
            emails.map(HashedEmail.fromEmail)
          ))
      ));
    }

    public enum IdKind : byte {
      IDFA,
      AAID
    }

    public static class IdKind_ {
      /// <summary>
      /// Any other value, such as a byte cast to IdKind that matches neither member, throws instead
      /// of sending an unknown kind.
      /// </summary>
      public static readonly Str<IdKind> str = new Str.LambdaStr<IdKind>(k => {
        switch (k) {
          case IdKind.IDFA: return "idfa";
          // AAID is sent as the text adid, not as its enum name.
          case IdKind.AAID: return "adid";
          default: throw new ArgumentOutOfRangeException(nameof(k), k, null);
        }
      });
    }

    #region Analytics Event contract

    /// <summary>
    /// Pairs are added in a fixed order. system_ua appears only when both data and a user agent
    /// exist. With no data, the email range adds nothing, because asEnum of an empty Option has no
    /// elements.
    /// </summary>
    public CrunchyData crunchy => new CrunchyData(
      "data-monetization",
      CrunchyData.emptyParams,
      CrunchyData.newBuilder()
        .addAnd(F.kv("id", id))
        .addAnd(F.kv("id_kind", Str.s(idKind, IdKind_.str)))
        .addAnd(F.kv("opted_out", data.isNone.s()))

        .addOptAnd(
          data.flatMap(
            data => data.systemUserAgent.map(agent => F.kv("system_ua", agent))
          )
        )
        .addRangeAnd(data.asEnum().SelectMany(_ => _.hashedEmails.map(he => F.kv("hashed_emails", he.s()))))
        .ToImmutable()
    );

    public struct HashedEmail : IStr {
      public readonly CryptoHash md5, sha1, sha256;

      public HashedEmail(CryptoHash md5, CryptoHash sha1, CryptoHash sha256) {
        this.md5 = md5;
        this.sha1 = sha1;
        this.sha256 = sha256;
      }

      public string asString() => $"{md5.s()}|{sha1.s()}|{sha256.s()}";

      public static HashedEmail fromEmail(string email) {
        var bytes = System.Text.Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant());
        return new HashedEmail(
          CryptoHash.calculate(bytes, CryptoHash.Kind.MD5),
          CryptoHash.calculate(bytes, CryptoHash.Kind.SHA1),
          CryptoHash.calculate(bytes, CryptoHash.Kind.SHA256)
        );
      }
    }

    public struct Data {
      public readonly Option<String> systemUserAgent;
      public readonly ImmutableArray<HashedEmail> hashedEmails;

      public Data(Option<string> systemUserAgent, ImmutableArray<HashedEmail> hashedEmails) {
        this.systemUserAgent = systemUserAgent;
        this.hashedEmails = hashedEmails;
      }

    }
    #endregion
  }
}
