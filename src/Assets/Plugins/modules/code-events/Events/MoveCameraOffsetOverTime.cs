/*
 * Lets game code react to a camera offset request. Invoking the event publishes this component to
 * one static stream shared by all instances, and subscribers read offset and duration from it.
 */
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  [AdvancedInspector.Help(
    AdvancedInspector.HelpType.Info,
    "This is not a standalone code event, game code needs to support it."
  )]
  public class MoveCameraOffsetOverTime : CodeEvent {
    [FormerlySerializedAs("offset"), SerializeField]
    Vector3 _offset;

    [FormerlySerializedAs("duration"), SerializeField]
    float _duration = 1f;

    [PublicAPI]
    public static IObservable<MoveCameraOffsetOverTime> onEvent_ { get { return eventSubject; } }
    /// <summary>
    /// Static, so every MoveCameraOffsetOverTime in the scene pushes into the same subject.
    /// </summary>
    static readonly Subject<MoveCameraOffsetOverTime> eventSubject = new Subject<MoveCameraOffsetOverTime>();

    public override void onEvent() { eventSubject.push(this); }

    public Vector3 offset { get { return _offset; } }
    public float duration { get { return _duration; } }
  }

  /// <summary>
  /// Immutable value pairing a camera offset with a duration; equality and hashing use both fields.
  /// </summary>
  public struct CameraOffsetData : System.IEquatable<CameraOffsetData> {
    public readonly Vector3 offset;
    public readonly float duration;

    public CameraOffsetData(Vector3 offset, float duration) {
      this.offset = offset;
      this.duration = duration;
    }

    public override string ToString() => $"CameraOffsetData(offset: {offset}, duration: {duration})";

    public override int GetHashCode() {
      unchecked {
        int hashCode = 0;
        // Since hashCode starts at 0, this first step yields just the offset hash; the multiply by
        // 397 only mixes once duration is folded in. It runs unchecked, so overflow wraps instead
        // of throwing.
        hashCode = (hashCode * 397) ^ offset.GetHashCode();
        hashCode = (hashCode * 397) ^ duration.GetHashCode();
        return hashCode;
      }
    }

    public bool Equals(CameraOffsetData other) =>
      offset.Equals(other.offset) && duration.Equals(other.duration);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      // Null and objects of any other type compare unequal; a boxed CameraOffsetData is compared
      // field by field.
      return obj is CameraOffsetData && Equals((CameraOffsetData) obj);
    }

    public static bool operator ==(CameraOffsetData left, CameraOffsetData right) => left.Equals(right);
    public static bool operator !=(CameraOffsetData left, CameraOffsetData right) => !left.Equals(right);
  }
}
