// Stand-in for Unity's coroutines and yield instructions, stepped by the frame loop (EngineHost.frame).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public class YieldInstruction {}

  public class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public abstract class CustomYieldInstruction : IEnumerator {
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public virtual void Reset() {}
  }

  /// <summary>
  /// Stepped only while its owner is active and enabled, so disabling the behaviour or its game
  /// object pauses it, where Unity keeps it running or, for the object, stops it.
  /// </summary>
  public sealed class Coroutine : YieldInstruction {
    readonly MonoBehaviour owner;
    readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    float? resumeAt;
    Coroutine waitingFor;
    int resumeFrame;
    internal bool finished { get; private set; }

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
      this.owner = owner;
      stack.Push(routine);
    }

    internal void stop() {
      finished = true;
      stack.Clear();
    }

    bool waiting =>
      Time.frameCount < resumeFrame
      || resumeAt.HasValue && Time.time < resumeAt
      || waitingFor != null && !waitingFor.finished;

    /// Runs the routine until it yields something to wait for, or ends.
    internal void step() {
      if (finished || waiting) return;
      resumeAt = null;
      waitingFor = null;
      while (stack.Count > 0) {
        var top = stack.Peek();
        bool moved;
        try { moved = top.MoveNext(); }
        catch (System.Exception e) {
          Debug.LogException(e, owner);
          stack.Clear();
          break;
        }
        if (finished) return;
        if (!moved) { stack.Pop(); continue; }
        var current = top.Current;
        if (current is WaitForSeconds wfs) resumeAt = Time.time + wfs.seconds;
        else if (current is Coroutine c) waitingFor = c;
        else if (current is IEnumerator nested) { stack.Push(nested); continue; }
        resumeFrame = Time.frameCount + 1;
        return;
      }
      finished = true;
      owner.coroutines.Remove(this);
    }
  }
}
