// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy, AndroidJavaRunnable) and
// the Android device behind it: every call is recorded in `AndroidDevice.calls` and answers with a default value
// (a new stand-in object for object results) unless a test has set, with `AndroidDevice.answer`, what the device
// answers for that class and method. A test plays Java calling back by calling a proxy's `Invoke`. A runnable given to
// `runOnUiThread` runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public delegate void AndroidJavaRunnable();

  public static class AndroidDevice {
    public class JavaCall {
      public readonly AndroidJavaObject target;
      public readonly string className, member;
      public readonly object[] args;

      public JavaCall(AndroidJavaObject target, string className, string member, object[] args) {
        this.target = target;
        this.className = className;
        this.member = member;
        this.args = args;
      }

      public override string ToString() => $"{className}.{member}({string.Join(", ", args)})";
    }

    /// Every constructor ("<init>"), method call and field read made on the Java side, in order.
    public static readonly List<JavaCall> calls = new List<JavaCall>();
    static readonly Dictionary<string, Func<JavaCall, object>> answers = new Dictionary<string, Func<JavaCall, object>>();

    /// What the device answers when `member` (a method or a field) of `className` is called or read.
    public static void answer(string className, string member, Func<JavaCall, object> answer) =>
      answers[className + "#" + member] = answer;
    public static void answer(string className, string member, object value) => answer(className, member, _ => value);

    public static IEnumerable<JavaCall> callsTo(string className, string member) =>
      calls.Where(c => c.className == className && c.member == member);

    public static void reset() {
      calls.Clear();
      answers.Clear();
    }

    internal static T call<T>(AndroidJavaObject target, string member, object[] args) {
      var call = new JavaCall(target, target.className, member, args ?? new object[0]);
      calls.Add(call);
      // The device runs what it is asked to run on its UI thread.
      if (member == "runOnUiThread") ((AndroidJavaRunnable) call.args[0])();
      Func<JavaCall, object> f;
      if (answers.TryGetValue(call.className + "#" + member, out f)) return convert<T>(f(call));
      if (typeof(T) == typeof(AndroidJavaObject)) return (T) (object) new AndroidJavaObject();
      return default(T);
    }

    static T convert<T>(object value) {
      if (value == null) return default(T);
      if (value is T) return (T) value;
      return (T) Convert.ChangeType(value, typeof(T));
    }
  }

  public class AndroidJavaObject : IDisposable {
    public readonly string className;

    /// An object that Java handed back, of a class the stand-in does not know.
    internal AndroidJavaObject() { className = "java.lang.Object"; }

    protected AndroidJavaObject(string className, bool _) { this.className = className; }

    public AndroidJavaObject(string className, params object[] args) {
      this.className = className;
      AndroidDevice.call<object>(this, "<init>", args);
    }

    public void Call(string methodName, params object[] args) => AndroidDevice.call<object>(this, methodName, args);
    public T Call<T>(string methodName, params object[] args) => AndroidDevice.call<T>(this, methodName, args);
    public void CallStatic(string methodName, params object[] args) => AndroidDevice.call<object>(this, methodName, args);
    public T CallStatic<T>(string methodName, params object[] args) => AndroidDevice.call<T>(this, methodName, args);
    public T Get<T>(string fieldName) => AndroidDevice.call<T>(this, fieldName, null);
    public T GetStatic<T>(string fieldName) => AndroidDevice.call<T>(this, fieldName, null);

    /// <summary>
    /// This is empty here, while Unity's Dispose frees the Java object reference behind it.
    /// </summary>
    public void Dispose() { }

    public override string ToString() => $"AndroidJavaObject({className})";
  }

  public class AndroidJavaClass : AndroidJavaObject {
    public AndroidJavaClass(string className) : base(className, true) { }
  }

  public class AndroidJavaProxy {
    public readonly AndroidJavaClass javaInterface;

    public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }

    /// Java calls `methodName` of the interface: by default the C# method of that name (public or not) runs.
    public virtual AndroidJavaObject Invoke(string methodName, object[] args) {
      var method = GetType()
        .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
      if (method == null) throw new Exception($"No such proxy method: {GetType().Name}.{methodName}");
      return method.Invoke(this, args) as AndroidJavaObject;
    }
  }
}

namespace UnityEngine.Android {
  /// Stand-in for Unity's runtime permission callbacks: the device calls the events when the player answers.
  public class PermissionCallbacks : AndroidJavaProxy {
    public event Action<string> PermissionGranted, PermissionDenied, PermissionDeniedAndDontAskAgain;

    public PermissionCallbacks() : base("com.unity3d.player.IPermissionRequestCallbacks") {}

    internal void answer(string permission, bool granted, bool dontAskAgain) {
      if (granted) PermissionGranted?.Invoke(permission);
      else if (dontAskAgain) PermissionDeniedAndDontAskAgain?.Invoke(permission);
      else PermissionDenied?.Invoke(permission);
    }
  }

  /// Stand-in for Unity's Android runtime permissions: `granted` is the device's granted set (a test changes it); a
  /// request waits in `pending` until a test answers it as the player would in the system dialog.
  public struct Permission {
    public static readonly HashSet<string> granted = new HashSet<string>();
    public static readonly List<KeyValuePair<string, PermissionCallbacks>> pending = new List<KeyValuePair<string, PermissionCallbacks>>();

    public static bool HasUserAuthorizedPermission(string permission) => granted.Contains(permission);

    public static void RequestUserPermissions(string[] permissions, PermissionCallbacks callbacks) {
      foreach (var p in permissions) pending.Add(new KeyValuePair<string, PermissionCallbacks>(p, callbacks));
    }

    /// The player answers every pending request.
    public static void answerAll(bool grant, bool dontAskAgain = false) {
      var requests = pending.ToList();
      pending.Clear();
      foreach (var r in requests) {
        if (grant) granted.Add(r.Key);
        r.Value?.answer(r.Key, grant, dontAskAgain);
      }
    }
  }
}
