/*
 * Wraps an Android Context; each property calls into Java on every read, and applicationContext
 * returns a new wrapper each time.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.content {
  public class Context : Binding {
    public Context(AndroidJavaObject java) : base(java) { }

    public Context applicationContext => new Context(java.Call<AndroidJavaObject>("getApplicationContext"));
    public string packageName => java.Call<string>("getPackageName");
  }
}
