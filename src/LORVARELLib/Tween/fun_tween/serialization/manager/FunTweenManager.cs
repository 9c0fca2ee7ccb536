/*
 * Each Update moves position between 0 and _duration by deltaTime in the current direction, calls
 * the callbacks of elements whose times it crossed, and stops playing on reaching the end it heads
 * for; run only sets position, direction and whether it plays.
 */
using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Tween.fun_tween.serialization.manager {
  /// Plays a timeline of tween callbacks set up in the inspector, forwards or backwards.
  public class FunTweenManager : MonoBehaviour {
    public enum Action : byte { PlayForwards, PlayBackwards, Resume, Stop, Reverse }

    [Serializable]
    public struct Element {
      public float time;
      public SerializedTweenCallback callback;
    }

    [SerializeField] float _duration = 1;
    [SerializeField] Element[] _elements = new Element[0];

    float position;
    bool playing, forwards = true;

    public void run(Action action) {
      switch (action) {
        case Action.PlayForwards: position = 0; forwards = playing = true; break;
        case Action.PlayBackwards: position = _duration; forwards = false; playing = true; break;
        case Action.Resume: playing = true; break;
        case Action.Stop: playing = false; break;
        case Action.Reverse: forwards = !forwards; playing = true; break;
      }
    }

    void Update() {
      if (!playing) return;
      var from = position;
      position = Mathf.Clamp(position + (forwards ? Time.deltaTime : -Time.deltaTime), 0, _duration);
      foreach (var e in _elements) {
        // Forwards, times in [from, position) count, plus _duration itself when reached;
        // backwards, (position, from] plus 0. So an element at 1 with duration 1 fires when a
        // frame ends at 1.
        var passed = forwards ? from <= e.time && e.time < position || position == _duration && e.time == _duration
                              : position < e.time && e.time <= from || position == 0 && e.time == 0;
        if (passed && from != position && e.callback) e.callback.callback.callback(new TweenCallback.Event(forwards));
      }
      if (position == (forwards ? _duration : 0)) playing = false;
    }
  }
}
