// Stand-in for Unity's AnimationCurve: keyframes joined by cubic Hermite curves, held at the end keys' values
// outside them.
using System;

namespace UnityEngine {
  [Serializable]
  public struct Keyframe {
    public float time, value, inTangent, outTangent;
    public Keyframe(float time, float value, float inTangent = 0, float outTangent = 0) {
      this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
    }
  }

  [Serializable]
  public class AnimationCurve {
    public Keyframe[] keys = new Keyframe[0];

    public AnimationCurve() {}
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

    /// From (timeStart, valueStart) to (timeEnd, valueEnd), flat at both ends.
    public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
      new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

    public float Evaluate(float time) {
      if (keys.Length == 0) return 0;
      if (time <= keys[0].time) return keys[0].value;
      for (var i = 1; i < keys.Length; i++) {
        var a = keys[i - 1]; var b = keys[i];
        if (time > b.time) continue;
        var dt = b.time - a.time;
        var t = (time - a.time) / dt;
        var t2 = t * t; var t3 = t2 * t;
        return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
          + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
      }
      return keys[keys.Length - 1].value;
    }
  }
}
