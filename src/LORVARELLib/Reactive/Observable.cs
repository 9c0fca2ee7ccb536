/*
 * Provides push-based events: a Subject keeps each subscriber's callback and calls them all on
 * push. Disposing a subscription removes its callback, and each subscription is registered with
 * the tracker it was given.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Reactive {
  public interface ISubscription : IDisposable {
    bool isSubscribed { get; }
  }

  public class Subscription : ISubscription {
    public static readonly ISubscription empty = new Subscription(() => {});

    Action onUnsubscribe;

    public Subscription(Action onUnsubscribe) { this.onUnsubscribe = onUnsubscribe; }

    public bool isSubscribed => onUnsubscribe != null;

    /// <summary>
    /// Clears the action before running it, so a second Dispose does nothing and isSubscribed turns
    /// false.
    /// </summary>
    public void Dispose() {
      var a = onUnsubscribe;
      onUnsubscribe = null;
      a?.Invoke();
    }
  }

  public interface IObservable<out A> {
    /// `onEvent` gets every event until the subscription, which `tracker` tracks, is disposed.
    ISubscription subscribe(IDisposableTracker tracker, Act<A> onEvent);
  }

  public class Observable<A> : IObservable<A> {
    readonly List<Act<A>> observers = new List<Act<A>>();

    public virtual ISubscription subscribe(IDisposableTracker tracker, Act<A> onEvent) {
      observers.Add(onEvent);
      var sub = new Subscription(() => observers.Remove(onEvent));
      tracker.track(sub);
      return sub;
    }

    protected void submit(A a) {
      // Iterates over a copy, so subscribing or unsubscribing during a push doesn't break the
      // loop; an observer removed mid-push is still called this time.
      foreach (var o in observers.ToArray()) o(a);
    }
  }

  public interface IObserver<in A> {
    void push(A a);
  }

  public class Subject<A> : Observable<A>, IObserver<A> {
    public void push(A a) => submit(a);
  }
}
