using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// `WaitForSecondsRealtime` that can be yielded again and again: each yield waits `seconds` of real time anew.
  public class WaitForSecondsRealtimeReusable : CustomYieldInstruction {
    readonly float seconds;
    float? until;

    public WaitForSecondsRealtimeReusable(float seconds) { this.seconds = seconds; }

    public override bool keepWaiting { get {
      if (until == null) until = Time.realtimeSinceStartup + seconds;
      if (Time.realtimeSinceStartup < until) return true;
      until = null;
      return false;
    } }

    public override void Reset() => until = null;
  }
}
