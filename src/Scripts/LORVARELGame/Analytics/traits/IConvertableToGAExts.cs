/*
 * Sends an event to a Google Analytics client by testing it against each of five GA conversion
 * interfaces in turn and submitting every match. An object implementing several interfaces
 * therefore sends several hits, and one implementing none sends nothing.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public static class IConvertableToGAExts {
    public static void submit(this IConvertableToGA convertable, IGAClient client) {
      foreach (var event_ in F.opt(convertable as IConvertableToGAEvent))
        client.Event(event_.toGA());
      foreach (var events in F.opt(convertable as IConvertableToGAEvents)) foreach (var event_ in events.toGA())
        client.Event(event_);
      foreach (var appView in F.opt(convertable as IConvertableToGAAppView))
        client.AppView(appView.toGA());
      foreach (var timing in F.opt(convertable as IConvertableToGATiming))
        client.Timing(timing.toGA());
      foreach (var timings in F.opt(convertable as IConvertableToGATimings)) foreach (var timing in timings.toGA())
        client.Timing(timing);
    }
  }
}
