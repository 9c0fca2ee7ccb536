using System;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class AnyExts {
    /// Discards a value that was computed for its side effects.
    public static void forSideEffects<A>(this A a) {}

    /// Applies `f` to the value: `a.mapVal(f)` is `f(a)`.
    public static B mapVal<A, B>(this A a, Fn<A, B> f) => f(a);

    /// Views a value as one of its base types, where inference needs the wider type.
    public static B upcast<A, B>(this A a) where A : B => a;

    /// Runs `f` with the value, then gives the value.
    public static A tap<A>(this A a, System.Act<A> f) {
      f(a);
      return a;
    }
  }
}
