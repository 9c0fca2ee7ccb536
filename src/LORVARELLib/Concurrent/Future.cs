using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Concurrent {
  public interface Promise<in A> {
    /// Completes the future; completing it twice is an error.
    void complete(A value);
    /// Completes the future unless it is already completed; tells whether it did.
    bool tryComplete(A value);
  }

  /// A value that becomes known later. Single-threaded: callbacks run when it completes, on the main thread.
  public sealed class Future<A> : Promise<A> {
    Option<A> _value;
    List<Act<A>> listeners = new List<Act<A>>();

    Future() {}

    public static Future<A> successful(A value) => new Future<A> { _value = value.some(), listeners = null };
    public static Future<A> unfulfilled => new Future<A>();

    public static Future<A> async(out Promise<A> promise) {
      var f = new Future<A>();
      promise = f;
      return f;
    }

    public static Future<A> async(Act<Promise<A>> body) {
      var f = async(out var p);
      body(p);
      return f;
    }

    public static Future<A> async(Act<Promise<A>, Future<A>> body) {
      var f = async(out var p);
      body(p, f);
      return f;
    }

    public Option<A> value => _value;
    public bool isCompleted => _value.isSome;

    public void complete(A value) {
      if (!tryComplete(value)) throw new InvalidOperationException($"{this} is already completed, can't complete with {value}");
    }

    public bool tryComplete(A value) {
      if (_value.isSome) return false;
      _value = value.some();
      var ls = listeners;
      listeners = null;
      foreach (var l in ls) l(value);
      return true;
    }

    /// Runs `action` when completed (at once if it already is).
    public void onComplete(Act<A> action) {
      if (_value.isSome) action(_value.get);
      else listeners.Add(action);
    }

    public Future<B> map<B>(Fn<A, B> mapper) {
      if (_value.isSome) return Future<B>.successful(mapper(_value.get));
      var f = Future<B>.async(out var p);
      onComplete(a => p.complete(mapper(a)));
      return f;
    }

    public Future<B> flatMap<B>(Fn<A, Future<B>> mapper) {
      var f = Future<B>.async(out var p);
      onComplete(a => mapper(a).onComplete(p.complete));
      return f;
    }

    public override string ToString() => $"Future({_value})";
  }

  public static class Future {
    public static Future<A> successful<A>(A value) => Future<A>.successful(value);
    public static Future<A> unfulfilled<A>() => Future<A>.unfulfilled;
    public static Future<A> async<A>(out Promise<A> promise) => Future<A>.async(out promise);

    /// Completes with `value` once `duration` of `tc` has passed.
    public static Future<A> delay<A>(Duration duration, A value, ITimeContext tc = null) {
      var f = async<A>(out var p);
      tc.orDefault().after(duration, () => p.complete(value));
      return f;
    }
  }
}
