using System;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class DateTimeExts {
    /// The UTC time `milliseconds` after the Unix epoch.
    public static DateTime fromUnixTimestampInMilliseconds(this long milliseconds) =>
      DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
  }
}
