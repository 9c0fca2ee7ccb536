using System;

namespace com.beltelor.LORVARELLib.Functional {
  public interface LazyVal<out A> : Val<A> {
    bool isCompleted { get; }
    Option<object> valueObjOpt { get; }
    /// The value, computed now if it was not yet.
    A strict { get; }
  }

  public class LazyValImpl<A> : LazyVal<A> {
    readonly Fn<A> initializer;
    bool _isCompleted;
    A obj;

    public LazyValImpl(Fn<A> initializer) { this.initializer = initializer; }

    public bool isCompleted => _isCompleted;
    public Option<object> valueObjOpt => _isCompleted ? new Option<object>(obj) : Option<object>.None;
    public A strict => value;

    public A value { get {
      if (!_isCompleted) {
        obj = initializer();
        _isCompleted = true;
      }
      return obj;
    } }

    public static implicit operator Fn<A>(LazyValImpl<A> lazy) => () => lazy.value;
  }

  public class StrictLazyVal<A> : LazyVal<A> {
    public A value { get; }
    public StrictLazyVal(A value) { this.value = value; }
    public bool isCompleted => true;
    public Option<object> valueObjOpt => new Option<object>(value);
    public A strict => value;
  }

  public static class LazyValExts {
    public static LazyVal<B> lazyMap<A, B>(this LazyVal<A> lazy, Fn<A, B> mapper) =>
      lazy.isCompleted ? (LazyVal<B>) new StrictLazyVal<B>(mapper(lazy.value)) : F.lazy(() => mapper(lazy.value));
  }
}
