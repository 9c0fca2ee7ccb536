/*
 * An immutable pair of an index and a string value with value-based equality. Two instances are
 * equal when both the index and the value match, and the operators, Equals and GetHashCode all use
 * that same rule.
 */
using System;
using com.beltelor.GoogleAnalytics;

namespace com.beltelor.LORVARELGame.Analytics {
  /// <summary>
  /// Dimension is basically a value that will be sent to server along with the event.
  /// </summary>
  public class GADimension: IDimension, IIndexed, IEquatable<GADimension> {
    public uint index { get; }
    public readonly string value;

    public GADimension(uint index, string value) {
      this.index = index;
      this.value = value;
    }

    public bool Equals(GADimension other) {
      if (ReferenceEquals(other, null)) return false;
      if (ReferenceEquals(this, other)) return true;
      return index == other.index && string.Equals(value, other.value);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(obj, null)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // The exact runtime type must match, so an instance of a subclass is never equal to a plain
      // GADimension with the same fields.
      if (obj.GetType() != GetType()) return false;
      return Equals((GADimension) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Casting a large uint index to int can give a negative number. unchecked lets the
        // multiply and XOR wrap instead of throwing.
        return (int) index * 397 ^ value.GetHashCode();
      }
    }

    public static bool operator ==(GADimension left, GADimension right) {
      // The static object.Equals returns true for two nulls and false for one null, and otherwise
      // calls the overridden Equals.
      return Equals(left, right);
    }

    public static bool operator !=(GADimension left, GADimension right) {
      return !Equals(left, right);
    }

    public override string ToString() {
      return
        $"{nameof(GADimension)}[" +
        $"{nameof(index)}: {index}, " +
        $"{nameof(value)}: {value}" +
        "]";
    }
  }
}
