// Stand-in for Unity's rendering, animation, particle and device components: they hold their values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  /// <summary>
  /// Draws nothing in this stub, unlike Unity, which draws a wireframe box in the Scene view when
  /// gizmos are shown.
  /// </summary>
  public class Renderer : Component {}

  public class Camera : Behaviour {
    public float farClipPlane = 1000;

    /// The first enabled camera tagged "MainCamera".
    public static Camera main =>
      EngineHost.objects<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
    /// The camera rendering now (set during EngineHost.render).
    public static Camera current { get; internal set; }
  }

  public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

  public class AnimatorControllerParameter {
    public string name;
    public AnimatorControllerParameterType type;
  }

  /// Parameters are stored as they are set and read back.
  public class Animator : Behaviour {
    readonly Dictionary<string, Tuple<AnimatorControllerParameterType, float>> values =
      new Dictionary<string, Tuple<AnimatorControllerParameterType, float>>();

    public AnimatorControllerParameter[] parameters =>
      values.Select(kv => new AnimatorControllerParameter { name = kv.Key, type = kv.Value.Item1 }).ToArray();

    float get(string name) => values.TryGetValue(name, out var v) ? v.Item2 : 0;
    /// <summary>
    /// Setting a name that is not yet stored adds it as a new parameter here. Unity instead takes
    /// its parameters from the controller and only logs a warning when an undefined one is set.
    /// </summary>
    void set(string name, AnimatorControllerParameterType type, float v) => values[name] = Tuple.Create(type, v);

    public void SetBool(string name, bool value) => set(name, AnimatorControllerParameterType.Bool, value ? 1 : 0);
    public void SetFloat(string name, float value) => set(name, AnimatorControllerParameterType.Float, value);
    public float GetFloat(string name) => get(name);
    public void SetInteger(string name, int value) => set(name, AnimatorControllerParameterType.Int, value);
    public int GetInteger(string name) => (int) get(name);
    public void SetTrigger(string name) => set(name, AnimatorControllerParameterType.Trigger, 1);
    public void Rebind() {}
  }

  public class ParticleSystem : Component {
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;

    float gravityModifierMultiplier = 1;
    public MainModule main => new MainModule(this);

    public struct MainModule {
      readonly ParticleSystem system;
      internal MainModule(ParticleSystem system) { this.system = system; }
      public float gravityModifierMultiplier {
        get => system.gravityModifierMultiplier;
        set => system.gravityModifierMultiplier = value;
      }
    }
  }

  /// The device's vibrator: counts the vibrations asked for.
  public static class Handheld {
    public static int vibrations { get; private set; }
    public static void Vibrate() => vibrations++;
  }

  public static class Gizmos {
    public static void DrawWireCube(Vector3 center, Vector3 size) {}
  }
}

namespace UnityEngine.Events {
  [Serializable]
  public class UnityEvent {
    readonly List<Action> listeners = new List<Action>();
    public void AddListener(Action call) => listeners.Add(call);
    public void Invoke() { foreach (var l in listeners.ToList()) l(); }
  }
}
