/*
 * Defines a session keep-alive event with one singleton per destination: a GA event and a crunchy
 * event, both using session_keep_alive. Private constructors make the static instance the only
 * object of each class.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public abstract class AE_SessionKeepAlive : IAnalyticsEvent {
    public const string EVENT_NAME = "session_keep_alive";
  }

  public class AE_GASessionKeepAlive : AE_SessionKeepAlive, IConvertableToGAEvent {
    public static readonly AE_GASessionKeepAlive instance = new AE_GASessionKeepAlive();
    /// <summary>
    /// Built once and returned by every toGA call.
    /// </summary>
    static readonly GAEvent gaEvent = new GAEvent(EVENT_NAME);

    AE_GASessionKeepAlive() { }
    public string eventName => EVENT_NAME;
    public GAEvent toGA() => gaEvent;
  }

  public class AE_CrunchySessionKeepAlive : AE_SessionKeepAlive, ICrunchyEvent {
    public static readonly AE_CrunchySessionKeepAlive instance = new AE_CrunchySessionKeepAlive();

    AE_CrunchySessionKeepAlive() { }
    /// <summary>
    /// Builds a new CrunchyData on each read, although its contents never change.
    /// </summary>
    public CrunchyData crunchy => new CrunchyData(EVENT_NAME, CrunchyData.emptyParams);
  }
}
