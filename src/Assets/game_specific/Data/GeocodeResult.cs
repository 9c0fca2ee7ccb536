/*
 * Holds a country code and tags it by source: DeviceGeocodingResult and ServerIPGeocodingResult
 * both wrap the same GeocodeResult, so the compiler keeps device and server results apart though
 * they carry the same data. Equality and hashing go down to the country code string, and the
 * wrappers delegate to it. Only GeocodeResult has a serializer, written as a plain string; a
 * wrapper is added or removed by whoever stores it.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Data {
	public struct GeocodeResult: IEquatable<GeocodeResult> {
		public readonly string countryCode;

		/// <summary>
		/// Every decoded string becomes a GeocodeResult; no check is made on its form.
		/// </summary>
		public static readonly ISerializedRW<GeocodeResult> serializedRW =
			SerializedRW.map(
				SerializedRW.str,
				s => new GeocodeResult(s).some(),
				geo => geo.countryCode
			);

		public GeocodeResult(string countryCode) {
			this.countryCode = countryCode;
		}

		public override string ToString() => $"{nameof(GeocodeResult)}({nameof(countryCode)}: {countryCode})";

		/// <summary>
		/// Since 0 * 397 is 0, the hash is just the string's hash, or 0 for null, matching Equals
		/// where two nulls are equal.
		/// </summary>
		public override int GetHashCode() {
			var hash = 0;
			hash = hash * 397 ^ (countryCode == null ? 0 : countryCode.GetHashCode());
			return hash;
		}

		/// <summary>
		/// string.Equals compares ordinally, so codes differing only in case are not equal.
		/// </summary>
		public bool Equals(GeocodeResult other) => string.Equals(countryCode, other.countryCode);

		public override bool Equals(object obj) {
			if (obj == null) return false;
			return obj is GeocodeResult && Equals((GeocodeResult) obj);
		}

		public static bool operator ==(GeocodeResult left, GeocodeResult right) => left.Equals(right);
		public static bool operator !=(GeocodeResult left, GeocodeResult right) => !left.Equals(right);
	}

	public struct DeviceGeocodingResult : IEquatable<DeviceGeocodingResult> {
		public readonly GeocodeResult result;

		public DeviceGeocodingResult(GeocodeResult result) {
			this.result = result;
		}

		public override string ToString() {
			return
				$"{nameof(DeviceGeocodingResult)}({nameof(result)}: {result})";
		}

		public override int GetHashCode() {
			var hash = 0;
			// The hash reduces to the inner result's hash, so a device and a server result with
			// the same code hash alike, yet they never compare equal because they are different
			// types.
			hash = hash * 397 ^ result.GetHashCode();
			return hash;
		}

		public bool Equals(DeviceGeocodingResult other) => result.Equals(other.result);

		public override bool Equals(object obj) {
			if (obj == null) return false;
			return obj is DeviceGeocodingResult && Equals((DeviceGeocodingResult) obj);
		}

		public static bool operator ==(DeviceGeocodingResult left, DeviceGeocodingResult right) => left.Equals(right);
		public static bool operator !=(DeviceGeocodingResult left, DeviceGeocodingResult right) => !left.Equals(right);
	}

	public struct ServerIPGeocodingResult : IEquatable<ServerIPGeocodingResult> {
		public readonly GeocodeResult result;

		public ServerIPGeocodingResult(GeocodeResult result) {
			this.result = result;
		}

		public override string ToString() {
			return
				$"{nameof(ServerIPGeocodingResult)}({nameof(result)}: {result})";
		}

		public override int GetHashCode() {
			var hash = 0;
			hash = hash * 397 ^ result.GetHashCode();
			return hash;
		}

		public bool Equals(ServerIPGeocodingResult other) => result.Equals(other.result);

		public override bool Equals(object obj) {
			if (obj == null) return false;
			return obj is ServerIPGeocodingResult && Equals((ServerIPGeocodingResult) obj);
		}

		public static bool operator ==(ServerIPGeocodingResult left, ServerIPGeocodingResult right) => left.Equals(right);
		public static bool operator !=(ServerIPGeocodingResult left, ServerIPGeocodingResult right) => !left.Equals(right);
	}
}
