using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Collection {
  /// A collection that is known to hold at least one element.
  public struct NonEmpty<A> : IEquatable<NonEmpty<A>> {
    public readonly A a;

    internal NonEmpty(A a) { this.a = a; }

    public A value => a;

    public bool Equals(NonEmpty<A> other) => EqualityComparer<A>.Default.Equals(a, other.a);
    public override bool Equals(object obj) => obj is NonEmpty<A> && Equals((NonEmpty<A>) obj);
    public override int GetHashCode() => EqualityComparer<A>.Default.GetHashCode(a);
    public override string ToString() => $"{nameof(NonEmpty<A>)}({a})";
  }

  public static class NonEmpty {
    public static NonEmpty<ImmutableSortedSet<A>> sortedSet<A>(A first, params A[] rest) =>
      new NonEmpty<ImmutableSortedSet<A>>(ImmutableSortedSet.Create(rest).Add(first));

    public static Option<NonEmpty<ImmutableArray<A>>> toNonEmpty<A>(this ImmutableArray<A> c) =>
      c.IsDefaultOrEmpty ? Option<NonEmpty<ImmutableArray<A>>>.None : new NonEmpty<ImmutableArray<A>>(c).some();

    public static Option<NonEmpty<ImmutableList<A>>> toNonEmpty<A>(this ImmutableList<A> c) =>
      c.IsEmpty ? Option<NonEmpty<ImmutableList<A>>>.None : new NonEmpty<ImmutableList<A>>(c).some();
  }
}
