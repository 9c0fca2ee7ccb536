using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public static class OptionOps {
    /// Some of both values when both are Some.
    public static Option<Tpl<A, B>> zip<A, B>(this Option<A> a, Option<B> b) => a.zip(b, F.t);

    public static Option<C> zip<A, B, C>(this Option<A> a, Option<B> b, Fn<A, B, C> mapper) =>
      a.isSome && b.isSome ? mapper(a.__unsafeGetValue, b.__unsafeGetValue).some() : Option<C>.None;

    /// Both values joined with `joiner` when both are Some, else whichever is Some.
    public static Option<A> join<A>(this Option<A> a, Option<A> b, Fn<A, A, A> joiner) =>
      a.isSome ? (b.isSome ? joiner(a.__unsafeGetValue, b.__unsafeGetValue).some() : a) : b;

    public static IEnumerable<A> asEnum<A>(this Option<A> opt) => opt;

    /// The values of the Somes.
    public static IEnumerable<A> flatten<A>(this IEnumerable<Option<A>> opts) {
      foreach (var opt in opts) if (opt.isSome) yield return opt.__unsafeGetValue;
    }

    /// The option when `keep` holds, else None.
    public static Option<A> filter<A>(this Option<A> opt, bool keep) => keep ? opt : Option<A>.None;
  }
}
