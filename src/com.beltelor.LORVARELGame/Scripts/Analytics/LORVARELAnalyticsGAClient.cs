/*
 * Wraps a GA client so that on Android every call goes through a client that carries the install
 * referrer as its default referrer. On other platforms, calls reach the given client unchanged.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsGAClient : IGAClient {
    /// <summary>
    /// Computed once when the class initialises. It is empty off Android or when no install
    /// referrer is available.
    /// </summary>
    public static readonly Option<GAReferrer> referrer =
      (Application.platform == RuntimePlatform.Android).opt(F.unit)
        // get url from android sdk, add the default referrer to all the events
        .flatMap(_ => AndroidActivity.installReferrer)
        .map(GAReferrer.fromQueryString);

    [NotNull] protected IGAClient client { get; }

    public LORVARELAnalyticsGAClient(IGAClient client) {
      // The parameter is replaced with the wrapped client before it is stored.
      foreach (var r in referrer) {
        if (Log.d.isDebug()) Log.d.debug($"Wrapping analytics into default referrer: {r}");
        client = client.withDefaultReferrer(r);
      }

      this.client = client;
    }

    public void Event(GAEvent data) => client.Event(data);
    public void AppView(GAAppView data) => client.AppView(data);
    public void Item(GAItem data) => client.Item(data);
    public void Timing(GATiming data) => client.Timing(data);
  }
}
