using System;
using System.Text;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class StringExts {
    /// `string.Format` with this string as the format.
    public static string F(this string format, params object[] args) => string.Format(format, args);

    /// At most `length` chars: cut from the start when `trimStart`, else from the end.
    public static string trimTo(this string s, int length, bool trimStart = false) =>
      s.Length <= length ? s : trimStart ? s.Substring(s.Length - length) : s.Substring(0, length);

    /// Base64 of the string's UTF-8 bytes.
    public static string toBase64(this string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
  }

  public static class DateTimeExts {
    /// Whole seconds from `time` until now (positive for a time in the past).
    public static long secondsFromNow(this DateTime time) => (long) (DateTime.Now - time).TotalSeconds;
  }
}
