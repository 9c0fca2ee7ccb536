using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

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

  /// A value computed from observable values: subscribers get it at once, then each time it changes.
  class DerivedRxVal<A> : AnonObservable<A>, IRxVal<A> {
    readonly Fn<A> compute;

    /// `onSourceChange` subscribes the given action to every source.
    public DerivedRxVal(Fn<A> compute, Act<IDisposableTracker, Action> onSourceChange) : base((tracker, onEvent) => {
      var emitted = false;
      var last = default(A);
      onSourceChange(tracker, () => {
        var v = compute();
        if (emitted && EqualityComparer<A>.Default.Equals(v, last)) return;
        emitted = true;
        last = v;
        onEvent(v);
      });
    }) { this.compute = compute; }

    public A value => compute();
  }

  public static class Observable {
    /// An event every frame, from the frame after subscribing.
    public static readonly IObservable<Unit> everyFrame = new AnonObservable<Unit>(
      (tracker, onEvent) => tracker.track(ASync.EveryFrame(() => { onEvent(F.unit); return true; }))
    );
  }

  public static class ObservableOps {
    /// The values that `f` gives for the events, where it gives any.
    public static IObservable<B> collect<A, B>(this IObservable<A> o, Fn<A, Option<B>> f) =>
      new AnonObservable<B>((tracker, onEvent) => o.subscribe(tracker, a => { foreach (var b in f(a)) onEvent(b); }));

    /// The events of all the observables.
    public static IObservable<A> joinAll<A>(this IEnumerable<IObservable<A>> observables) =>
      new AnonObservable<A>((tracker, onEvent) => { foreach (var o in observables) o.subscribe(tracker, onEvent); });

    /// An event, then none until `duration` of game time has passed.
    public static IObservable<A> onceEvery<A>(this IObservable<A> o, Duration duration) =>
      new AnonObservable<A>((tracker, onEvent) => {
        var next = float.NegativeInfinity;
        o.subscribe(tracker, a => {
          if (Time.time < next) return;
          next = Time.time + duration.seconds;
          onEvent(a);
        });
      });

    public static IRxVal<B> map<A, B>(this IRxVal<A> rx, Fn<A, B> f) =>
      new DerivedRxVal<B>(() => f(rx.value), (tracker, changed) => rx.subscribe(tracker, _ => changed()));

    public static IRxVal<R> zip<A, B, R>(this IRxVal<A> rx, IRxVal<B> other, Fn<A, B, R> f) =>
      new DerivedRxVal<R>(() => f(rx.value, other.value), (tracker, changed) => {
        rx.subscribe(tracker, _ => changed());
        other.subscribe(tracker, _ => changed());
      });
  }
}
