/*
 * Wraps a pixel position so it can be compared, hashed and printed as a value of its own; equality
 * and hash come straight from the Vector2.
 */
using System;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Components.MouseCursor {
  /// A point on the screen, in pixels.
  public struct ScreenPosition : IEquatable<ScreenPosition> {
    public readonly Vector2 position;

    public ScreenPosition(Vector2 position) { this.position = position; }

    public bool Equals(ScreenPosition other) => position.Equals(other.position);
    public override bool Equals(object obj) => obj is ScreenPosition && Equals((ScreenPosition) obj);
    public override int GetHashCode() => position.GetHashCode();
    public override string ToString() => $"{nameof(ScreenPosition)}{position}";
  }
}
