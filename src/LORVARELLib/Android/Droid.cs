using System;
using System.Collections.Concurrent;
using System.Threading;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android {
  /// Short forms for reaching Java classes and objects.
  public static class Droid {
    public static AndroidJavaClass jc(string className) => new AndroidJavaClass(className);

    public static AndroidJavaObject javaObject(string className, params object[] args) =>
      new AndroidJavaObject(className, args);

    /// Calls a static Java method that returns an object.
    public static AndroidJavaObject csjo(this AndroidJavaClass klass, string methodName, params object[] args) =>
      klass.CallStatic<AndroidJavaObject>(methodName, args);
  }

  /// Java calls back on its own threads: this runs the callbacks on Unity's main thread, on the next frame.
  static class JavaCallbacks {
    static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
    static int mainThreadId = -1;

    /// Called from the main thread (where proxies are made) to start draining the queue each frame.
    internal static void ensureStarted() {
      if (mainThreadId != -1) return;
      mainThreadId = Thread.CurrentThread.ManagedThreadId;
      ASync.EveryFrame(() => {
        Action action;
        while (queue.TryDequeue(out action)) action();
        return true;
      });
    }

    internal static void onMain(Action action) {
      if (Thread.CurrentThread.ManagedThreadId == mainThreadId) action();
      else queue.Enqueue(action);
    }
  }

  /// A Java listener interface implemented in C#: `invokeOnMain` gets Java's calls on the main thread.
  public abstract class JavaListenerProxy : AndroidJavaProxy {
    protected JavaListenerProxy(string javaInterface) : base(javaInterface) {
      JavaCallbacks.ensureStarted();
    }

    public override AndroidJavaObject Invoke(string methodName, object[] args) {
      JavaCallbacks.onMain(() => invokeOnMain(methodName, args));
      return null;
    }

    /// By default, the C# method named like the Java one runs.
    protected virtual void invokeOnMain(string methodName, object[] args) => base.Invoke(methodName, args);
  }
}
