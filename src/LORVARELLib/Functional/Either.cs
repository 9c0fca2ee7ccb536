/*
 * Holds either a Left or a Right value, with isRight telling which field is set and the other left
 * at its default. Right is the side that map, flatMap and toOption work on, while a Left passes
 * through them unchanged, so a chain of steps stops at its first Left. Values come out through
 * fold, Option accessors, out-parameter tests or throwing accessors.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public struct Either<A, B> : IEquatable<Either<A, B>> {
    readonly A _leftValue;
    readonly B _rightValue;
    /// <summary>
    /// A default-initialized Either has isRight false, so it reads as Left holding default(A).
    /// </summary>
    public readonly bool isRight;

    public Either(A value) {
      _leftValue = value;
      _rightValue = default(B);
      isRight = false;
    }

    public Either(B value) {
      _leftValue = default(A);
      _rightValue = value;
      isRight = true;
    }

    /// <summary>
    /// These bind to the A or B constructor inside the generic type, so they still work when A and
    /// B are the same type, where new Either with a value or the implicit conversions would be
    /// ambiguous.
    /// </summary>
    public static Either<A, B> Left(A value) => new Either<A, B>(value);
    public static Either<A, B> Right(B value) => new Either<A, B>(value);

    public bool isLeft => !isRight;
    public Option<A> leftValue => isLeft ? new Option<A>(_leftValue) : Option<A>.None;
    public Option<B> rightValue => isRight ? new Option<B>(_rightValue) : Option<B>.None;
    /// <summary>
    /// No side check: on a Right this is default(A), and the getter below likewise gives default(B)
    /// on a Left.
    /// </summary>
    public A __unsafeGetLeft => _leftValue;
    public B __unsafeGetRight => _rightValue;

    /// <summary>
    /// Always writes the left field, default(A) on a Right; the returned bool says whether a holds
    /// a real value.
    /// </summary>
    public bool leftValueOut(out A a) {
      a = _leftValue;
      return isLeft;
    }

    public bool rightValueOut(out B b) {
      b = _rightValue;
      return isRight;
    }

    public B rightOrThrow { get {
      if (isRight) return _rightValue;
      throw new InvalidOperationException($"Either#rightOrThrow: was Left({_leftValue})");
    } }

    public A leftOrThrow { get {
      if (isLeft) return _leftValue;
      throw new InvalidOperationException($"Either#leftOrThrow: was Right({_rightValue})");
    } }

    public C fold<C>(Fn<A, C> onLeft, Fn<B, C> onRight) => isLeft ? onLeft(_leftValue) : onRight(_rightValue);

    public void voidFold(Act<A> onLeft, Act<B> onRight) {
      if (isLeft) onLeft(_leftValue); else onRight(_rightValue);
    }

    /// <summary>
    /// Maps whichever side is set, so both sides can change type at once.
    /// </summary>
    public Either<C, D> map<C, D>(Fn<A, C> onLeft, Fn<B, D> onRight) =>
      isLeft ? Either<C, D>.Left(onLeft(_leftValue)) : Either<C, D>.Right(onRight(_rightValue));
    public Either<A, C> map<C>(Fn<B, C> f) => isLeft ? Either<A, C>.Left(_leftValue) : Either<A, C>.Right(f(_rightValue));
    public Either<A, C> mapRight<C>(Fn<B, C> f) => map(f);
    public Either<C, B> mapLeft<C>(Fn<A, C> f) => isLeft ? Either<C, B>.Left(f(_leftValue)) : Either<C, B>.Right(_rightValue);
    public Either<A, C> flatMap<C>(Fn<B, Either<A, C>> f) => isLeft ? Either<A, C>.Left(_leftValue) : f(_rightValue);
    public Either<A, C> flatMapRight<C>(Fn<B, Either<A, C>> f) => flatMap(f);
    public Option<B> toOption => rightValue;

    public static implicit operator Either<A, B>(A left) => new Either<A, B>(left);
    public static implicit operator Either<A, B>(B right) => new Either<A, B>(right);

    /// <summary>
    /// Compares only the set side's value; the unused field is ignored.
    /// </summary>
    public bool Equals(Either<A, B> other) =>
      isRight == other.isRight && (isLeft
        ? EqualityComparer<A>.Default.Equals(_leftValue, other._leftValue)
        : EqualityComparer<B>.Default.Equals(_rightValue, other._rightValue));
    public override bool Equals(object obj) => obj is Either<A, B> && Equals((Either<A, B>) obj);
    /// <summary>
    /// The Right hash is multiplied by 397 so Left and Right of one value usually differ: for
    /// Either&lt;int, int&gt;, Left(2) hashes to 2 and Right(2) to 794.
    /// </summary>
    public override int GetHashCode() => isLeft
      ? EqualityComparer<A>.Default.GetHashCode(_leftValue) : EqualityComparer<B>.Default.GetHashCode(_rightValue) * 397;
    public static bool operator ==(Either<A, B> a, Either<A, B> b) => a.Equals(b);
    public static bool operator !=(Either<A, B> a, Either<A, B> b) => !a.Equals(b);
    public override string ToString() => isLeft ? $"Left({_leftValue})" : $"Right({_rightValue})";
  }
}
