/*
 * Writes the configured message to the default log at the chosen level, with this component
 * attached as the entry's context.
 */
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class LogMessage : CodeEvent {
    public Log.Level Level = Log.Level.DEBUG;
    public string Message = "";

    public override void onEvent() {
      // The entry is built only when the default logger accepts this level, so disabled levels
      // cost nothing beyond this check.
      if (Log.@default.willLog(Level))
        Log.@default.log(
          Level,
          LogEntry.simple(Message, true,
            default(Option<Backtrace>),
            this
          )
        );
    }
  }
}
