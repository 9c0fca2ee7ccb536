/*
 * Animates values over time: an Ease reshapes the fraction of a tween passed, Tween<A> turns a
 * time point into an interpolated value and hands it to its setter, and Tweener builds such tweens
 * for transforms and graphics. TweenManager drives a timeline on the frame loop, waiting out a
 * delay, advancing a clamped position and calling start and end callbacks around the run.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Tween.sequence;
using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.LORVARELLib.Tween.fun_tween {
  /// Maps the part of a tween passed (0..1) to the part of the way from start to end.
  public delegate float Ease(float t);

  /// <summary>
  /// Every curve here gives 0 at t = 0 and 1 at t = 1, except punch, which gives 0 at both; some
  /// leave 0..1 between, such as backIn at t = 0.5, about -0.088.
  /// </summary>
  public static class Eases {
    public static readonly Ease linear = t => t;
    public static readonly Ease quadOut = t => -t * (t - 2);
    public static readonly Ease backIn = t => t * t * (2.70158f * t - 1.70158f);
    public static readonly Ease elasticOut = t =>
      t <= 0 || t >= 1 ? t : (float) (Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * (2 * Math.PI) / 0.3) + 1);
    /// <summary>
    /// Four parabolic pieces chosen by t; e.g. t = 0.5 lands in the second piece, where t becomes
    /// about -0.045 and the result about 0.766.
    /// </summary>
    public static readonly Ease bounceOut = t => {
      if (t < 1 / 2.75f) return 7.5625f * t * t;
      if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
      if (t < 2.5 / 2.75) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
      t -= 2.625f / 2.75f;
      return 7.5625f * t * t + 0.984375f;
    };

    /// Shakes towards the end value and back `vibrato` times, dying down; ends at the start value.
    public static Ease punch(int vibrato, float elasticity) => t =>
      t >= 1 ? 0 : (float) (Math.Sin(t * Math.PI * Math.Max(vibrato, 1)) * Math.Pow(1 - t, 1 + elasticity));
  }

  public class Tween<A> : TweenTimelineElement {
    readonly A from, to;
    readonly Ease ease;
    readonly Fn<A, A, float, A> lerp;
    readonly Action<A> set;
    public float duration { get; }

    public Tween(A from, A to, Ease ease, float duration, Fn<A, A, float, A> lerp, Action<A> set) {
      this.from = from; this.to = to; this.ease = ease; this.duration = duration; this.lerp = lerp; this.set = set;
    }

    /// <summary>
    /// Divides the seconds passed by duration before easing: duration 2, t = 1 and linear give the
    /// midpoint; a duration of zero or less jumps to the end value instead of dividing by zero.
    /// </summary>
    public void setRelativeTimePassed(float t, bool playingForwards) =>
      set(lerp(from, to, ease(duration <= 0 ? 1 : t / duration)));
  }

  public static class Tweener {
    static Vector3 lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
    static float lerp(float a, float b, float t) => a + (b - a) * t;

    public static Tween<float> tweenFloat(float from, float to, Ease ease, float duration, Action<float> set) =>
      new Tween<float>(from, to, ease, duration, lerp, set);
    public static Tween<Vector3> tweenScale(Transform t, Vector3 from, Vector3 to, Ease ease, float duration) =>
      new Tween<Vector3>(from, to, ease, duration, lerp, v => t.localScale = v);
    public static Tween<Vector3> tweenLocalPosition(Transform t, Vector3 from, Vector3 to, Ease ease, float duration) =>
      new Tween<Vector3>(from, to, ease, duration, lerp, v => t.localPosition = v);
    /// <summary>
    /// Lerps Euler angles per component, so 0 to 350 degrees turns through 350 degrees rather than
    /// back by 10.
    /// </summary>
    public static Tween<Vector3> tweenLocalRotation(Transform t, Vector3 fromEuler, Vector3 toEuler, Ease ease, float duration) =>
      new Tween<Vector3>(fromEuler, toEuler, ease, duration, lerp, v => t.localRotation = Quaternion.Euler(v));
    public static Tween<float> tweenColorAlpha(Graphic g, float from, float to, Ease ease, float duration) =>
      tweenFloat(from, to, ease, duration, g.setAlpha);
  }

  public enum TweenTime : byte { DeltaTime, UnscaledDeltaTime }

  /// Plays a timeline on the frame loop, after `delay` seconds.
  public class TweenManager {
    public readonly TweenTimelineElement timeline;
    readonly TweenTime time;
    readonly float delay;
    readonly List<Action<TweenCallback.Event>> onStart = new List<Action<TweenCallback.Event>>(), onEnd = new List<Action<TweenCallback.Event>>();
    /// <summary>
    /// The current frame loop; disposing it stops the run. position is seconds into the timeline
    /// and survives between plays, so play(false) continues.
    /// </summary>
    IDisposable running = F.emptyDisposable;
    float position;

    public TweenManager(TweenTimelineElement timeline, TweenTime time, float delay) {
      this.timeline = timeline; this.time = time; this.delay = delay;
    }

    public TweenManager addOnStartCallback(Action<TweenCallback.Event> f) { onStart.Add(f); return this; }
    public TweenManager addOnEndCallback(Action<TweenCallback.Event> f) { onEnd.Add(f); return this; }

    /// <summary>
    /// Disposes any earlier run first, so at most one loop drives the timeline; the delay is waited
    /// again on every call.
    /// </summary>
    public TweenManager play(bool fromStart = true) {
      running.Dispose();
      if (fromStart) position = 0;
      var waited = 0f;
      var started = false;
      running = ASync.EveryFrame(() => {
        var dt = time == TweenTime.DeltaTime ? Time.deltaTime : Time.unscaledDeltaTime;
        if (waited < delay) {
          waited += dt;
          if (waited < delay) return true;
          // Time past the delay carries over: delay 0.5 and frames of 0.3 each give waited 0.6 and
          // a first step of 0.1.
          dt = waited - delay;
        }
        if (!started) { started = true; foreach (var f in onStart) f(new TweenCallback.Event(true)); }
        position = Math.Min(position + dt, timeline.duration);
        timeline.setRelativeTimePassed(position, true);
        // true asks for another frame; at the end, end callbacks run and false ends the loop.
        if (position < timeline.duration) return true;
        foreach (var f in onEnd) f(new TweenCallback.Event(true));
        return false;
      });
      return this;
    }

    /// Stops and puts the timeline back at its start.
    public TweenManager rewind(bool applyEffectsForRelativeTweens = false) {
      // Stops and applies time 0 as played backwards, with no callbacks.
      running.Dispose();
      position = 0;
      timeline.setRelativeTimePassed(0, false);
      return this;
    }
  }

  public static class TweenManagerExts {
    public static TweenManager managed(this TweenTimelineElement timeline, TweenTime time = TweenTime.DeltaTime, float delay = 0) =>
      new TweenManager(timeline, time, delay);
  }
}
