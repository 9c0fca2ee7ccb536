/*
 * Defers computing a value until it is first read, then keeps it. LazyValImpl runs its initializer
 * on the first successful read, marks itself completed and runs the callbacks queued by
 * onComplete; StrictLazyVal is completed from construction. lazyMap keeps that distinction,
 * mapping at once when the source is done and deferring otherwise.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public interface LazyVal<out A> : Val<A> {
    bool isCompleted { get; }
    /// The value, computed now if it was not yet.
    A strict { get; }
    Option<object> valueObjOpt { get; }
    /// Runs `action` with the value once it is computed (at once if it is).
    void onComplete(Act<A> action);
  }

  public class LazyValImpl<A> : LazyVal<A> {
    readonly Fn<A> initializer;
    bool _isCompleted;
    A obj;
    List<Act<A>> onCompleteActions;

    public LazyValImpl(Fn<A> initializer) { this.initializer = initializer; }

    public bool isCompleted => _isCompleted;
    public Option<object> valueObjOpt => _isCompleted ? new Option<object>(obj) : Option<object>.None;

    public A value { get {
      // If the initializer throws, _isCompleted stays false, so the next read runs it again and
      // queued callbacks stay queued.
      if (!_isCompleted) {
        obj = initializer();
        _isCompleted = true;
        // The list is detached before running, so each queued callback runs once, and a callback
        // added during the run takes the completed branch of onComplete and runs at once.
        var actions = onCompleteActions;
        onCompleteActions = null;
        if (actions != null) foreach (var action in actions) action(obj);
      }
      return obj;
    } }

    public void onComplete(Act<A> action) {
      if (_isCompleted) action(obj);
      else (onCompleteActions ?? (onCompleteActions = new List<Act<A>>())).Add(action);
    }

    public A strict => value;

    /// <summary>
    /// Lets a LazyValImpl stand in for a Fn, each call reading the cached value.
    /// </summary>
    public static implicit operator Fn<A>(LazyValImpl<A> lazy) => () => lazy.value;
  }

  public class StrictLazyVal<A> : LazyVal<A> {
    public A value { get; }
    public StrictLazyVal(A value) { this.value = value; }
    public bool isCompleted => true;
    public A strict => value;
    public Option<object> valueObjOpt => new Option<object>(value);
    public void onComplete(Act<A> action) => action(value);
  }

  public static class LazyValExts {
    public static LazyVal<B> lazyMap<A, B>(this LazyVal<A> lazy, Fn<A, B> mapper) =>
      lazy.isCompleted ? (LazyVal<B>) new StrictLazyVal<B>(mapper(lazy.value)) : F.lazy(() => mapper(lazy.value));
  }
}
