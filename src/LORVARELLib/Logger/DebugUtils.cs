/*
 * Routes a message to Unity's console by log type: errors, asserts and exceptions as errors,
 * warnings as warnings, anything else as plain logs.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger {
  public static class DebugUtils {
    /// Logs to Unity's console with the given type.
    public static void log(LogType type, object message) {
      switch (type) {
        case LogType.Error: case LogType.Assert: case LogType.Exception: Debug.LogError(message); break;
        case LogType.Warning: Debug.LogWarning(message); break;
        default: Debug.Log(message); break;
      }
    }
  }
}
