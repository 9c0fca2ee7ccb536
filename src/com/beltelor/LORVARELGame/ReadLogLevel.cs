/*
 * Keeps an optional log level in a player preference, lets the debug console show, clear or set
 * it, and applies it to a logger through readLogLevel. The console commands are added each time
 * the console is shown.
 */
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.LORVARELGame {
  public static class ReadLogLevel {
    /// <summary>
    /// Defaults to none, and a stored value that fails to deserialize also yields that default.
    /// </summary>
    public static readonly PrefVal<Option<Log.Level>> level =
      PrefVal.player.custom(
        "ReadLogLevel_level_v3", F.none<Log.Level>(),
        Log.Level_.optRw,
        PrefVal.OnDeserializeFailure.ReturnDefault
      );

    static ReadLogLevel() {
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor(nameof(ReadLogLevel));
        r.register("current", () => level.value);
        r.register("clear", () => level.value = Option<Log.Level>.None);
        foreach (var l in EnumUtils.GetValues<Log.Level>())
          r.register($"set {l}", () => level.value = l.some());
      };
    }

    public static void readLogLevel(this ILog log) {
      // The Option is looped over zero or one time, so with none the logger keeps its current
      // level.
      foreach (var l in level.value) log.level = l;
    }
  }
}
