// Stands in for DOTween (DG.Tweening), the tween engine Unity asset: tweens and sequences advance on the
// frame loop (EngineHost.frame) by Time.deltaTime, loop, ease, pause and restart, and complete.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening {
  public enum LoopType { Restart, Yoyo }
  public enum Ease { Linear, OutQuad }

  public abstract class Tween {
    internal float duration;
    internal int loops = 1;
    internal LoopType loopType;
    internal Ease ease;
    internal bool autoKill = true, playing = true, completed, killed, nested;
    float elapsed;

    internal Tween(Ease ease) {
      this.ease = ease;
      DOTween.add(this);
    }

    float fullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

    internal void advance(float deltaTime) {
      goTo(elapsed + deltaTime);
      if (!completed) return;
      playing = false;
      if (autoKill) killed = true;
    }

    /// Puts the tween at `time` from its start (all loops), clamped to its length.
    internal void goTo(float time) {
      elapsed = Mathf.Clamp(time, 0, fullDuration);
      completed = elapsed >= fullDuration;
      var loop = duration > 0 ? (int) (elapsed / duration) : 0;
      var fraction = duration > 0 ? elapsed / duration - loop : 1;
      if (completed) { loop = loops - 1; fraction = 1; }
      if (loopType == LoopType.Yoyo && loop % 2 == 1) fraction = 1 - fraction;
      apply(ease == Ease.OutQuad ? fraction * (2 - fraction) : fraction);
    }

    /// Sets the target to where it is at `fraction` (eased) of one loop.
    internal abstract void apply(float fraction);

    internal void restart() {
      if (killed) return;
      goTo(0);
      playing = true;
    }
  }

  /// Tweens one value from where it is when the tween starts to `end`.
  public sealed class Tweener : Tween {
    readonly Func<Vector3> getter;
    readonly Action<Vector3> setter;
    readonly Vector3 end;
    Vector3? start;

    internal Tweener(Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration) : base(Ease.OutQuad) {
      this.getter = getter;
      this.setter = setter;
      this.end = end;
      this.duration = duration;
    }

    internal override void apply(float fraction) {
      if (start == null) start = getter();
      setter(start.Value + (end - start.Value) * fraction);
    }
  }

  /// Plays the tweens appended to it one after another.
  public sealed class Sequence : Tween {
    /// Each tween with the time it starts at.
    readonly List<KeyValuePair<float, Tween>> tweens = new List<KeyValuePair<float, Tween>>();
    int reached;

    internal Sequence() : base(Ease.Linear) {}

    public Sequence Append(Tween t) {
      t.nested = true;
      tweens.Add(new KeyValuePair<float, Tween>(duration, t));
      duration += t.duration * t.loops;
      return this;
    }

    internal override void apply(float fraction) {
      var time = fraction * duration;
      var now = tweens.Count(kv => time >= kv.Key);
      // Tweens left behind going back are put to their start, latest first; reached ones are placed in order.
      for (var i = reached - 1; i >= now; i--) tweens[i].Value.goTo(0);
      for (var i = 0; i < now; i++) tweens[i].Value.goTo(time - tweens[i].Key);
      reached = now;
    }
  }

  public static class DOTween {
    static readonly List<Tween> tweens = new List<Tween>();
    static Runner runner;

    public static Sequence Sequence() => new Sequence();

    internal static void add(Tween t) {
      if (!runner) {
        var go = new GameObject("[DOTween]");
        UnityEngine.Object.DontDestroyOnLoad(go);
        runner = go.AddComponent<Runner>();
      }
      tweens.Add(t);
    }

    sealed class Runner : MonoBehaviour {
      void Update() {
        tweens.RemoveAll(t => t.killed || t.nested);
        foreach (var t in tweens.ToList()) if (t.playing) t.advance(Time.deltaTime);
      }
    }
  }

  public static class ShortcutExtensions {
    public static Tweener DOScale(this Transform target, float endValue, float duration) =>
      new Tweener(() => target.localScale, v => target.localScale = v, Vector3.one * endValue, duration);
  }

  public static class TweenSettingsExtensions {
    /// `loops` -1 loops forever.
    public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween {
      t.loops = loops;
      t.loopType = loopType;
      return t;
    }

    public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
  }

  public static class TweenExtensions {
    public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
    public static void Restart(this Tween t, bool includeDelay = true) => t.restart();
  }
}
