using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class ObjectExts {
    /// Keeps the object (a component: its game object) through scene loads.
    public static void dontDestroyOnLoad(this Object o) => Object.DontDestroyOnLoad(o);
  }
}
