/*
 * Lifts map and flatMap through a Future holding an Either or Option, so callers transform the
 * inner Right or Some value without unwrapping the future; Left and None pass through.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.LORVARELLib.Functional {
  /// Maps the value inside the Either/Option inside a future.
  public static class MonadTransformers {
    public static Future<Either<A, C>> mapT<A, B, C>(this Future<Either<A, B>> f, Fn<B, C> mapper) =>
      f.map(e => e.map(mapper));

    public static Future<Option<B>> mapT<A, B>(this Future<Option<A>> f, Fn<A, B> mapper) =>
      f.map(o => o.map(mapper));

    public static Future<Either<A, C>> flatMapT<A, B, C>(this Future<Either<A, B>> f, Fn<B, Either<A, C>> mapper) =>
      f.map(e => e.flatMap(mapper));

    /// <summary>
    /// A Left becomes an already-completed future and mapper is not called.
    /// </summary>
    public static Future<Either<A, C>> flatMapT<A, B, C>(this Future<Either<A, B>> f, Fn<B, Future<Either<A, C>>> mapper) =>
      f.flatMap(e => e.fold(a => Future.successful(Either<A, C>.Left(a)), mapper));
  }
}
