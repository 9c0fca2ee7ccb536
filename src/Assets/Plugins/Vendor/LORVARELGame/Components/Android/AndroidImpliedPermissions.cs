/*
 * A ScriptableObject asset that holds a serialized list of Android permission pairs, each saying
 * that one permission is implied by another. The pairs are compared by value, so two pairs with
 * the same two permissions count as equal.
 */
using System;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Android {
  [CreateAssetMenu(menuName = "Build/Android/Android Implied Permissions")]
  public class AndroidImpliedPermissions : ScriptableObject {
    [Serializable]
    public class ImpliedPermission : IEquatable<ImpliedPermission> {
      [SerializeField] AndroidPermission _permission;
      [SerializeField] AndroidPermission _isImpliedBy;

      /// <summary>
      /// Private, so outside code can only build a pair through the two-argument constructor.
      /// </summary>
      ImpliedPermission() {}

      public ImpliedPermission(AndroidPermission _permission, AndroidPermission _isImpliedBy) {
        this._permission = _permission;
        this._isImpliedBy = _isImpliedBy;
      }

      public override string ToString() {
        return $"{nameof(ImpliedPermission)}(_permission: {_permission}, _isImpliedBy: {_isImpliedBy})";
      }

      /// <summary>
      /// Mixes both permissions' hashes with the multiplier 397, and a null field counts as 0.
      /// Overflow wraps because the block is unchecked.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ (_permission == null ? 0 : _permission.GetHashCode());
          hashCode = (hashCode * 397) ^ (_isImpliedBy == null ? 0 : _isImpliedBy.GetHashCode());
          return hashCode;
        }
      }

      /// <summary>
      /// Pairs are equal when both parts are equal by AndroidPermission.Equals, which compares
      /// permission names.
      /// </summary>
      public bool Equals(ImpliedPermission other) {
        return _permission.Equals(other._permission) &&
               _isImpliedBy.Equals(other._isImpliedBy);
      }

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (!(obj is ImpliedPermission)) return false;
        return Equals((ImpliedPermission) obj);
      }

      /// <summary>
      /// Goes through static object.Equals, so two nulls are equal and a null never equals a pair.
      /// </summary>
      public static bool operator ==(ImpliedPermission left, ImpliedPermission right) {
        return Equals(left, right);
      }

      public static bool operator !=(ImpliedPermission left, ImpliedPermission right) {
        return !Equals(left, right);
      }

      public AndroidPermission permission => _permission;
      public AndroidPermission isImpliedBy => _isImpliedBy;
    }

    [SerializeField] ImpliedPermission[] _permissions;
    public ImpliedPermission[] permissions => _permissions;
  }
}
