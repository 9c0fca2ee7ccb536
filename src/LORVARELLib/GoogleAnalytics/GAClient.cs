using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Concurrent.unity_web_request;
using UnityEngine;
using UnityEngine.Networking;

namespace com.beltelor.GoogleAnalytics {
  /// Sends each hit by Google Analytics' measurement protocol (v1): a form POST to `collectUrl`
  /// (https://www.google-analytics.com/collect, or a stand-in), once for every tracking id.
  public class GAClient : IGAClient {
    readonly string collectUrl, clientId, appName, appVersion;
    /// <summary>
    /// Enumerated on every send and by ToString, so a lazy sequence is evaluated again each time.
    /// </summary>
    readonly IEnumerable<string> trackingIds;

    public GAClient(string collectUrl, IEnumerable<string> trackingIds, string clientId, string appName, string appVersion) {
      this.collectUrl = collectUrl;
      this.trackingIds = trackingIds;
      this.clientId = clientId;
      this.appName = appName;
      this.appVersion = appVersion;
    }

    /// <summary>
    /// A null label or other field is skipped by send, so it is not posted at all.
    /// </summary>
    public void Event(GAEvent data) =>
      send("event", data.referrer, F.kv("ec", data.category), F.kv("ea", data.action), F.kv("el", data.label));

    public void AppView(GAAppView data) => send("screenview", data.referrer, F.kv("cd", data.screenName));

    /// <summary>
    /// Price and quantity go through Str.s, so the numbers use invariant culture ("1.99", never
    /// "1,99").
    /// </summary>
    public void Item(GAItem data) => send(
      "item", data.referrer, F.kv("ti", data.transactionId), F.kv("in", data.name), F.kv("ip", Str.s(data.price)),
      F.kv("iq", Str.s(data.quantity)), F.kv("ic", data.sku), F.kv("iv", data.category)
    );

    public void Timing(GATiming data) => send(
      "timing", data.referrer, F.kv("utc", data.category), F.kv("utv", data.variable),
      F.kv("utt", Str.s(data.milliseconds)), F.kv("utl", data.label)
    );

    void send(string hitType, Option<GAReferrer> referrer, params KeyValuePair<string, string>[] fields) {
      // Sends one request per tracking id. An empty sequence sends nothing.
      foreach (var trackingId in trackingIds) {
        var form = new WWWForm();
        form.AddField("v", "1");
        form.AddField("tid", trackingId);
        form.AddField("cid", clientId);
        form.AddField("t", hitType);
        form.AddField("an", appName);
        form.AddField("av", appVersion);
        // Fields with null values are left out rather than sent empty.
        foreach (var kv in fields) if (kv.Value != null) form.AddField(kv.Key, kv.Value);
        // A None referrer adds no fields. Each campaign field is added only when it is Some.
        foreach (var r in referrer) {
          foreach (var v in r.documentReferrer) form.AddField("dr", v);
          foreach (var v in r.campaignName) form.AddField("cn", v);
          foreach (var v in r.campaignSource) form.AddField("cs", v);
          foreach (var v in r.campaignMedium) form.AddField("cm", v);
          foreach (var v in r.campaignKeyword) form.AddField("ck", v);
          foreach (var v in r.campaignContent) form.AddField("cc", v);
          foreach (var v in r.campaignId) form.AddField("ci", v);
        }
        var request = UnityWebRequest.Post(collectUrl, form);
        // The response is ignored. The request is disposed once the future completes.
        request.toFuture(AcceptedResponseCodes._20X, _ => F.unit).onComplete(_ => request.Dispose());
      }
    }

    public override string ToString() => $"{nameof(GAClient)}({collectUrl}, [{string.Join(", ", trackingIds)}], {clientId})";
  }
}
