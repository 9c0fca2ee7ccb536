using System;
namespace com.beltelor.LORVARELLib.Functional {
  public static class EitherExts {
    public static B getOrElse<A, B>(this Either<A, B> e, B orElse) => e.isRight ? e.__unsafeGetRight : orElse;

    public static Either<A, B> flatten<A, B>(this Either<A, Either<A, B>> e) =>
      e.isLeft ? Either<A, B>.Left(e.__unsafeGetLeft) : e.__unsafeGetRight;

    /// `a.left().r<B>()`: Left(a) as an Either of the given right type.
    public static LeftEitherBuilder<A> left<A>(this A a) => new LeftEitherBuilder<A>(a);
    /// `b.right().l<A>()`: Right(b) as an Either of the given left type.
    public static RightEitherBuilder<B> right<B>(this B b) => new RightEitherBuilder<B>(b);

    // LINQ query syntax over the right side.
    public static Either<A, C> Select<A, B, C>(this Either<A, B> e, Fn<B, C> f) => e.map(f);
    public static Either<A, D> SelectMany<A, B, C, D>(this Either<A, B> e, Fn<B, Either<A, C>> f, Fn<B, C, D> select) =>
      e.flatMap(b => f(b).map(c => select(b, c)));
  }

  public struct LeftEitherBuilder<A> {
    public readonly A leftValue;
    public LeftEitherBuilder(A leftValue) { this.leftValue = leftValue; }
    public Either<A, B> r<B>() => Either<A, B>.Left(leftValue);
  }

  public struct RightEitherBuilder<B> {
    public readonly B rightValue;
    public RightEitherBuilder(B rightValue) { this.rightValue = rightValue; }
    public Either<A, B> l<A>() => Either<A, B>.Right(rightValue);
  }
}
