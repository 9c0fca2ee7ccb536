/*
 * Code events that overwrite one property of a target transform: local or world position, local or
 * world rotation, or local scale. The new value comes either from another transform or from a
 * fixed vector that can be relative. The base class resolves the value, and each subclass chooses
 * the property and the getter.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  public abstract class TransformSetterBase : CodeEvent {
    [SerializeField, NotNull]
    protected Transform target;

    [Serializable]
    protected struct TransformValue {
      [SerializeField, NotNull]
      Transform target;

      [SerializeField] bool isLocal;
      
      /// <summary>
      /// isLocal selects the source space only. It is independent of the target property written,
      /// so a world source can feed a local target.
      /// </summary>
      public Vector3 getPosition => isLocal ? target.localPosition : target.position;

      public Vector3 getRotation => isLocal ? target.localEulerAngles : target.eulerAngles;

      /// <summary>
      /// The world reading uses lossyScale, which TransformSetScale writes into localScale.
      /// </summary>
      public Vector3 getScale => isLocal ? target.localScale : target.lossyScale;
    }

    [Serializable]
    protected struct Vector3Value {
      [SerializeField] Vector3 _value;
      [SerializeField] bool _isRelative;

      public Vector3 value => _value;
      public bool isRelative => _isRelative;
    }

    [Serializable]
    protected class UnityEitherTransformValueVector3Value : UnityEither<TransformValue, Vector3Value> { }

    [SerializeField] protected UnityEitherTransformValueVector3Value value;

    /// <summary>
    /// A Transform value is read through the supplied getter. A vector is either absolute or added
    /// to startingValue; for example, relative (0, 1, 0) on a start of (2, 0, 0) gives (2, 1, 0).
    /// </summary>
    protected Vector3 getValue(Vector3 startingValue, Func<TransformValue, Vector3> transformValueGetter) =>
      value.value.fold(
        t => transformValueGetter(t),
        v => v.isRelative ? v.value + startingValue : v.value
      );
  }

  [AddComponentMenu("")]
  public class TransformSetLocalPosition : TransformSetterBase {
    public override void onEvent() =>
      target.localPosition = getValue(target.localPosition, t => t.getPosition);
  }

  [AddComponentMenu("")]
  public class TransformSetLocalRotation : TransformSetterBase {
    /// <summary>
    /// Relative rotations add Euler angles component-wise.
    /// </summary>
    public override void onEvent() => target.localEulerAngles =
      getValue(target.localEulerAngles, t => t.getRotation);
  }

  public class TransformSetWorldPosition : TransformSetterBase {
    public override void onEvent() => target.position =
      getValue(target.position, t => t.getPosition);
  }

  public class TransformSetWorldRotation : TransformSetterBase {
    public override void onEvent() => target.eulerAngles =
      getValue(target.eulerAngles, t => t.getRotation);
  }

  [AddComponentMenu("")]
  public class TransformSetScale : TransformSetterBase {
    public override void onEvent() => target.localScale =
      getValue(target.localScale, t => t.getScale);
  }
}
