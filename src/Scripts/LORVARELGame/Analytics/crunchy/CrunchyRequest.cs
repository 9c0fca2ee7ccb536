/*
 * Builds and sends an HTTP POST to the crunchy collector. build turns CrunchyParams and
 * CrunchyData into a URL of the form collector/evt/type?query, appends shared identifying query
 * parameters, and hashes the query into an auth key. send then posts the data's post params
 * through Unity's WWW, carrying that key in a header.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Net;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Analytics {
  public struct CrunchyRequest {
    public readonly Url url;
    public readonly CryptoHash authKey;
    public readonly ImmutableArray<KeyValuePair<string, string>> postData;

    public CrunchyRequest(
      Url url, CryptoHash authKey,
      ImmutableArray<KeyValuePair<string, string>> postData
    ) {
      this.url = url;
      this.authKey = authKey;
      this.postData = postData;
    }

    public override string ToString() => 
        "{0}[".F(GetType().Name) 
      + "{0}, ".F(url)
      + "{0}: {1}, ".F(nameof(authKey), authKey)
      + "{0}: {1}".F(nameof(postData), postData.mkStringEnum(", ", "[", "]"))
      + "]";

    public WWW send() {
      var form = new WWWForm();
      // The form always carries this one field, so its body is non-empty even when postData is.
      form.AddField("PO", "ST");
      foreach (var kv in postData) form.AddField(kv.Key, kv.Value);

      // Starts from the form's own headers, such as its content type, and adds the auth key on
      // top.
      var headers = form.headers;
      headers["X-Crunchy-Auth"] = Str.s(authKey);
      return new WWW(Str.s(url), form.data, headers);
    }

    public static CrunchyRequest build(CrunchyParams p, CrunchyData data) {
      // Data-specific params come first and the shared ones follow in the order of the calls
      // below. That order also fixes the hashed string.
      var qs = QueryString.build(data.queryParams);

      qs.append("crunchy_ver", Str.s(p.version));
      qs.append("app", p.appName);
      qs.append("user-id", p.userId);
      foreach (var g in p.gameVariantName) qs.append("game-variant", g);
      foreach (var c in p.deviceCountryCode) qs.append("device-country", c);
      // Added only when the experiment value is available and holds a name; otherwise the
      // parameter is omitted.
      foreach (var e in p.experimentName.value.flatten()) qs.append("ab-test-name", e);

      var screenInfo = p.getCurrentScreenInfo();
      qs.append("screen-name", screenInfo.name);
      // Each additional screen-data item becomes its own repeated screen-data parameter.
      foreach (var screenData in screenInfo.additionalData)
        qs.append("screen-data", screenData);

      var query = qs.queryString;
      var url = p.collectorUrl / "evt/{0}?{1}".F(Str.s(data.type), Str.s(query));
      // The hash input is version, full query and app name, joined by semicolons and
      // base64-encoded. Any change to the query therefore changes the auth key.
      var authKey = CryptoHash.calculate(
        "{0};{1};salt={2}".F(Str.s(p.version), Str.s(query), Str.s(p.appName)).toBase64()
      );

      return new CrunchyRequest(url, authKey, data.postParams);
    }
  }
}
