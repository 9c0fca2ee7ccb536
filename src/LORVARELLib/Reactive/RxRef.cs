/*
 * Holds a settable value that observers can watch: assigning a different value stores it and
 * submits it to subscribers, and each new subscriber is sent the current value right after it
 * joins.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Reactive {
  /// An observable value: subscribers get the current value at once, then every change.
  public interface IRxVal<out A> : IObservable<A>, Val<A> {}

  public interface IRxRef<A> : IRxVal<A>, Ref<A> {
    new A value { get; set; }
  }

  public class RxRef<A> : Observable<A>, IRxRef<A> {
    A _value;

    public RxRef(A value) { _value = value; }

    public A value {
      get => _value;
      set {
        // Equal values are dropped, so setting 3 over 3 notifies nobody.
        if (EqualityComparer<A>.Default.Equals(_value, value)) return;
        _value = value;
        submit(value);
      }
    }

    public override ISubscription subscribe(IDisposableTracker tracker, Act<A> onEvent) {
      var sub = base.subscribe(tracker, onEvent);
      onEvent(_value);
      return sub;
    }
  }

  public static class RxRef {
    public static IRxRef<A> a<A>(A value) => new RxRef<A>(value);
  }
}
