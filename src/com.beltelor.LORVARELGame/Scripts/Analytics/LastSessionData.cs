/*
 * Holds the last bootup and last activity times as an immutable value. It is updated by making
 * copies with one field replaced, and it is persisted through serializedRW.
 */
using System;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.LORVARELGame.Analytics {
	public struct LastSessionData : IEquatable<LastSessionData> {
		public readonly DateTime lastBootup, lastActivity;

		/// <summary>
		/// DateTime.Now is read once and used for both fields, so a fresh value starts with
		/// identical bootup and activity times in local time.
		/// </summary>
		public static LastSessionData now {
			get {
				var now = DateTime.Now;
				return new LastSessionData(now, now);
			}
		}

		/// <summary>
		/// The constructor is private, so values come only from now, the with methods or
		/// serializedRW.
		/// </summary>
		LastSessionData(DateTime lastBootup, DateTime lastActivity) {
			this.lastBootup = lastBootup;
			this.lastActivity = lastActivity;
		}

		public override string ToString() =>
			$"{nameof(LastSessionData)}[{nameof(lastBootup)}: {lastBootup}, {nameof(lastActivity)}: {lastActivity}]";

		public bool Equals(LastSessionData other) =>
			lastBootup.Equals(other.lastBootup) && lastActivity.Equals(other.lastActivity);

		/// <summary>
		/// A null obj or an obj of another type returns false. A boxed LastSessionData is unboxed
		/// and then compared field by field.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null) return false;
			return obj is LastSessionData && Equals((LastSessionData) obj);
		}

		public override int GetHashCode() {
			unchecked {
				return (lastBootup.GetHashCode() * 397) ^ lastActivity.GetHashCode();
			}
		}

		public static bool operator ==(LastSessionData left, LastSessionData right) => left.Equals(right);
		public static bool operator !=(LastSessionData left, LastSessionData right) => !left.Equals(right);

		/// <summary>
		/// Each method returns a new value with one field replaced and leaves this one unchanged.
		/// </summary>
		public LastSessionData withLastBootup(DateTime lastBootup) => new LastSessionData(lastBootup, lastActivity);
		public LastSessionData withLastActivity(DateTime lastActivity) => new LastSessionData(lastBootup, lastActivity);

		/// <summary>
		/// The two dateTime serializers pair with the constructor arguments and the two getters by
		/// position: the first is lastBootup and the second is lastActivity. Swapping either list
		/// would exchange the fields when values are read back.
		/// </summary>
		public static readonly ISerializedRW<LastSessionData> serializedRW = SerializedRW.and(
			SerializedRW.dateTime, SerializedRW.dateTime,
			(lastBootup, lastActivity) => new LastSessionData(lastBootup, lastActivity),
			lsd => lsd.lastBootup,
			lsd => lsd.lastActivity
		);
	}
}
