/*
 * Defines value types for config version strings, for fetched config JSON with its source URL, and
 * for optional server IP geocoding, each with a binary serializer built by composing smaller
 * serializers. ConfigJsonWithURLAndCfgVer's serializer chains the serializers of
 * ConfigJsonWithURL, CfgVer and an optional GeocodeResult. The fetch descriptor structs pair
 * parsers with URL lists, and PromoImageUrls parses image paths against a base URL.
 * LORVARELCacheOpsBase writes and reads any value through the serializedRW a subclass supplies,
 * and erases the cached blob whenever reading or decoding it fails.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Logger;
using Config = com.beltelor.LORVARELLib.Configuration.Config;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Extensions;
using System.IO;
using com.beltelor.LORVARELGame.Data;

namespace com.beltelor.LORVARELGame.Configuration {
	/// <summary>
	/// Equality and hashing use only the wrapped int, so the hash is the value itself:
	/// CfgSubVer(3).GetHashCode() is 3.
	/// </summary>
	public struct CfgSubVer : IEquatable<CfgSubVer> {
		public readonly int value;

		public CfgSubVer(int value) {
			this.value = value;
		}

		public override string ToString() => $"{nameof(CfgSubVer)}({value})";

		public bool Equals(CfgSubVer other) => value == other.value;

		public override bool Equals(object obj) {
			if (obj == null) return false;
			// The type test runs before the cast, so a boxed value of another type yields false
			// rather than an InvalidCastException.
			return obj is CfgSubVer && Equals((CfgSubVer) obj);
		}

		public override int GetHashCode() => value;

		public static bool operator ==(CfgSubVer left, CfgSubVer right) => left.Equals(right);
		public static bool operator !=(CfgSubVer left, CfgSubVer right) => !left.Equals(right);
	}

	public struct CfgVer : IEquatable<CfgVer> {
		public readonly string value;

		public CfgVer(string value) {
			this.value = value;
		}

		public override string ToString() => $"{nameof(CfgVer)}({value})";

		/// <summary>
		/// The static string.Equals accepts nulls, so two CfgVer values with null strings are
		/// equal, and the hash below gives both of them 0.
		/// </summary>
		public bool Equals(CfgVer other) => string.Equals(value, other.value);

		public override bool Equals(object obj) {
			if (obj == null) return false;
			return obj is CfgVer && Equals((CfgVer) obj);
		}

		public override int GetHashCode() => value != null ? value.GetHashCode() : 0;

		public static bool operator ==(CfgVer left, CfgVer right) => left.Equals(right);
		public static bool operator !=(CfgVer left, CfgVer right) => !left.Equals(right);

		/// <summary>
		/// Stored as a plain string; the mapping wraps every decoded string in Some, so reading
		/// fails only if the string itself can't be read.
		/// </summary>
		public static readonly ISerializedRW<CfgVer> serializedRW = 
			SerializedRW.map(
				SerializedRW.str, s => new CfgVer(s).some(), 
				cfgVer => cfgVer.value
			);
	}

	public struct ConfigJsonWithURL : IEquatable<ConfigJsonWithURL> {
		public readonly string json;
		public readonly ConfigFetcher.UrlWithContext url;

		public ConfigJsonWithURL(string json, ConfigFetcher.UrlWithContext url) {
			this.json = json;
			this.url = url;
		}

		public override string ToString() => $"{nameof(ConfigJsonWithURL)}[{url}, {nameof(json)}={json}]";

		public bool Equals(ConfigJsonWithURL other) => string.Equals(json, other.json) && url.Equals(other.url);

		public override bool Equals(object obj) {
			if (obj == null) return false;
			return obj is ConfigJsonWithURL && Equals((ConfigJsonWithURL) obj);
		}

		/// <summary>
		/// Multiplication binds tighter than XOR, so this is (jsonHash * 397) ^ urlHash; with null
		/// json it reduces to the URL's hash.
		/// </summary>
		public override int GetHashCode() => (json != null ? json.GetHashCode() : 0) * 397 ^ url.GetHashCode();

		public static bool operator ==(ConfigJsonWithURL left, ConfigJsonWithURL right) => left.Equals(right);
		public static bool operator !=(ConfigJsonWithURL left, ConfigJsonWithURL right) => !left.Equals(right);

		public static readonly ISerializedRW<ConfigJsonWithURL> serializedRW =
			SerializedRW.and(
				SerializedRW.str, ConfigFetcher.UrlWithContext.serializedRW,
				(json, url) => new ConfigJsonWithURL(json, url),
				_ => _.json, _ => _.url
			);
	}

	public struct ConfigJsonWithURLAndCfgVer : IEquatable<ConfigJsonWithURLAndCfgVer> {
		public readonly ConfigJsonWithURL configJson;
		public readonly CfgVer version;
		public readonly Option<ServerIPGeocodingResult> ipGeocoding;

		public ConfigJsonWithURLAndCfgVer(
			ConfigJsonWithURL configJson, CfgVer version, Option<ServerIPGeocodingResult> ipGeocoding
		) {
			this.configJson = configJson;
			this.version = version;
			this.ipGeocoding = ipGeocoding;
		}

		public override string ToString() =>
			$"{nameof(ConfigJsonWithURLAndCfgVer)}(" +
			$"{nameof(configJson)}: {configJson}, " +
			$"{nameof(version)}: {version}, " +
			$"{nameof(ipGeocoding)}: {ipGeocoding})";

		/// <summary>
		/// Each step multiplies by 397 and XORs in the next field; starting at 0, the first step
		/// leaves just the configJson hash.
		/// </summary>
		public override int GetHashCode() {
			var hash = 0;
			hash = hash * 397 ^ configJson.GetHashCode();
			hash = hash * 397 ^ version.GetHashCode();
			hash = hash * 397 ^ ipGeocoding.GetHashCode();
			return hash;
		}

		public bool Equals(ConfigJsonWithURLAndCfgVer other) =>
			configJson.Equals(other.configJson)
			&& version.Equals(other.version)
			&& ipGeocoding.Equals(other.ipGeocoding);

		public override bool Equals(object obj) {
			if (obj == null) return false;
			return obj is ConfigJsonWithURLAndCfgVer && Equals((ConfigJsonWithURLAndCfgVer) obj);
		}

		public static bool operator ==(ConfigJsonWithURLAndCfgVer left, ConfigJsonWithURLAndCfgVer right) => left.Equals(right);
		public static bool operator !=(ConfigJsonWithURLAndCfgVer left, ConfigJsonWithURLAndCfgVer right) => !left.Equals(right);

		/// <summary>
		/// Only the inner GeocodeResult is serialized: reading wraps it in ServerIPGeocodingResult,
		/// writing unwraps it with .result, and SerializedRW.opt carries the absent case.
		/// </summary>
		public static readonly ISerializedRW<ConfigJsonWithURLAndCfgVer> serializedRW =
			SerializedRW.and(
				ConfigJsonWithURL.serializedRW, CfgVer.serializedRW, SerializedRW.opt(GeocodeResult.serializedRW),
				(json, version, ipGeocoding) => new ConfigJsonWithURLAndCfgVer(
					json, version, ipGeocoding.map(a => new ServerIPGeocodingResult(a))
				),
				a => a.configJson, a => a.version, a => a.ipGeocoding.map(g => g.result)
			);
	}

	public struct GameConfigFetchInfo<A> {
		public readonly Config.Parser<object, A> parser;
		public readonly ImmutableArray<string> urls;
		public GameConfigFetchInfo(Config.Parser<object, A> parser, ImmutableArray<string> urls) {
			this.parser = parser;
			this.urls = urls;
		}
	}

	public struct ConfigInfo<A> {
		public readonly CfgVer version;
		public readonly GameConfigFetchInfo<A> game;
		public readonly ImmutableArray<string> lorvarelGame;
		public readonly float fetchTimeoutS;
		
		public ConfigInfo(
			CfgVer version, GameConfigFetchInfo<A> game, ImmutableArray<string> lorvarelGame, float fetchTimeoutS
		) {
			this.version = version;
			this.game = game;
			this.lorvarelGame = lorvarelGame;
			this.fetchTimeoutS = fetchTimeoutS;
		}
	}

	public struct PromoImageUrls {
		public readonly Url      main;
		public readonly Url      thumbnail;
    
		public PromoImageUrls(Url main, Url thumbnail) {
			this.main      = main;
			this.thumbnail = thumbnail;
		}

		/// <summary>
		/// Reads the "main" and "thumb" keys as URI-escaped URLs and joins each onto baseUrl with
		/// Url's + operator; the path argument is not used.
		/// </summary>
		public static Config.Parser<object, PromoImageUrls> parser(Url baseUrl) =>
			Config.configPathedParser("main", Config.uriEscapedUrlParser)
				.and(Config.configPathedParser("thumb", Config.uriEscapedUrlParser))
				.map((path, t) => new PromoImageUrls(baseUrl + t._1, baseUrl + t._2));
	}

	/// <summary>
	/// Subclasses only provide serializedRW; store, read and delete are shared and report blob
	/// errors through the log.
	/// </summary>
	public abstract class LORVARELCacheOpsBase<A> {
		public abstract ISerializedRW<A> serializedRW { get; }

		public void store(ICachedBlob<byte[]> blob, A cfgSrc, ILog log) {
			// A write failure whose exception is an IOException with "Disk full." in its message
			// is left unlogged; any other failure logs a warning.
			blob.store(serializedRW.serialize(cfgSrc).toArray()).voidFold(
				_ => {
					if (log.isInfo()) log.info($"Fetched config cached to {blob}");
				}, e => {
					// The as cast gives null for other exception types, so maybeIOE is empty and
					// exists returns false, letting the warning through.
					var maybeIOE = F.opt(e as IOException);
					if (!maybeIOE.exists(_e => _e.Message.Contains("Disk full.")) && log.isWarn())
						log.warn($"Can't cache fetched config to {blob}: {e}");
				}
			);
		}

		public Option<A> read(ICachedBlob<byte[]> blob, ILog log) {
			// The loop body returns, so at most one read result is used; if read yields nothing,
			// the method falls through to None.
			foreach (var t in blob.read()) {
				// A failed read and a failed decode both become a Left error string, and flatten
				// merges the nested Either into one.
				var result = t.toEither.map(
					e => $"Reading file failed: {e}",
					r => {
						return serializedRW
							.deserialize(r, 0)
							.map(a => a.value)
							.toRight($"Can't deserialize {r} as {typeof(A)}");
					}
				).flatten();

				foreach (var error in result.leftValue) {
					if (log.isInfo())
						log.info(
							$"Reading cached config from {blob} failed, will erase. Error was: {error}"
						);
					// Erasing the unreadable blob keeps the next read from hitting the same bad
					// data; the method then returns None because the result is a Left.
					delete(blob, log);
				}
				return result.rightValue;
			}
			return F.none<A>();
		}

		public void delete(ICachedBlob blob, ILog log) {
			// A failed clear is only logged at info level; the caller is not told.
			foreach (var e in blob.clear().exception) {
				if (log.isInfo())
					log.info(
						$"Deleting corrupt cached config from {blob} failed. Error was: {e}"
					);
			}
		}
	}
}
