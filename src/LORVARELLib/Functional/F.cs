using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public static class F {
    public static Unit unit => Unit._;

    public static Option<A> opt<A>(A value) where A : class => value == null ? Option<A>.None : new Option<A>(value);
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
    public static A[] emptyArray<A>() => EmptyArray<A>._;


    class EmptyDisposable : IDisposable { public void Dispose() {} }
    static class EmptyArray<A> { public static readonly A[] _ = new A[0]; }
  }
}
