/*
 * Marks a collection as holding at least one element by wrapping it in a struct with an internal
 * constructor. Outside this assembly, the extension methods below are the way to get one, and each
 * gives None for an empty input. The wrapper converts implicitly back to the collection, and its
 * equality and hashing defer to the wrapped collection.
 */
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
    public static implicit operator A(NonEmpty<A> ne) => ne.a;
    public A item => a;

    public bool Equals(NonEmpty<A> other) => EqualityComparer<A>.Default.Equals(a, other.a);
    public override bool Equals(object obj) => obj is NonEmpty<A> && Equals((NonEmpty<A>) obj);
    public override int GetHashCode() => EqualityComparer<A>.Default.GetHashCode(a);
    public override string ToString() => $"{nameof(NonEmpty<A>)}({a})";
  }

  public static class NonEmpty {
    /// <summary>
    /// The first element joins the sorted rest, and repeated values collapse: sortedSet(3, 1, 3)
    /// holds {1, 3}.
    /// </summary>
    public static NonEmpty<ImmutableSortedSet<A>> sortedSet<A>(A first, params A[] rest) =>
      new NonEmpty<ImmutableSortedSet<A>>(ImmutableSortedSet.Create(rest).Add(first));

    /// <summary>
    /// IsDefaultOrEmpty also rejects a default array, which has no storage.
    /// </summary>
    public static Option<NonEmpty<ImmutableArray<A>>> toNonEmpty<A>(this ImmutableArray<A> c) =>
      c.IsDefaultOrEmpty ? Option<NonEmpty<ImmutableArray<A>>>.None : new NonEmpty<ImmutableArray<A>>(c).some();

    public static Option<NonEmpty<ImmutableList<A>>> toNonEmpty<A>(this ImmutableList<A> c) =>
      c.IsEmpty ? Option<NonEmpty<ImmutableList<A>>>.None : new NonEmpty<ImmutableList<A>>(c).some();

    /// A random element; `rng` becomes the next generator.
    public static A random<A>(this NonEmpty<ImmutableArray<A>> ne, ref Data.Rng rng) =>
      ne.a[rng.nextIntInRange(new Data.Range(0, ne.a.Length - 1), out rng)];
  }
}
