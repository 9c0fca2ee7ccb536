// Stand-in for the Smooth.Foundations pools (Smooth.Pools, Smooth.Dispose): lists borrowed and given back.
using System;
using System.Collections.Generic;

namespace Smooth.Dispose {
  /// A value that is given back when disposed.
  public class Disposable<T> : IDisposable<T> {
    public readonly T value;
    readonly Action<T> dispose;
    public Disposable(T value, Action<T> dispose) { this.value = value; this.dispose = dispose; }
    public void Dispose() => dispose?.Invoke(value);
    T IDisposable<T>.value => value;
    public static Disposable<T> Borrow(T value, Action<T> dispose) => new Disposable<T>(value, dispose);
  }

  public interface IDisposable<out T> : IDisposable { T value { get; } }

  public static class Disposable {
    /// A value not taken from a pool: `dispose` runs once it is given back.
    public static Disposable<T> unpooled<T>(T value, Action<T> dispose) => new Disposable<T>(value, dispose);
  }
}

namespace Smooth.Pools {
  public class ListPool<T> {
    public static readonly ListPool<T> Instance = new ListPool<T>();
    readonly Stack<List<T>> free = new Stack<List<T>>();

    public List<T> Borrow() => free.Count > 0 ? free.Pop() : new List<T>();

    public void Release(List<T> list) {
      list.Clear();
      free.Push(list);
    }

    public Smooth.Dispose.Disposable<List<T>> BorrowDisposable() => new Smooth.Dispose.Disposable<List<T>>(Borrow(), Release);
  }
}
