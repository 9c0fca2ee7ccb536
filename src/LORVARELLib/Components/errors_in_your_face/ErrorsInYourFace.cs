using System.Collections.Generic;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELLib.Components.errors_in_your_face {
  /// Keeps the errors that are logged where a developer sees them on the device (the most recent ones, while enabled).
  public static class ErrorsInYourFace {
    public class Init {
      readonly int maxEntries;
      readonly LinkedList<string> _entries = new LinkedList<string>();
      public bool enabled { get; set; }

      public Init(int maxEntries) {
        this.maxEntries = maxEntries;
        ((LogBase) Log.@default).logged += (level, entry) => {
          if (!enabled || level > Log.Level.WARN) return;
          _entries.AddLast($"[{level}] {entry.message}");
          while (_entries.Count > this.maxEntries) _entries.RemoveFirst();
        };
      }

      public IEnumerable<string> entries => _entries;
    }
  }
}
