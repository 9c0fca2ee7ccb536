// Stand-in for Unity's AnimationCurve: keyframes with tangents, evaluated as cubic Hermite segments and held
// flat before the first and after the last key.
using System;

namespace UnityEngine {
  [Serializable]
  public struct Keyframe {
    public float time, value, inTangent, outTangent;

    public Keyframe(float time, float value, float inTangent, float outTangent) {
      this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
    }
  }

  [Serializable]
  public class AnimationCurve {
    public Keyframe[] keys;

    public AnimationCurve() : this(new Keyframe[0]) {}
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

    public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
      new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));

    public float Evaluate(float time) {
      if (keys.Length == 0) return 0;
      if (time <= keys[0].time) return keys[0].value;
      for (var i = 1; i < keys.Length; i++) {
        Keyframe a = keys[i - 1], b = keys[i];
        if (time > b.time) continue;
        float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
        return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
          + (3 * t2 - 2 * t3) * b.value + (t3 - t2) * dt * b.inTangent;
      }
      return keys[keys.Length - 1].value;
    }
  }
}
