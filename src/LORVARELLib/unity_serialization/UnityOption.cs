/*
 * Stores an Option as a flag and a value in serializable fields, so Unity can save it and the
 * inspector can edit it; the value field counts only while the flag is set.
 */
using System;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.unity_serialization {
  /// An Option that Unity can serialize and the inspector can edit.
  [Serializable]
  public class UnityOption<A> : Ref<Option<A>> {
    [SerializeField] bool _isSome;
    [SerializeField] A _value;

    public UnityOption() {}
    public UnityOption(Option<A> value) {
      _isSome = value.isSome;
      _value = value.__unsafeGetValue;
    }

    public bool isSome => _isSome;
    public A __unsafeGetValue => _value;
    public Option<A> value {
      // When _isSome is false, _value is kept but ignored.
      get => _isSome ? _value.some() : Option<A>.None;
      set { _isSome = value.isSome; _value = value.__unsafeGetValue; }
    }
  }

  /// <summary>
  /// Concrete subclasses give fields a non-generic type to declare.
  /// </summary>
  [Serializable] public class UnityOptionFloat : UnityOption<float> {}
  [Serializable] public class UnityOptionVector2 : UnityOption<Vector2> {}
  [Serializable] public class UnityOptionVector3 : UnityOption<Vector3> {}
  [Serializable] public class UnityOptionUInt : UnityOption<uint> {
    public UnityOptionUInt() {}
    public UnityOptionUInt(Option<uint> value) : base(value) {}
  }

  /// An Either that Unity can serialize and the inspector can edit.
  [Serializable]
  public class UnityEither<A, B> {
    [SerializeField] bool _isB;
    [SerializeField] A _a;
    [SerializeField] B _b;

    /// <summary>
    /// _isB picks the side; the other field is ignored.
    /// </summary>
    public Either<A, B> value => _isB ? Either<A, B>.Right(_b) : Either<A, B>.Left(_a);
  }
}
