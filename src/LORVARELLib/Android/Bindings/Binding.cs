using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings {
  /// A C# view of one Java object.
  public abstract class Binding {
    public readonly AndroidJavaObject java;

    protected Binding(AndroidJavaObject java) { this.java = java; }

    public override string ToString() => $"{GetType().Name}({java})";
  }
}
