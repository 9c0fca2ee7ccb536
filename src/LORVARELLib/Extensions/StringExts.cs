namespace com.beltelor.LORVARELLib.Extensions {
  public static class StringExts {
    public static bool isEmpty(this string s) => s.Length == 0;
    public static bool nonEmpty(this string s) => s.Length != 0;
    public static bool isNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

    /// At most `maxLength` characters. `allowEmpty` says whether the field may be empty: the inspector's help box
    /// (FieldValidations.strHelp) shows that, the string is not changed for it.
    public static string trimTo(this string s, int maxLength, bool allowEmpty = true) =>
      s.Length > maxLength ? s.Substring(0, maxLength) : s;
  }
}
