using System.Collections;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// Iterated in a coroutine that yields between steps: each step tells how much of `duration` (in `timeScale`
  /// time, counted from the start of the iteration) has passed, from 0 up to, but not including, 1.
  public class CoroutineInterval : IEnumerable<CoroutineInterval.Progress> {
    public struct Progress {
      /// 0 to 1.
      public readonly float value;
      public Progress(float value) { this.value = value; }
    }

    readonly Duration duration;
    readonly TimeScale timeScale;

    public CoroutineInterval(Duration duration, TimeScale timeScale = TimeScale.Unity) {
      this.duration = duration;
      this.timeScale = timeScale;
    }

    public IEnumerator<Progress> GetEnumerator() {
      var start = timeScale.now();
      float passed;
      while ((passed = timeScale.now() - start) < duration.seconds) yield return new Progress(passed / duration.seconds);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
