using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Pools {
  public static class GameObjectPool {
    public static GameObjectPool<A> a<A>(Init<A> init) where A : Component => new GameObjectPool<A>(init);

    public struct Init<A> where A : Component {
      public readonly string name;
      public readonly Fn<A> create;

      Init(string name, Fn<A> create) {
        this.name = name;
        this.create = create;
      }

      /// Pooled objects stay where they are in the hierarchy.
      public static Init<A> noReparenting(string name, Fn<A> create) => new Init<A>(name, create);
    }
  }

  /// Game objects lent out and given back: a released one is deactivated until it is borrowed again.
  public class GameObjectPool<A> where A : Component {
    readonly GameObjectPool.Init<A> init;
    readonly Stack<A> free = new Stack<A>();

    public GameObjectPool(GameObjectPool.Init<A> init) { this.init = init; }

    public A borrow() {
      while (free.Count > 0) {
        var a = free.Pop();
        // Skip objects destroyed while they were in the pool.
        if (!a) continue;
        a.gameObject.SetActive(true);
        return a;
      }
      return init.create();
    }

    public void release(A a) {
      a.gameObject.SetActive(false);
      free.Push(a);
    }
  }
}
