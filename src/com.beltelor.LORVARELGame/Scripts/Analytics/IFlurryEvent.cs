/*
 * Named event whose parameters are plain string-to-string pairs.
 */
using System.Collections.Generic;

namespace com.beltelor.LORVARELGame.Analytics {
  public interface IFlurryEvent : INamedAnalyticsEvent {
    IDictionary<string, string> flurryParams();
  }
}
