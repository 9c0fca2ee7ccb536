using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// The future did not complete within `duration`.
  public struct FutureTimeout {
    public readonly Duration duration;
    public FutureTimeout(Duration duration) { this.duration = duration; }
    public override string ToString() => $"{nameof(FutureTimeout)}({duration})";
  }

  public static class FutureExts {
    /// Completes with the value of `f`, or with a timeout once `duration` of `tc` passes first.
    public static Future<Either<FutureTimeout, A>> timeout<A>(
      this Future<A> f, Duration duration, ITimeContext tc = null
    ) {
      if (f.isCompleted) return Future.successful(Either<FutureTimeout, A>.Right(f.value.get));
      var result = Future<Either<FutureTimeout, A>>.async(out var p);
      var timer = tc.orDefault().after(duration, () => p.tryComplete(Either<FutureTimeout, A>.Left(new FutureTimeout(duration))));
      f.onComplete(a => {
        timer.stop();
        p.tryComplete(Either<FutureTimeout, A>.Right(a));
      });
      return result;
    }

    /// Completes when both complete.
    public static Future<C> zip<A, B, C>(this Future<A> fa, Future<B> fb, Fn<A, B, C> mapper) =>
      fa.flatMap(a => fb.map(b => mapper(a, b)));

    public static void onComplete<A, B>(this Future<Either<A, B>> f, Act<A> onLeft, Act<B> onRight) =>
      f.onComplete(e => e.voidFold(onLeft, onRight));

    /// Completes with the value that `collector` gives, or never if it gives none.
    public static Future<B> collect<A, B>(this Future<A> f, Fn<A, Option<B>> collector) {
      var result = Future<B>.async(out var p);
      f.onComplete(a => { foreach (var b in collector(a)) p.complete(b); });
      return result;
    }

    /// Completes with the success value; never completes on an error.
    public static Future<B> dropError<A, B>(this Future<Either<A, B>> f) => f.collect(e => e.rightValue);

    /// Completes with the first success; if every future fails, with `collectErrors` of all the errors, in order.
    public static Future<Either<C, B>> firstOfSuccessfulCollect<A, B, C>(
      this IEnumerable<Future<Either<A, B>>> futures, Fn<IEnumerable<A>, C> collectErrors
    ) {
      var all = futures.ToArray();
      var result = Future<Either<C, B>>.async(out var p);
      var errors = new Option<A>[all.Length];
      var failed = 0;
      for (var i = 0; i < all.Length; i++) {
        var idx = i;
        all[i].onComplete(e => e.voidFold(
          err => {
            errors[idx] = err.some();
            if (++failed == all.Length) p.tryComplete(Either<C, B>.Left(collectErrors(errors.Select(_ => _.get))));
          },
          b => p.tryComplete(Either<C, B>.Right(b))
        ));
      }
      if (all.Length == 0) p.complete(Either<C, B>.Left(collectErrors(Enumerable.Empty<A>())));
      return result;
    }

    /// Completes when the lazy value gets computed.
    public static Future<A> asFuture<A>(this LazyVal<A> lazy) {
      if (lazy.isCompleted) return Future.successful(lazy.value);
      var result = Future<A>.async(out var p);
      lazy.onComplete(p.complete);
      return result;
    }
  }
}
