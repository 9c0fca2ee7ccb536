/*
 * Each constructor call makes a new, empty Java Bundle, and each put method forwards its key and
 * value to Java.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.os {
  /// Named values handed to Java (android.os.Bundle), as the SDKs take event parameters.
  public class Bundle : Binding {
    public Bundle() : base(new AndroidJavaObject("android.os.Bundle")) { }

    /// <summary>
    /// nameof ties the Java method name to the C# one, so renaming any of these methods breaks its
    /// call.
    /// </summary>
    public void putString(string key, string value) => java.Call(nameof(putString), key, value);
    public void putLong(string key, long value) => java.Call(nameof(putLong), key, value);
    public void putDouble(string key, double value) => java.Call(nameof(putDouble), key, value);
    public void putInt(string key, int value) => java.Call(nameof(putInt), key, value);
    public void putBoolean(string key, bool value) => java.Call(nameof(putBoolean), key, value);
  }
}
