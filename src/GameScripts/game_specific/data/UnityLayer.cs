/*
 * Pairs a Unity layer or sorting layer name with its number and converts either one implicitly to
 * int, so they pass wherever an int is taken.
 */
using System;

namespace com.beltelor.LORVARELGame.Data {
	public struct UnityLayer {
		public readonly string name;
		public readonly int index;
		public readonly int mask;

		public UnityLayer(string name, int index) {
			this.name = name;
			this.index = index;
			// Bit mask for the index: index 8 gives 256; C# uses only the low five bits of the
			// shift count, so index 32 gives 1.
			this.mask = 1 << index;
		}

		/// <summary>
		/// Converts to the index, not the mask.
		/// </summary>
		public static implicit operator int(UnityLayer layer) => layer.index;
	}

	public class UnitySortingLayer : IEquatable<UnitySortingLayer> {
		public readonly string name;
		public readonly int id;

		public static implicit operator int(UnitySortingLayer layer) => layer.id;
		public static implicit operator string(UnitySortingLayer layer) => layer.name;

		public UnitySortingLayer(string name, int id) {
			this.name = name;
			this.id = id;
		}

		public override string ToString() => $"UnitySortingLayer(name: {name}, id: {id})";

		public override int GetHashCode() {
			var hash = 0;
			hash = hash * 397 ^ (name == null ? 0 : name.GetHashCode());
			hash = hash * 397 ^ id;
			return hash;
		}

		public bool Equals(UnitySortingLayer other) => string.Equals(name, other.name) && id == other.id;

		public override bool Equals(object obj) {
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj is UnitySortingLayer && Equals((UnitySortingLayer) obj);
		}

		/// <summary>
		/// Static object.Equals handles null and same-reference operands before calling the virtual
		/// Equals, so a null on one side gives false and two nulls give true.
		/// </summary>
		public static bool operator ==(UnitySortingLayer left, UnitySortingLayer right) => Equals(left, right);
		public static bool operator !=(UnitySortingLayer left, UnitySortingLayer right) => !Equals(left, right);
	}
}
