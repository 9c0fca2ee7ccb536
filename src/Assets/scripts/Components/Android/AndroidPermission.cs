/*
 * A ScriptableObject asset naming one Android permission, which the implied-permission list pairs
 * up. Two instances compare equal when their names match, and the hash depends only on the name,
 * so it agrees with Equals. Code can create one with create, which goes through Unity's
 * CreateInstance and then sets the name.
 */
using System;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Android {
  [CreateAssetMenu(menuName = "Build/Android/Android Permission")]
  public class AndroidPermission : ScriptableObject, IEquatable<AndroidPermission> {
    [SerializeField, NonEmpty]
    string _permissionName;
    public string permissionName => _permissionName;

    /// <summary>
    /// Unity builds the asset through CreateInstance, then the private field is filled in directly.
    /// </summary>
    public static AndroidPermission create(string name) {
      var perm = CreateInstance<AndroidPermission>();
      perm._permissionName = name;
      return perm;
    }

    public AndroidPermission(string _permissionName) {
      this._permissionName = _permissionName;
    }

    public override string ToString() { return $"{nameof(AndroidPermission)}(_permissionName: {_permissionName})"; }

    public override int GetHashCode() {
      unchecked {
        var hashCode = 0;
        // A null name hashes to 0; otherwise the result is the name's string hash.
        hashCode = (hashCode * 397) ^ (_permissionName == null ? 0 : _permissionName.GetHashCode());
        return hashCode;
      }
    }

    public bool Equals(AndroidPermission other) { return string.Equals(_permissionName, other._permissionName); }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (!(obj is AndroidPermission)) return false;
      return Equals((AndroidPermission) obj);
    }

    /// <summary>
    /// Goes through static object.Equals: two nulls are equal, and one null never equals a
    /// permission.
    /// </summary>
    public static bool operator ==(AndroidPermission left, AndroidPermission right) { return Equals(left, right); }
    public static bool operator !=(AndroidPermission left, AndroidPermission right) { return !Equals(left, right); }
  }
}
