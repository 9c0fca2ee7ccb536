using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Reactive {
  public static class RxVal {
    /// A value that never changes.
    public static IRxVal<A> a<A>(A value) => new ConstRxVal<A>(value);
    /// A value that never changes, shared by everyone who asks for the same value.
    public static IRxVal<A> cached<A>(A value) {
      if (!Cache<A>.values.TryGetValue(value, out var rx)) Cache<A>.values.Add(value, rx = a(value));
      return rx;
    }

    static class Cache<A> { public static readonly Dictionary<A, IRxVal<A>> values = new Dictionary<A, IRxVal<A>>(); }
  }

  class ConstRxVal<A> : IRxVal<A> {
    public A value { get; }

    public ConstRxVal(A value) { this.value = value; }

    public ISubscription subscribe(IDisposableTracker tracker, Act<A> onEvent) {
      var sub = new Subscription(() => {});
      tracker.track(sub);
      onEvent(value);
      return sub;
    }

    public override string ToString() => $"RxVal({value})";
  }

  /// A value computed from other observables: its sources set it from the moment it is made, and it tells its
  /// subscribers when it changes.
  class DerivedRxVal<A> : Observable<A>, IRxVal<A> {
    bool initialized;
    A _value;

    public A value => _value;

    internal void set(A a) {
      if (initialized && EqualityComparer<A>.Default.Equals(_value, a)) return;
      initialized = true;
      _value = a;
      submit(a);
    }

    public override ISubscription subscribe(IDisposableTracker tracker, Act<A> onEvent) {
      var sub = base.subscribe(tracker, onEvent);
      onEvent(_value);
      return sub;
    }

    public override string ToString() => $"RxVal({_value})";
  }
}
