using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Reactive {
  /// An observable that, for each subscriber, subscribes to its sources with `onSubscribe`, under a tracker that
  /// the subscription disposes.
  class AnonObservable<A> : IObservable<A> {
    readonly Act<IDisposableTracker, Act<A>> onSubscribe;

    public AnonObservable(Act<IDisposableTracker, Act<A>> onSubscribe) { this.onSubscribe = onSubscribe; }

    public ISubscription subscribe(IDisposableTracker tracker, Act<A> onEvent) {
      var inner = new DisposableTracker();
      onSubscribe(inner, onEvent);
      var sub = new Subscription(inner.Dispose);
      tracker.track(sub);
      return sub;
    }
  }

  public static class Observable {
    /// An event every frame, from the frame after subscribing.
    public static readonly IObservable<Unit> everyFrame = new AnonObservable<Unit>(
      (tracker, onEvent) => tracker.track(ASync.EveryFrame(() => { onEvent(F.unit); return true; }))
    );

    /// Never has an event.
    public static IObservable<A> empty<A>() => new AnonObservable<A>((tracker, onEvent) => {});
  }

  public static class ObservableOps {
    public static IObservable<B> map<A, B>(this IObservable<A> o, Fn<A, B> f) =>
      new AnonObservable<B>((tracker, onEvent) => o.subscribe(tracker, a => onEvent(f(a))));

    public static IObservable<A> filter<A>(this IObservable<A> o, Fn<A, bool> predicate) =>
      new AnonObservable<A>((tracker, onEvent) => o.subscribe(tracker, a => { if (predicate(a)) onEvent(a); }));

    /// The values that `f` gives for the events, where it gives any.
    public static IObservable<B> collect<A, B>(this IObservable<A> o, Fn<A, Option<B>> f) =>
      new AnonObservable<B>((tracker, onEvent) => o.subscribe(tracker, a => { foreach (var b in f(a)) onEvent(b); }));

    /// The events of both.
    public static IObservable<A> join<A>(this IObservable<A> o, IObservable<A> other) => new[] { o, other }.joinAll();

    /// The events of all the observables.
    public static IObservable<A> joinAll<A>(this IEnumerable<IObservable<A>> observables) =>
      new AnonObservable<A>((tracker, onEvent) => { foreach (var o in observables) o.subscribe(tracker, onEvent); });

    /// An event, then none until `duration` of `tc` has passed.
    public static IObservable<A> onceEvery<A>(this IObservable<A> o, Duration duration, ITimeContext tc = null) =>
      new AnonObservable<A>((tracker, onEvent) => {
        var clock = tc.orDefault();
        var next = Option<Duration>.None;
        o.subscribe(tracker, a => {
          var now = clock.passedSinceStartup;
          if (next.exists(n => now < n)) return;
          next = (now + duration).some();
          onEvent(a);
        });
      });

    /// The events that differ from the one before them.
    public static IObservable<A> changedValues<A>(this IObservable<A> o) =>
      new AnonObservable<A>((tracker, onEvent) => {
        var last = Option<A>.None;
        o.subscribe(tracker, a => {
          if (last.exists(a)) return;
          last = a.some();
          onEvent(a);
        });
      });

    /// Completes with the first event.
    public static Future<A> toFuture<A>(this IObservable<A> o) {
      var f = Future<A>.async(out var p);
      var tracker = new DisposableTracker();
      o.subscribe(tracker, a => {
        if (p.tryComplete(a)) tracker.Dispose();
      });
      if (f.isCompleted) tracker.Dispose();
      return f;
    }

    /// None until the future completes, then its value.
    public static IRxVal<Option<A>> toRxVal<A>(this Future<A> future) {
      var rx = new DerivedRxVal<Option<A>>();
      rx.set(future.value);
      future.onComplete(a => rx.set(a.some()));
      return rx;
    }

    public static IRxVal<B> map<A, B>(this IRxVal<A> rx, Fn<A, B> f) {
      var result = new DerivedRxVal<B>();
      rx.subscribe(NeverDisposeDisposableTracker.instance, a => result.set(f(a)));
      return result;
    }

    public static IRxVal<R> zip<A, B, R>(this IRxVal<A> rx, IRxVal<B> other, Fn<A, B, R> f) {
      var result = new DerivedRxVal<R>();
      Action update = () => result.set(f(rx.value, other.value));
      rx.subscribe(NeverDisposeDisposableTracker.instance, _ => update());
      other.subscribe(NeverDisposeDisposableTracker.instance, _ => update());
      return result;
    }

    public static IRxVal<R> zip<A, B, C, R>(this IRxVal<A> rx, IRxVal<B> o2, IRxVal<C> o3, Fn<A, B, C, R> f) =>
      rx.zip(o2, F.t).zip(o3, (ab, c) => f(ab._1, ab._2, c));

    /// The value of the value that `f` gives for the current value.
    public static IRxVal<B> flatMap<A, B>(this IRxVal<A> rx, Fn<A, IRxVal<B>> f) {
      var result = new DerivedRxVal<B>();
      IDisposable inner = F.emptyDisposable;
      rx.subscribe(NeverDisposeDisposableTracker.instance, a => {
        inner.Dispose();
        var tracker = new DisposableTracker();
        inner = tracker;
        f(a).subscribe(tracker, result.set);
      });
      return result;
    }

    /// The events of the observable that `f` gives for the current value.
    public static IObservable<B> flatMap<A, B>(this IRxVal<A> rx, Fn<A, IObservable<B>> f) =>
      new AnonObservable<B>((tracker, onEvent) => {
        var inner = new DisposableTracker();
        tracker.track(new Subscription(() => inner.Dispose()));
        rx.subscribe(tracker, a => {
          inner.Dispose();
          f(a).subscribe(inner, onEvent);
        });
      });

    /// `f` of all the current values.
    public static IRxVal<B> traverse<A, B>(this IEnumerable<IRxVal<A>> rxs, Fn<A[], B> f) {
      var arr = rxs.ToArray();
      var result = new DerivedRxVal<B>();
      Action update = () => result.set(f(arr.Select(rx => rx.value).ToArray()));
      foreach (var rx in arr) rx.subscribe(NeverDisposeDisposableTracker.instance, _ => update());
      if (arr.Length == 0) update();
      return result;
    }

    /// `defaultValue` if any of the values is `defaultValue`, else its opposite.
    public static IRxVal<bool> anyOf(this IEnumerable<IRxVal<bool>> rxs, bool defaultValue = true) =>
      rxs.traverse(values => values.Contains(defaultValue) ? defaultValue : !defaultValue);
  }
}
