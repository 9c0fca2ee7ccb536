/*
 * Settings structs for cross-promotion buttons and ad providers. A button's settings are paired
 * with an installed flag and an isNew flag stored in player prefs. AdmobCfg has value equality
 * over all seven of its fields, with a hash built from the same fields. An extension maps its
 * content rating enum to short codes.
 */
using System;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct XPromoGridButtonStatefulSettings {
    public readonly XPromoGridButtonSettings gridButtonSettings;
    public readonly IRxRef<bool> isNew;
    public readonly bool isInstalled;
    
    public XPromoGridButtonStatefulSettings(
      XPromoGridButtonSettings gridButtonSettings, bool isFirstLoad, bool isInstalled
    ) {
      this.gridButtonSettings = gridButtonSettings;
      this.isInstalled = isInstalled;
      // The key is the bundle identifier followed by "XPromoButton". The default is !isFirstLoad,
      // so buttons created on a first load start as not new, while on later loads an app seen for
      // the first time starts as new.
      isNew = PrefVal.player.boolean(
        $"{gridButtonSettings.bundleIdentifier}XPromoButton", !isFirstLoad
      );
    }
  }

  public struct AdmobCfg : IEquatable<AdmobCfg> {
    public readonly string interstitialId;
    public readonly string bannerId;
    public readonly string rewardedId;
    public readonly Option<MaxAdContentRating> maxAdContentRating;
    /// <summary>
    /// These three flags are settable, unlike the fields above, and they still take part in Equals
    /// and GetHashCode.
    /// </summary>
    public bool tagForUnderAgeOfConsent;
    public bool isDesignedForFamilies;
    public bool childDirected;

    public AdmobCfg(
      string interstitialId, 
      string bannerId, 
      string rewardedId, 
      Option<MaxAdContentRating> maxAdContentRating, 
      bool tagForUnderAgeOfConsent, 
      bool isDesignedForFamilies,
      bool childDirected
    ) {
      this.interstitialId = interstitialId;
      this.bannerId = bannerId;
      this.rewardedId = rewardedId;
      this.maxAdContentRating = maxAdContentRating;
      this.tagForUnderAgeOfConsent = tagForUnderAgeOfConsent;
      this.isDesignedForFamilies = isDesignedForFamilies;
      this.childDirected = childDirected;
    }

    public override string ToString() => 
      "AdmobCfg(interstitialId: " + interstitialId + ", bannerId: " + bannerId + ", rewardedId: " + rewardedId + 
      ", maxAdContentRating: " + maxAdContentRating + ", tagForUnderAgeOfConsent: " + 
      tagForUnderAgeOfConsent + ", isDesignedForFamilies: " + isDesignedForFamilies + ", childDirected: " + childDirected + ")";

    /// <summary>
    /// Folds the fields in declaration order by multiplying the running hash by 397 before each
    /// XOR, with null strings counting as 0. For example, after two fields the hash is
    /// hash(interstitialId) * 397 ^ hash(bannerId). unchecked lets the products wrap instead of
    /// throwing.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hashCode = 0;
        hashCode = (hashCode * 397) ^ (interstitialId is null ? 0 : interstitialId.GetHashCode());
        hashCode = (hashCode * 397) ^ (bannerId is null ? 0 : bannerId.GetHashCode());
        hashCode = (hashCode * 397) ^ (rewardedId is null ? 0 : rewardedId.GetHashCode());
        hashCode = (hashCode * 397) ^ (maxAdContentRating.GetHashCode());
        hashCode = (hashCode * 397) ^ (tagForUnderAgeOfConsent.GetHashCode());
        hashCode = (hashCode * 397) ^ (isDesignedForFamilies.GetHashCode());
        hashCode = (hashCode * 397) ^ (childDirected.GetHashCode());
        return hashCode;
      }
    }

    /// <summary>
    /// The static string.Equals treats two null strings as equal, which matches the 0 hash used for
    /// null.
    /// </summary>
    public bool Equals(AdmobCfg other) => string.Equals(interstitialId, other.interstitialId) && string.Equals(bannerId, other.bannerId) && string.Equals(rewardedId, other.rewardedId) && maxAdContentRating.Equals(other.maxAdContentRating) && tagForUnderAgeOfConsent.Equals(other.tagForUnderAgeOfConsent) && isDesignedForFamilies.Equals(other.isDesignedForFamilies) && childDirected.Equals(other.childDirected);

    /// <summary>
    /// A null reference or any object that isn't an AdmobCfg compares unequal.
    /// </summary>
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is AdmobCfg cfg && Equals(cfg);
    }

    public static bool operator ==(AdmobCfg left, AdmobCfg right) => left.Equals(right);

    public static bool operator !=(AdmobCfg left, AdmobCfg right) => !left.Equals(right);

    public enum MaxAdContentRating : byte {
      GeneralAudiences_3Plus,
      ParentalGuidance_7Plus,
      Teens_12Plus,
      MatureAudiences_16Plus_18Plus
    }
  }

  public static class AdmobCfgExt {
    /// <summary>
    /// The four known ratings map to "G", "PG", "T" and "MA". Any other byte value cast to the enum
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static string toStr(this AdmobCfg.MaxAdContentRating rating) {
      switch (rating) {
        case AdmobCfg.MaxAdContentRating.GeneralAudiences_3Plus:
          return "G";
        case AdmobCfg.MaxAdContentRating.ParentalGuidance_7Plus:
          return "PG";
        case AdmobCfg.MaxAdContentRating.Teens_12Plus:
          return "T";
        case AdmobCfg.MaxAdContentRating.MatureAudiences_16Plus_18Plus:
          return "MA";
        default:
          throw new ArgumentOutOfRangeException(nameof(rating), rating, null);
      }
    }
  }

  public struct AppodealCfg {
    public readonly string appKey;

    public AppodealCfg(string appKey) {
      this.appKey = appKey;
    }

    public override string ToString() => $"{nameof(AppodealCfg)}[{nameof(appKey)}: {appKey}]";
  }

  public struct AdBuddizCfg {
    public readonly string publisherKey;

    public AdBuddizCfg(string publisherKey) {
      this.publisherKey = publisherKey;
    }

    public override string ToString() => $"{nameof(AdBuddizCfg)}[{nameof(publisherKey)}: {publisherKey}]";
  }
}
