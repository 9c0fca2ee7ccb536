/*
 * Named analytics event that converts to a sequence of GAEvent values.
 */
using System.Collections.Generic;
using com.beltelor.GoogleAnalytics;

namespace com.beltelor.LORVARELGame.Analytics {
  public interface IConvertableToGAEvents : IConvertableToGA, INamedAnalyticsEvent {
    IEnumerable<GAEvent> toGA();
  }
}
