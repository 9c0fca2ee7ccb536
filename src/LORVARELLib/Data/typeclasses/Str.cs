using System;
using System.Globalization;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELLib.Data.typeclasses {
  /// Turns a value into a string for humans or servers (the Show typeclass).
  public interface Str<in A> {
    /// <summary>
    /// Contravariant in A: a Str&lt;object&gt; can be passed where a Str&lt;string&gt; is wanted.
    /// </summary>
    string asString(A a);
  }

  /// A value that knows its own string form.
  public interface IStr {
    string asString();
  }

  public static class Str {
    /// <summary>
    /// Wraps a plain function as a Str&lt;A&gt;.
    /// </summary>
    public class LambdaStr<A> : Str<A> {
      readonly Fn<A, string> f;
      public LambdaStr(Fn<A, string> f) { this.f = f; }
      public string asString(A a) => f(a);
    }

    public static string s(string v) => v;
    /// <summary>
    /// Lowercase "true"/"false", unlike bool.ToString(), which gives "True"/"False".
    /// </summary>
    public static string s(bool v) => v ? "true" : "false";
    /// <summary>
    /// Invariant culture gives the same text on every device. For example, 1.5f becomes "1.5" even
    /// under a locale that writes "1,5".
    /// </summary>
    public static string s(int v) => v.ToString(CultureInfo.InvariantCulture);
    public static string s(uint v) => v.ToString(CultureInfo.InvariantCulture);
    public static string s(long v) => v.ToString(CultureInfo.InvariantCulture);
    public static string s(ulong v) => v.ToString(CultureInfo.InvariantCulture);
    public static string s(float v) => v.ToString(CultureInfo.InvariantCulture);
    public static string s(double v) => v.ToString(CultureInfo.InvariantCulture);
    public static string s(IStr v) => v.asString();
    /// For `IStr` values that also convert to string (e.g. `Url`).
    public static string s<A>(A v) where A : IStr => v.asString();
    public static string s<A>(A a, Str<A> str) => str.asString(a);
  }

  public static class StrExts {
    public static string s(this string v) => v;
    public static string s(this bool v) => Str.s(v);
    public static string s(this int v) => Str.s(v);
    public static string s(this uint v) => Str.s(v);
    public static string s(this long v) => Str.s(v);
    public static string s(this ulong v) => Str.s(v);
    public static string s(this float v) => Str.s(v);
    public static string s(this double v) => Str.s(v);
    /// <summary>
    /// The IStr constraint lets a struct that implements IStr be called without boxing.
    /// </summary>
    public static string s<A>(this A v) where A : IStr => v.asString();
    public static string s<A>(this A a, Str<A> str) => str.asString(a);
  }
}
