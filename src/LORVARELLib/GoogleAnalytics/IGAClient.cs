/*
 * Defines the sink for the four hit kinds, plus a wrapper that fills a default referrer into hits
 * sent without one before it passes them to the wrapped client.
 */
namespace com.beltelor.GoogleAnalytics {
  public interface IGAClient {
    void Event(GAEvent data);
    void AppView(GAAppView data);
    void Item(GAItem data);
    void Timing(GATiming data);
  }

  public static class IGAClientExts {
    /// Hits without a referrer of their own are sent with `referrer`.
    public static IGAClient withDefaultReferrer(this IGAClient client, GAReferrer referrer) =>
      new DefaultReferrerGAClient(client, referrer);

    class DefaultReferrerGAClient : IGAClient {
      readonly IGAClient backing;
      readonly GAReferrer referrer;

      public DefaultReferrerGAClient(IGAClient backing, GAReferrer referrer) {
        this.backing = backing;
        this.referrer = referrer;
      }

      /// <summary>
      /// A hit that already carries a referrer goes on unchanged; only a hit whose referrer is None
      /// gets the default, through a copy.
      /// </summary>
      public void Event(GAEvent data) => backing.Event(data.referrer.isSome ? data : data.withReferrer(referrer));
      public void AppView(GAAppView data) => backing.AppView(data.referrer.isSome ? data : data.withReferrer(referrer));
      public void Item(GAItem data) => backing.Item(data.referrer.isSome ? data : data.withReferrer(referrer));
      public void Timing(GATiming data) => backing.Timing(data.referrer.isSome ? data : data.withReferrer(referrer));

      public override string ToString() => $"{backing} with default {referrer}";
    }
  }
}
