/*
 * Holds the remaining ad network settings plus two helpers. TieredAdNet<A> is an eight-slot
 * container whose map builds a new container by passing each slot and its zero-based index to a
 * mapper, so per-tier settings are transformed in one call; the static TieredAdNet.a is the
 * factory map uses. Two parsers turn config strings into enums: the ad size parser returns an
 * Option and is chained onto the config string parser through flatMap, while the interstitial skip
 * parser logs an error and falls back to Default. The remaining structs and the class are
 * immutable field holders, some with value equality.
 */
using System;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Configuration {
  public class TieredAdNet<A> {
    /// <summary>
    /// Exactly eight slots named by position, with no indexer, so code reading a tier by number
    /// must pick the matching field.
    /// </summary>
    public readonly A _1, _2, _3, _4, _5, _6, _7, _8;

    public TieredAdNet(A _1, A _2, A _3, A _4, A _5, A _6, A _7, A _8) {
      this._1 = _1;
      this._2 = _2;
      this._3 = _3;
      this._4 = _4;
      this._5 = _5;
      this._6 = _6;
      this._7 = _7;
      this._8 = _8;
    }

    /// <summary>
    /// Calls mapper on slots _1 to _8 with indexes 0 to 7, so _3 gets index 2, and wraps the eight
    /// results in a new container while the original stays untouched. Arguments evaluate left to
    /// right, so a mapper with side effects sees the tiers in ascending order.
    /// </summary>
    public TieredAdNet<B> map<B>(Fn<A, int, B> mapper) => TieredAdNet.a(
      mapper(_1, 0), mapper(_2, 1), mapper(_3, 2), mapper(_4, 3),
      mapper(_5, 4), mapper(_6, 5), mapper(_7, 6), mapper(_8, 7)
    );

    public override String ToString() {
      // nameof yields the plain name without type arguments, so every instance prints as
      // TieredAdNet[...] whatever A is.
      return $"{nameof(TieredAdNet)}[{nameof(_1)}: {_1}, " +
                                  $"{nameof(_2)}: {_2}, " +
                                  $"{nameof(_3)}: {_3}, " +
                                  $"{nameof(_4)}: {_4}, " +
                                  $"{nameof(_5)}: {_5}, " +
                                  $"{nameof(_6)}: {_6}, " +
                                  $"{nameof(_7)}: {_7}, " +
                                  $"{nameof(_8)}: {_8}]";
    }
  }

  public static class TieredAdNet {
    /// <summary>
    /// Lets the type argument be inferred from the eight values, which a constructor call cannot
    /// do.
    /// </summary>
    public static TieredAdNet<A> a<A>(A _1, A _2, A _3, A _4, A _5, A _6, A _7, A _8) =>
      new TieredAdNet<A>(_1, _2, _3, _4, _5, _6, _7, _8);
  }

  /// <summary>
  /// Immutable banner settings: an app key, a banner size from the ad size enum and a preload flag.
  /// </summary>
  public struct AmazonCfg {
    public readonly String appKey;
    public readonly AmazonAdSize bannerSize;
    public readonly bool preloadBanners;

    public AmazonCfg(string appKey, AmazonAdSize bannerSize, bool preloadBanners) {
      this.appKey = appKey;
      this.bannerSize = bannerSize;
      this.preloadBanners = preloadBanners;
    }

    public override String ToString() {
      return $"{nameof(AmazonCfg)}[{nameof(appKey)}: {appKey}, " +
                                  $"{nameof(bannerSize)}: {bannerSize}, " +
                                  $"{nameof(preloadBanners)}: {preloadBanners}, ]";
    }
  }

  public static class AmazonAdSize_ {
    /// <summary>
    /// Chains the library's string parser into parse via flatMap, so a field must first read as a
    /// string and is then matched against the size names below.
    /// </summary>
    public static Config.Parser<object, AmazonAdSize> parser =
      Config.stringParser.flatMap(parse);
    
      /// <summary>
      /// Exact, case-sensitive match on the config text: "728x90" gives SIZE_728x90, while
      /// "728X90", an empty string, null or any other text gives None rather than a default size.
      /// </summary>
      public static Option<AmazonAdSize> parse(string size) {
        switch (size) {
          case "320x50":    return AmazonAdSize.SIZE_320x50.some();
          case "300x250":   return AmazonAdSize.SIZE_300x250.some();
          case "600x90":    return AmazonAdSize.SIZE_600x90.some();
          case "728x90":    return AmazonAdSize.SIZE_728x90.some();
          case "1024x50":   return AmazonAdSize.SIZE_1024x50.some();
          case "auto_scale_width": return AmazonAdSize.SIZE_AUTO.some();
          case "auto_no_scale": return AmazonAdSize.SIZE_AUTO_NO_SCALE.some();
          default: return Option<AmazonAdSize>.None;
      }
    }
  }

  public struct InneractiveCfg {
    public enum Gender {
      MALE, FEMALE
    }

    public readonly string bannerAppId;
    public readonly string interstitialAppId;
    public readonly int bannerRefreshInterval;
    /// <summary>
    /// An Option, so keywords can be absent rather than set to an empty string.
    /// </summary>
    public readonly Option<string> keywords;
    public readonly bool isPortrait;
    public readonly bool preloadBanner;
    /// <summary>
    /// A Mode from the skip parser below, which maps unknown text to Default.
    /// </summary>
    public readonly InneractiveInterstitialSkip.Mode skipMode;

    /// <summary>
    /// Parameter order differs from field order: skipMode comes before preloadBanner here, so
    /// positional callers must follow this list.
    /// </summary>
    public InneractiveCfg(
      string bannerAppId, string interstitialAppId, int bannerRefreshInterval,
      Option<string> keywords, bool isPortrait, InneractiveInterstitialSkip.Mode skipMode,
      bool preloadBanner
    ) {
      this.bannerAppId = bannerAppId;
      this.interstitialAppId = interstitialAppId;
      this.bannerRefreshInterval = bannerRefreshInterval;
      this.keywords = keywords;
      this.isPortrait = isPortrait;
      this.skipMode = skipMode;
      this.preloadBanner = preloadBanner;
    }

    public override String ToString() {
      return $"{nameof(InneractiveCfg)}[{nameof(bannerAppId)}: {bannerAppId}, " +
                                       $"{nameof(interstitialAppId)}: {interstitialAppId}, " +
                                       $"{nameof(bannerRefreshInterval)}: {bannerRefreshInterval}, " +
                                       $"{nameof(keywords)}: {keywords}, " +
                                       $"{nameof(isPortrait)}: {isPortrait}, " +
                                       $"{nameof(skipMode)}: {skipMode}, " +
                                       $"{nameof(preloadBanner)}: {preloadBanner}]";
    }
  }
  
  public static class InneractiveInterstitialSkip {
    /// <summary>
    /// Default is the first member and so has value 0, which makes an uninitialised Mode equal
    /// Default as well, matching the fallback in parse.
    /// </summary>
    public enum Mode { Default, MinTime, Immediately, Disabled }

    /// <summary>
    /// Maps the four lowercase hyphenated texts to modes by exact match; anything else, including a
    /// capitalised "Default" or null, is logged as an error through Log.d and yields Default, so
    /// bad text never makes this method throw on its own.
    /// </summary>
    public static Mode parse(string s) {
      switch (s) {
        case "default": return Mode.Default;
        case "min-time": return Mode.MinTime;
        case "immediately": return Mode.Immediately;
        case "disabled": return Mode.Disabled;
        default:
          Log.d.error(s + " could not be parsed to " + nameof(Mode) + " at " + 
                      nameof(InneractiveInterstitialSkip) + ". " + "Setting to " + Mode.Default);
          return Mode.Default;
      }
    }
  }

  public struct MoPubCfg {
    public readonly string bannerAdId;
    /// <summary>
    /// Tablet variants sit beside each phone id; this struct only holds both and does not choose
    /// between them.
    /// </summary>
    public readonly string tabletBannerAdId;
    public readonly string interstitialAdId;
    public readonly string tabletInterstitialAdId;
    public readonly string rewardedAdId;
    public readonly string tabletRewardedAdId;
    public readonly bool preloadBanners;

    public MoPubCfg(
      string bannerAdId, string tabletBannerAdId,
      string interstitialAdId, string tabletInterstitialAdId,
      string rewardedAdId, string tabletRewardedAdId,
      bool preloadBanners
    ) {
      this.bannerAdId = bannerAdId;
      this.tabletBannerAdId = tabletBannerAdId;
      this.interstitialAdId = interstitialAdId;
      this.tabletInterstitialAdId = tabletInterstitialAdId;
      this.rewardedAdId = rewardedAdId;
      this.tabletRewardedAdId = tabletRewardedAdId;
      this.preloadBanners = preloadBanners;
    }

    public override String ToString() {
      return $"{nameof(MoPubCfg)}[{nameof(bannerAdId)}: {bannerAdId}, " +
                                $"{nameof(tabletBannerAdId)}: {tabletBannerAdId}, " +
                                $"{nameof(interstitialAdId)}: {interstitialAdId}, " +
                                $"{nameof(tabletInterstitialAdId)}: {tabletInterstitialAdId}, " +
                                $"{nameof(preloadBanners)}: {preloadBanners}]";
    }
  }

  /// <summary>
  /// Holds a publisher id, a security token, panel settings for the SDK button and the
  /// offerwall-versus-banner value, with value equality over all four.
  /// </summary>
  public struct KidozCfg {
    public readonly string publisherID;
    public readonly string securityToken;
    public readonly SdkButton sdkButton;
    public readonly OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner;

    /// <summary>
    /// Has no fields, so every GameButton prints the same and all instances are equal under the
    /// default struct Equals.
    /// </summary>
    public struct GameButton {
      public override String ToString() {
        return $"{nameof(GameButton)}[]";
      }
    }

    /// <summary>
    /// Pairs an SDK panel type with a handle position from the SDK's enums; equality and hashing
    /// use both values.
    /// </summary>
    public struct SdkButton {
      public readonly KidozSDK.Kidoz.PANEL_TYPE panelType;
      public readonly KidozSDK.Kidoz.HANDLE_POSITION handlePosition;

      public SdkButton(KidozSDK.Kidoz.PANEL_TYPE panelType, KidozSDK.Kidoz.HANDLE_POSITION handlePosition) {
        this.panelType = panelType;
        this.handlePosition = handlePosition;
      }

      #region Equals

      public bool Equals(SdkButton other) {
        return panelType == other.panelType && handlePosition == other.handlePosition;
      }

      public override bool Equals(object obj) {
        if (obj == null) return false;
        return obj is SdkButton && Equals((SdkButton)obj);
      }

      public override int GetHashCode() {
        unchecked {
          // Folds the two enum values as ints: panel 1 and handle 2 give 1 * 397 ^ 2 = 399.
          return ((int)panelType * 397) ^ (int)handlePosition;
        }
      }

      #endregion

      public override String ToString() {
        return $"{nameof(SdkButton)}[{nameof(panelType)}: {panelType}, " +
               $"{nameof(handlePosition)}: {handlePosition} ]";
      }
    }

    public KidozCfg(string publisherId, string securityToken, SdkButton sdkButton,
      OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner) {
      // No this. prefix is needed because the parameter publisherId and the field publisherID
      // differ in case.
      publisherID = publisherId;
      this.securityToken = securityToken;
      this.sdkButton = sdkButton;
      this.moreExpensiveThanBanner = moreExpensiveThanBanner;
    }

    #region Equals

    public bool Equals(KidozCfg other) {
      return string.Equals(publisherID, other.publisherID) && string.Equals(securityToken, other.securityToken)
                                                           && sdkButton.Equals(other.sdkButton)
                                                           && moreExpensiveThanBanner == other.moreExpensiveThanBanner;
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      return obj is KidozCfg && Equals((KidozCfg) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Seeds with publisherID's hash (0 when null), then folds in token, button and offerwall
        // value; using SdkButton's own GetHashCode keeps equal buttons hashing alike.
        var hashCode = (publisherID != null ? publisherID.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (securityToken != null ? securityToken.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ sdkButton.GetHashCode();
        hashCode = (hashCode * 397) ^ moreExpensiveThanBanner.GetHashCode();
        return hashCode;
      }
    }

    #endregion

    public override String ToString() {
      return $"{nameof(KidozCfg)}[{nameof(publisherID)}: {publisherID}, " +
                                 $"{nameof(securityToken)}: {securityToken}, " +
                                 $"{nameof(sdkButton)}: {sdkButton}, " +
                                 $"{nameof(moreExpensiveThanBanner)}: {moreExpensiveThanBanner}]";
    }
  }

  
  /// <see cref="http://docs.appnext.com/docs/android-plugin"/>
  public class AppNextCfg {
    /// <summary>
    /// AppNextCfg is a class, unlike its struct siblings, so instances are references that can be
    /// null and, with no Equals override here, compare by reference.
    /// </summary>
    public readonly string bannerId;
    public readonly string interstitialId;
    public readonly string incentivizedId;

    public AppNextCfg(string bannerId, string interstitialId, string incentivizedId) {
      this.bannerId = bannerId;
      this.interstitialId = interstitialId;
      this.incentivizedId = incentivizedId;
    }

    public override String ToString() {
      return $"{nameof(AppNextCfg)}[{nameof(bannerId)}: {bannerId}, " +
                                  $"{nameof(interstitialId)}: {interstitialId}, " +
                                  $"{nameof(incentivizedId)}: {incentivizedId}]";
    }
  }
  
  public struct MobFoxCfg : IEquatable<MobFoxCfg> {
    public readonly String propertyId;
    public readonly Size bannerSize;
    public readonly bool preloadBanner;

    #region Equals

    public bool Equals(MobFoxCfg other) {
      return string.Equals(propertyId, other.propertyId) && bannerSize.Equals(other.bannerSize);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is MobFoxCfg && Equals((MobFoxCfg) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Combines propertyId's hash (0 when null) times 397 with bannerSize's hash in a single
        // expression.
        return ((propertyId != null ? propertyId.GetHashCode() : 0) * 397) ^ bannerSize.GetHashCode();
      }
    }
    
    public static bool operator ==(MobFoxCfg left, MobFoxCfg right) {
      return left.Equals(right);
    }

    public static bool operator !=(MobFoxCfg left, MobFoxCfg right) {
      return !left.Equals(right);
    }

    #endregion

    public MobFoxCfg(string propertyId, Size bannerSize, bool preloadBanner) {
      this.propertyId = propertyId;
      this.bannerSize = bannerSize;
      this.preloadBanner = preloadBanner;
    }

    public override String ToString() {
      return
        $"{nameof(MobFoxCfg)}[{nameof(propertyId)}: {propertyId}, " + 
                             $"{nameof(bannerSize)}: {bannerSize}, " + 
                             $"{nameof(preloadBanner)}: {preloadBanner}]";
    }
  }

  /// <summary>
  /// Immutable holder for an app key and two placement names, one incentivized and one video;
  /// ToString writes the type name as a literal rather than with nameof, so renaming the struct
  /// leaves the text unchanged.
  /// </summary>
  public struct SupersonicCfg {
    public readonly string appKey;
    public readonly string incentivizedName;
    public readonly string videoName;

    public SupersonicCfg(string appKey, string incentivizedName, string videoName) {
      this.appKey = appKey;
      this.incentivizedName = incentivizedName;
      this.videoName = videoName;
    }

    public override string ToString() {
      return $"SupersonicCfg[appKey: {appKey}, incentivizedName: {incentivizedName}, videoName: {videoName}]";
    }
  }
}
