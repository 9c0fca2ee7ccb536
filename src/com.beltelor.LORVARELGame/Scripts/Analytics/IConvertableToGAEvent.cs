using com.beltelor.GoogleAnalytics;

namespace com.beltelor.LORVARELGame.Analytics {
  /** To send events to GA */
  public interface IConvertableToGAEvent : IConvertableToGA, INamedAnalyticsEvent {
    /// <summary>
    /// One GA event per analytics event; IConvertableToGAEvents yields several.
    /// </summary>
    GAEvent toGA();
  }
}
