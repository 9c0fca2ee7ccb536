/*
 * Named analytics event that converts to one GAAppView via toGA.
 */
using com.beltelor.GoogleAnalytics;

namespace com.beltelor.LORVARELGame.Analytics {
  public interface IConvertableToGAAppView : IConvertableToGA, INamedAnalyticsEvent {
    GAAppView toGA();
  }
}
