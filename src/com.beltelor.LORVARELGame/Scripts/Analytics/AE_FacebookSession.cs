/*
 * Describes a Facebook "session" event that carries a session number and a day. It has value
 * equality, so two instances with the same pair compare equal and hash alike.
 */
using System;
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELGame.FacebookCore;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_FacebookSession : IFacebookEvent, IAnalyticsEvent, IEquatable<AE_FacebookSession> {
		readonly int sessionNumber;
		readonly int day;

		/// <summary>
		/// A new FacebookData with two integer parameters is built on every read; nothing is
		/// cached.
		/// </summary>
		public IFacebookData facebookData {
			get { return new FacebookData( 
				"session",
				ImmutableArray.Create( FacebookEventParameter.a(
	                "session_number", sessionNumber
	            ), 
	            FacebookEventParameter.a(
					"day", day
				)
	            ) 
			); 
	    }}

		public AE_FacebookSession(int sessionNumber, int day) {
			this.sessionNumber = sessionNumber;
			this.day = day;
		}

		public override string ToString() =>
			$"AE_FacebookSession(sessionNumber: {sessionNumber}, day: {day})";

		/// <summary>
		/// Seed 0, then multiply by 397 and XOR in each field. For example, sessionNumber 2 and day
		/// 3 give 0*397^2 = 2, then 2*397 = 794, and 794^3 = 793. unchecked lets the multiplication
		/// wrap instead of throwing.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				var hashCode = 0;
				hashCode = (hashCode * 397) ^ sessionNumber;
				hashCode = (hashCode * 397) ^ day;
				return hashCode;
			}
		}

		/// <summary>
		/// other must not be null here, because its fields are read directly; the null case is
		/// handled by Equals(object) and the operators.
		/// </summary>
		public bool Equals(AE_FacebookSession other) =>
			sessionNumber == other.sessionNumber && day == other.day;

		public override bool Equals(object obj) {
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj is AE_FacebookSession && Equals((AE_FacebookSession) obj);
		}

		/// <summary>
		/// The static object.Equals returns true when both sides are null and false when only one
		/// is; otherwise it calls Equals(object).
		/// </summary>
		public static bool operator ==(AE_FacebookSession left, AE_FacebookSession right) => Equals(left, right);
		public static bool operator !=(AE_FacebookSession left, AE_FacebookSession right) => !Equals(left, right);
	}
}
