/*
 * Analytics event that carries a CrunchyData payload.
 */
using System.Collections.Immutable;

namespace com.beltelor.LORVARELGame.Analytics {
  public interface ICrunchyEvent : IAnalyticsEvent {
    CrunchyData crunchy { get; }
  }
}
