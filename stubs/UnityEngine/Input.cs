// Stand-in for Unity's mouse input: the host presses buttons at a position, as a player's clicks would.
using System.Collections.Generic;

namespace UnityEngine {
  public static class Input {
    static readonly Dictionary<int, int> downOnFrame = new Dictionary<int, int>();

    public static Vector3 mousePosition { get; set; }

    /// The button goes down at `position` on the next frame.
    public static void pressMouse(int button, Vector2 position) {
      mousePosition = position;
      downOnFrame[button] = Time.frameCount + 1;
    }

    public static bool GetMouseButtonDown(int button) => downOnFrame.TryGetValue(button, out var f) && f == Time.frameCount;

    static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
    /// The host holds a key down or lets it go, as a player would.
    public static void holdKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
    public static bool GetKey(KeyCode key) => keys.Contains(key);
  }

  public enum KeyCode { S = 115 }
}
