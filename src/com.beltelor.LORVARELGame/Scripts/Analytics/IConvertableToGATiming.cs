/*
 * Named analytics event that converts to one GATiming via toGA.
 */
using com.beltelor.GoogleAnalytics;

namespace com.beltelor.LORVARELGame.Analytics {
  public interface IConvertableToGATiming : IConvertableToGA, INamedAnalyticsEvent {
    GATiming toGA();
  }
}
