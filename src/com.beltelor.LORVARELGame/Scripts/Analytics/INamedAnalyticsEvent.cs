/*
 * Analytics event that exposes a string event name.
 */
namespace com.beltelor.LORVARELGame.Analytics {
  public interface INamedAnalyticsEvent : IAnalyticsEvent {
    string eventName { get; }
  }
}
