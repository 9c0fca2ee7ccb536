/*
 * Holds exactly one of three values of possibly different types, with whichOne marking which field
 * is set and the other two left at their defaults. Values are read through Option accessors, fold
 * or voidFold, and equality looks at the chosen value only.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public struct OneOf<A, B, C> : IEquatable<OneOf<A, B, C>> {
    public enum Choice : byte { A, B, C }

    readonly A _aValue;
    readonly B _bValue;
    readonly C _cValue;
    /// <summary>
    /// Choice.A is 0, so a default OneOf reads as A holding default(A).
    /// </summary>
    public readonly Choice whichOne;

    /// <summary>
    /// : this() zeroes every field first, since each constructor sets only one value field.
    /// </summary>
    public OneOf(A a) : this() { _aValue = a; whichOne = Choice.A; }
    public OneOf(B b) : this() { _bValue = b; whichOne = Choice.B; }
    public OneOf(C c) : this() { _cValue = c; whichOne = Choice.C; }

    public bool isA => whichOne == Choice.A;
    public bool isB => whichOne == Choice.B;
    public bool isC => whichOne == Choice.C;
    public Option<A> aValue => isA ? new Option<A>(_aValue) : Option<A>.None;
    public Option<B> bValue => isB ? new Option<B>(_bValue) : Option<B>.None;
    public Option<C> cValue => isC ? new Option<C>(_cValue) : Option<C>.None;

    /// <summary>
    /// Any choice other than A or B goes to onC.
    /// </summary>
    public R fold<R>(Fn<A, R> onA, Fn<B, R> onB, Fn<C, R> onC) =>
      isA ? onA(_aValue) : isB ? onB(_bValue) : onC(_cValue);

    public void voidFold(Act<A> onA, Act<B> onB, Act<C> onC) {
      if (isA) onA(_aValue); else if (isB) onB(_bValue); else onC(_cValue);
    }

    public static implicit operator OneOf<A, B, C>(A a) => new OneOf<A, B, C>(a);
    public static implicit operator OneOf<A, B, C>(B b) => new OneOf<A, B, C>(b);
    public static implicit operator OneOf<A, B, C>(C c) => new OneOf<A, B, C>(c);

    public bool Equals(OneOf<A, B, C> other) =>
      whichOne == other.whichOne && (
        isA ? EqualityComparer<A>.Default.Equals(_aValue, other._aValue) :
        isB ? EqualityComparer<B>.Default.Equals(_bValue, other._bValue) :
        EqualityComparer<C>.Default.Equals(_cValue, other._cValue)
      );
    public override bool Equals(object obj) => obj is OneOf<A, B, C> && Equals((OneOf<A, B, C>) obj);
    /// <summary>
    /// The hash ignores the choice: for OneOf&lt;int, string, bool&gt;, A(1) and C(true) both hash
    /// to 1 yet are unequal.
    /// </summary>
    public override int GetHashCode() => fold(a => EqualityComparer<A>.Default.GetHashCode(a),
      b => EqualityComparer<B>.Default.GetHashCode(b), c => EqualityComparer<C>.Default.GetHashCode(c));
    public static bool operator ==(OneOf<A, B, C> a, OneOf<A, B, C> b) => a.Equals(b);
    public static bool operator !=(OneOf<A, B, C> a, OneOf<A, B, C> b) => !a.Equals(b);
    public override string ToString() => fold(a => $"OneOf.A({a})", b => $"OneOf.B({b})", c => $"OneOf.C({c})");
  }
}
