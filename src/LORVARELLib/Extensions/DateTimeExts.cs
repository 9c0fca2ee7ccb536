using System;

namespace com.beltelor.LORVARELLib.Extensions {
  /// <summary>
  /// secondsFromNow truncates toward zero, so 1.9 s ago gives 1. A Kind of Unspecified is read as
  /// local time.
  /// </summary>
  public static class DateTimeExts {
    /// The UTC time `milliseconds` after the Unix epoch.
    public static DateTime fromUnixTimestampInMilliseconds(this long milliseconds) =>
      DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;

    /// Whole seconds from `time` until now (positive for a time in the past).
    public static long secondsFromNow(this DateTime time) => (long) (DateTime.UtcNow - time.ToUniversalTime()).TotalSeconds;
  }
}
