/*
 * Named analytics event that converts to a sequence of GATiming values.
 */
using System.Collections.Generic;
using com.beltelor.GoogleAnalytics;

namespace com.beltelor.LORVARELGame.Analytics {
  public interface IConvertableToGATimings : IConvertableToGA, INamedAnalyticsEvent {
    IEnumerable<GATiming> toGA();
  }
}
