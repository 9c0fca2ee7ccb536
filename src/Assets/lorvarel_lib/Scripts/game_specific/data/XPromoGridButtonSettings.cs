/*
 * Describes one grid button entry read from config: display texts, a package identifier, icon and
 * game URLs, promo image pairs, optional country and app whitelists, optional tracking URLs and an
 * ad flag. The constructor is private, so values come only from parser(baseUrl), which reads each
 * key from a config object and builds the struct in one step.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame.Configuration;

namespace com.beltelor.LORVARELGame.Data {
	public struct XPromoGridButtonSettings {
		public readonly Url iconUrl;

		public readonly Url gameUrl;

		public readonly string description;

		public readonly string name;

		public readonly string tagLine;

		public readonly string bundleIdentifier;

		public readonly ImmutableArray<PromoImageUrls> promoImageUrls;

		/// <summary>
		/// None and an empty list are separate values; nothing here turns one into the other.
		/// </summary>
		public readonly Option<ImmutableList<string>> countryWhitelist;

		public readonly Option<ImmutableList<string>> appWhitelist;

		public readonly Option<Url> trackingIconView;

		public readonly Option<Url> trackingIconClick;

		public readonly bool isAd;

		private XPromoGridButtonSettings(
			ImmutableArray<PromoImageUrls> promoImageUrls, Url iconUrl, string description, string name, string tagLine,
			string bundleIdentifier, Url gameUrl, Option<ImmutableList<string>> countryWhitelist, Option<ImmutableList<string>> appWhitelist, 
			Option<Url> trackingIconView, Option<Url> trackingIconClick, bool isAd
		) {
			this.promoImageUrls = promoImageUrls;
			this.iconUrl = iconUrl;
			this.description = description;
			this.name = name;
			this.tagLine = tagLine;
			this.gameUrl = gameUrl;
			this.bundleIdentifier = bundleIdentifier;
			this.countryWhitelist = countryWhitelist;
			this.appWhitelist = appWhitelist;
			this.trackingIconView = trackingIconView;
			this.trackingIconClick = trackingIconClick;
			this.isAd = isAd;
		}

		/// <summary>
		/// Built once per type and reused for each optional key, rather than rebuilt on every
		/// parse.
		/// </summary>
		private static readonly Config.Parser<object, Option<Url>> optionUrlParser =
			Config.opt(Config.urlParser);
		private static readonly Config.Parser<object, Option<ImmutableList<string>>> optionImmutableListStringParser =
			Config.opt(Config.immutableListParser(Config.stringParser));

		/// <summary>
		/// Only the promo images are resolved against baseUrl; "icon" and "url" are parsed as
		/// given, the icon with URI-escaping and the game URL without.
		/// </summary>
		public static Config.Parser<object, XPromoGridButtonSettings> parser(Url baseUrl) {
			return Config.configParser.flatMapTry((path, cfg) => {
				// Scalar keys are read before the constructor call; the list, optional and boolean
				// keys are read while its arguments are evaluated left to right.
				var name = cfg.getString("name");
				var iconUrl = cfg.get("icon", Config.uriEscapedUrlParser);
				var description = cfg.getString("description");
				var tagLine = cfg.getString("tag-line");
				var bundleIdentifier = cfg.getString("pkg");
				var gameUrl = cfg.get("url", Config.urlParser);

				// Arguments follow the constructor's parameter order, not the field order: promo
				// images first, and gameUrl after bundleIdentifier.
				return new XPromoGridButtonSettings(
					cfg.getList("promo-pics", PromoImageUrls.parser(baseUrl)).ToImmutableArray(), 
					iconUrl, description, name, tagLine, bundleIdentifier, gameUrl,
					cfg.get("country-whitelist", optionImmutableListStringParser),
					cfg.get("app-whitelist", optionImmutableListStringParser),
					cfg.get("tracking-url-icon-view", optionUrlParser), 
					cfg.get("tracking-url-icon-click", optionUrlParser),
					cfg.getBool("is-ad")
				);
			});
		}

		/// <summary>
		/// Promo images are joined with ", " inside brackets by mkStringEnum; the other fields use
		/// their own ToString.
		/// </summary>
		public override string ToString() {
			return
				$"{nameof(XPromoGridButtonSettings)}[" +
				$"{nameof(iconUrl)}: {iconUrl}, " +
				$"{nameof(description)}: {description}, " +
				$"{nameof(name)}: {name}, " +
				$"{nameof(tagLine)}: {tagLine}, " +
				$"{nameof(gameUrl)}: {gameUrl}, " +
				$"{nameof(bundleIdentifier)}: {bundleIdentifier}, " +
				$"{nameof(promoImageUrls)}: {promoImageUrls.mkStringEnum(", ", "[", "]")}, " +
				$"{nameof(countryWhitelist)}: {countryWhitelist}, " +
				$"{nameof(trackingIconView)}: {trackingIconView}, " +
				$"{nameof(trackingIconClick)}: {trackingIconClick}, " + 
				$"{nameof(isAd)}: {isAd}" +
				$"]";
		}
	}
}
