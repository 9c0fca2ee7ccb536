/*
 * Collects small factories and helpers used by the functional types: builders for Option, tuples,
 * key-value pairs and lazy values, shared empty arrays and disposables, a throwing default for
 * exhaustive switches, a reflective default-value test and a combined hash code. FnExts adds
 * function composition.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace com.beltelor.LORVARELLib.Functional {
  public static class F {
    public static Unit unit => Unit._;

    /// <summary>
    /// Only reference types; a null becomes None.
    /// </summary>
    public static Option<A> opt<A>(A value) where A : class => value == null ? Option<A>.None : new Option<A>(value);
    /// <summary>
    /// Unlike opt, wraps null too, giving Some(null).
    /// </summary>
    public static Option<A> some<A>(A value) => new Option<A>(value);
    public static Option<A> none<A>() => Option<A>.None;
    /// None of any type.
    public static OptionNone none_ => new OptionNone();

    public static Tpl<P1, P2> t<P1, P2>(P1 p1, P2 p2) => new Tpl<P1, P2>(p1, p2);
    public static Tpl<P1, P2, P3> t<P1, P2, P3>(P1 p1, P2 p2, P3 p3) => new Tpl<P1, P2, P3>(p1, p2, p3);
    public static KeyValuePair<K, V> kv<K, V>(K key, V value) => new KeyValuePair<K, V>(key, value);

    public static bool and2(bool a, bool b) => a && b;

    public static LazyVal<A> lazy<A>(Fn<A> func) => new LazyValImpl<A>(func);
    public static LazyVal<A> lazyLift<A>(A value) => new StrictLazyVal<A>(value);
    public static readonly IDisposable emptyDisposable = new EmptyDisposable();
    /// <summary>
    /// One zero-length array per element type, created once and shared by every caller.
    /// </summary>
    public static A[] emptyArray<A>() => EmptyArray<A>._;

    /// For the default branch of a switch that covers every value: throws.
    public static A matchErr<A>(string paramName, string value) =>
      throw new ArgumentOutOfRangeException(paramName, value, $"Unknown {paramName} value");

    /// Whether any field of `a` differs from its default, without calling `a`'s own Equals.
    public static bool isNotDefault<A>(A a) {
      // A null reference counts as default.
      if (a == null) return false;
      // Any non-null reference counts as non-default without looking at its fields.
      if (!typeof(A).IsValueType) return true;
      object boxed = a;
      foreach (var field in typeof(A).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
        // Each field's default is a fresh boxed zero value for value types and null otherwise;
        // values are compared with object.Equals, so a nested struct field is compared by its own
        // Equals.
        var fieldDefault = field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null;
        if (!Equals(field.GetValue(boxed), fieldDefault)) return true;
      }
      return false;
    }

    /// <summary>
    /// unchecked lets the products wrap on overflow: intHashCode(1, 2, 3) gives 1, then 397 ^ 2 =
    /// 399, then 158403 ^ 3 = 158400.
    /// </summary>
    public static int intHashCode<A, B, C>(A a, B b, C c) {
      unchecked {
        var hash = EqualityComparer<A>.Default.GetHashCode(a);
        hash = hash * 397 ^ EqualityComparer<B>.Default.GetHashCode(b);
        return hash * 397 ^ EqualityComparer<C>.Default.GetHashCode(c);
      }
    }

    class EmptyDisposable : IDisposable { public void Dispose() {} }
    static class EmptyArray<A> { public static readonly A[] _ = new A[0]; }
  }

  public static class FnExts {
    /// `g` of `f`'s result.
    public static Fn<A, C> andThen<A, B, C>(this Fn<A, B> f, Fn<B, C> g) => a => g(f(a));
  }
}
