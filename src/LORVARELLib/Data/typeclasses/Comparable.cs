/*
 * Adapts a function returning CompareResult into an IComparer, whose Compare gives the enum's
 * underlying -1, 0 or 1. asCmpRes maps any C#-style int result back onto the enum.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Data.typeclasses {
  public enum CompareResult : sbyte { LT = -1, EQ = 0, GT = 1 }

  public static class CompareResultExts {
    /// The result of a C#-style comparison (negative, zero or positive).
    public static CompareResult asCmpRes(this int result) =>
      result < 0 ? CompareResult.LT : result == 0 ? CompareResult.EQ : CompareResult.GT;
  }

  public static class Comparable {
    public static IComparer<A> lambda<A>(Fn<A, A, CompareResult> compare) => new Lambda<A>(compare);

    class Lambda<A> : IComparer<A> {
      readonly Fn<A, A, CompareResult> compare;
      public Lambda(Fn<A, A, CompareResult> compare) { this.compare = compare; }
      /// <summary>
      /// The sbyte-backed enum casts straight to -1, 0 or 1.
      /// </summary>
      public int Compare(A a, A b) => (int) compare(a, b);
    }
  }
}
