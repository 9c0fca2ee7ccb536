/*
 * Returns copies of a Vector3 with z replaced or y raised by an amount.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class VectorExts {
    public static Vector3 withZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
    public static Vector3 addY(this Vector3 v, float y) => new Vector3(v.x, v.y + y, v.z);
  }
}
