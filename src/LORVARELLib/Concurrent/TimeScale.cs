/*
 * Picks the Unity clock each scale reads, so delays can count scaled, unscaled, real or fixed-step
 * seconds; any unlisted value falls back to Time.time.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  public enum TimeScale : byte { Unity = 0, UnscaledTime = 1, Realtime = 2, FixedTime = 3 }

  public static class TimeScaleExts {
    /// Seconds passed in this time scale.
    public static float now(this TimeScale s) {
      switch (s) {
        case TimeScale.UnscaledTime: return Time.unscaledTime;
        case TimeScale.Realtime: return Time.realtimeSinceStartup;
        case TimeScale.FixedTime: return Time.fixedTime;
        default: return Time.time;
      }
    }
  }
}
