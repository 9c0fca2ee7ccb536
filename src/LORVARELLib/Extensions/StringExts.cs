using System;
using System.Text;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class StringExts {
    public static bool isEmpty(this string s) => s.Length == 0;
    public static bool nonEmpty(this string s) => s.Length != 0;
    public static bool isNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

    /// `string.Format` with this string as the format.
    public static string F(this string format, params object[] args) => string.Format(format, args);

    /// At most `length` chars: cut from the start when `trimStart`, else from the end. `allowEmpty` says whether the
    /// field may be empty: the inspector's help box (FieldValidations.strHelp) shows that, the string is not changed for it.
    public static string trimTo(this string s, int length, bool allowEmpty = true, bool trimStart = false) =>
      s.Length <= length ? s : trimStart ? s.Substring(s.Length - length) : s.Substring(0, length);

    /// Base64 of the string's UTF-8 bytes.
    public static string toBase64(this string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
  }
}
