/*
 * Holds the shared vocabulary of the ad layer. A two-way table links ad network values to their
 * text names, value types carry targeting data and show results, and helpers give strings and
 * serialization for ad types and events. Network lookups go both ways through the BiMap: str and
 * name go from enum to text, cfgParser goes from text to enum, and serializedRW stores a network
 * as its ushort value.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Configuration;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.LORVARELGame.AdNetworks {

  public static class AdNetwork_ {
    /// <summary>
    /// Goes through str and so through map, giving the same text that cfgParser accepts back.
    /// </summary>
    public static string name(this AdNetwork network) => str.asString(network);
    /// <summary>
    /// Stores the enum's numeric value as an unsigned short, so reordering or inserting AdNetwork
    /// members changes what previously saved numbers decode to. The cast back accepts any number,
    /// whether or not it is a defined member.
    /// </summary>
    public static readonly ISerializedRW<AdNetwork> serializedRW = SerializedRW.uShort.mapTry(u => (AdNetwork) u, an => (ushort)an);

    /// <summary>
    /// Reads a string at the config path and looks it up on the text side of map; for example,
    /// "admob2" corresponds to AdNetwork.AdMob2. map is declared below, but the lambda only reads
    /// it when the parser runs, after all static fields are initialized.
    /// </summary>
    public static readonly Config.Parser<object, AdNetwork> cfgParser =
      Config.stringParser.flatMap((path, s) => map.get(s));

    /// <summary>
    /// Lookups run both ways, so each enum value and each string may appear only once. Names are
    /// lower-case and hyphenated, and numbered variants carry their digit, e.g. SuperAwesomeVideo3
    /// is superawesome-video3.
    /// </summary>
    public static readonly BiMap<AdNetwork, string> map = new BiMap<AdNetwork, string> {
      { AdNetwork.AdBuddiz, "adbuddiz" },
      { AdNetwork.AdColony, "adcolony" },
      { AdNetwork.AdMob, "admob" },
      { AdNetwork.Appodeal, "appodeal" },
      { AdNetwork.UnityAds, "unityads" },
      { AdNetwork.AppLovin, "applovin" },
      { AdNetwork.AppLovin2, "applovin2" },
      { AdNetwork.AppLovin3, "applovin3" },
      { AdNetwork.AppLovin4, "applovin4" },
      { AdNetwork.AppLovin5, "applovin5" },
      { AdNetwork.AppLovin6, "applovin6" },
      { AdNetwork.AppLovin7, "applovin7" },
      { AdNetwork.AppLovin8, "applovin8" },
      { AdNetwork.Chartboost, "chartboost" },
      { AdNetwork.iAd, "iad" },
      { AdNetwork.InMobi, "inmobi" },
      { AdNetwork.Inneractive, "inneractive" },
      { AdNetwork.RevMob, "revmob" },
      { AdNetwork.MoPub, "mopub" },
      { AdNetwork.Supersonic, "supersonic" },
      { AdNetwork.Smaato, "smaato" },
      { AdNetwork.SmaatoVideo, "smaato-video" },
      { AdNetwork.OGury, "ogury" },
      { AdNetwork.SuperAwesome, "superawesome" },
      { AdNetwork.SuperAwesomeVideo, "superawesome-video" },
      { AdNetwork.InLocoMedia, "inlocomedia" },
      { AdNetwork.Kidoz, "kidoz" },
      { AdNetwork.AgeQuestion, "age-question" },
      { AdNetwork.TestNetwork, "test-network" },
      { AdNetwork.Wildtangent, "wildtangent" },
      { AdNetwork.GreedyGame, "greedygame" },
      { AdNetwork.MobFox, "mobfox" },
      { AdNetwork.Ampiri, "ampiri" },
      { AdNetwork.AppNext, "appnext" },
      { AdNetwork.Amazon, "amazon" },
      { AdNetwork.Fallback, "fallback" },
      { AdNetwork.Epom, "epom" },
      { AdNetwork.LoopMe, "loopme" },
      { AdNetwork.LoopMe2, "loopme2" },
      { AdNetwork.LoopMe3, "loopme3" },
      { AdNetwork.LoopMe4, "loopme4" },
      { AdNetwork.LoopMe5, "loopme5" },
      { AdNetwork.LoopMe6, "loopme6" },
      { AdNetwork.LoopMe7, "loopme7" },
      { AdNetwork.LoopMe8, "loopme8" },
      { AdNetwork.Aerserv, "aerserv" },
      { AdNetwork.YouAPPi, "youappi" },
      { AdNetwork.YouAPPiVideo, "youappi-video" },
      { AdNetwork.Fyber, "fyber" },
      { AdNetwork.Aerserv2, "aerserv2" },
      { AdNetwork.Aerserv3, "aerserv3" },
      { AdNetwork.Aerserv4, "aerserv4" },
      { AdNetwork.Aerserv5, "aerserv5" },
      { AdNetwork.Aerserv6, "aerserv6" },
      { AdNetwork.Aerserv7, "aerserv7" },
      { AdNetwork.Aerserv8, "aerserv8" },
      { AdNetwork.SuperAwesome2, "superawesome2" },
      { AdNetwork.SuperAwesome3, "superawesome3" },
      { AdNetwork.SuperAwesome4, "superawesome4" },
      { AdNetwork.SuperAwesome5, "superawesome5" },
      { AdNetwork.SuperAwesome6, "superawesome6" },
      { AdNetwork.SuperAwesome7, "superawesome7" },
      { AdNetwork.SuperAwesome8, "superawesome8" },
      { AdNetwork.SuperAwesomeVideo2, "superawesome-video2" },
      { AdNetwork.SuperAwesomeVideo3, "superawesome-video3" },
      { AdNetwork.SuperAwesomeVideo4, "superawesome-video4" },
      { AdNetwork.SuperAwesomeVideo5, "superawesome-video5" },
      { AdNetwork.SuperAwesomeVideo6, "superawesome-video6" },
      { AdNetwork.SuperAwesomeVideo7, "superawesome-video7" },
      { AdNetwork.SuperAwesomeVideo8, "superawesome-video8" },
      { AdNetwork.Mobvista, "mobvista" },
      { AdNetwork.MobvistaVideo, "mobvista-video" },
      { AdNetwork.AdMob2, "admob2" },
      { AdNetwork.AdMob3, "admob3" },
      { AdNetwork.AdMob4, "admob4" },
      { AdNetwork.AdMob5, "admob5" },
      { AdNetwork.AdMob6, "admob6" },
      { AdNetwork.AdMob7, "admob7" },
      { AdNetwork.AdMob8, "admob8" },
      { AdNetwork.LORVARELAdNet, "lorvarel-adnet" },
      { AdNetwork.FacebookAudience, "facebook-audience" },
      { AdNetwork.FacebookAudience2, "facebook-audience2" },
      { AdNetwork.FacebookAudience3, "facebook-audience3" },
      { AdNetwork.FacebookAudience4, "facebook-audience4" },
      { AdNetwork.FacebookAudience5, "facebook-audience5" },
      { AdNetwork.FacebookAudience6, "facebook-audience6" },
      { AdNetwork.FacebookAudience7, "facebook-audience7" },
      { AdNetwork.FacebookAudience8, "facebook-audience8" },
      { AdNetwork.PokktInterstitial, "pokkt-interstitial" },
      { AdNetwork.PokktVideo, "pokkt-video" }
    };

    /// <summary>
    /// Enum to text by indexing map; for example, AdNetwork.SmaatoVideo gives smaato-video.
    /// </summary>
    public static readonly Str<AdNetwork> str = new Str.LambdaStr<AdNetwork>(n => map[n]);
  }

  /// <summary>
  /// Groups targeting inputs: gender and age are optional, and a data collection restriction is
  /// always present. Equality and hashing are by value over all three fields.
  /// </summary>
  public struct AdTargetingData : IEquatable<AdTargetingData> {
    public readonly Option<Gender> gender;
    public readonly Option<Age> age;
    public readonly ThingRestriction dataCollection;

    public AdTargetingData(Option<Gender> gender, Option<Age> age, ThingRestriction dataCollection) {
      this.gender = gender;
      this.age = age;
      this.dataCollection = dataCollection;
    }

    public override string ToString() =>
      $"AdTargetingData(gender: {gender}, age: {age}, dataCollection: {dataCollection})";

    /// <summary>
    /// Combines the three field hashes with a multiply-by-397-then-xor step. unchecked lets the
    /// multiplication wrap instead of throwing when overflow checking is on. Equal fields give
    /// equal hashes, which keeps this consistent with Equals.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hashCode = gender.GetHashCode();
        hashCode = (hashCode*397) ^ age.GetHashCode();
        hashCode = (hashCode*397) ^ dataCollection.GetHashCode();
        return hashCode;
      }
    }

    public bool Equals(AdTargetingData other) =>
      gender.Equals(other.gender) && age.Equals(other.age) && dataCollection.Equals(other.dataCollection);

    /// <summary>
    /// Returns false for null or for any other type. Otherwise it unboxes and compares field by
    /// field.
    /// </summary>
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is AdTargetingData && Equals((AdTargetingData) obj);
    }

    public static bool operator ==(AdTargetingData left, AdTargetingData right) => left.Equals(right);
    public static bool operator !=(AdTargetingData left, AdTargetingData right) => !left.Equals(right);
  }

  /// <summary>
  /// Byte-backed, and serializedRW stores that byte, so member order is part of the stored format.
  /// </summary>
  public enum AdType : byte {
    Banner,
    Interstitial,
    Rewarded,
    Offerwall
  }

  public static class AdType_ {
    public static readonly Str<AdType> str =
      new Str.LambdaStr<AdType>(t => {
        switch (t) {
          case AdType.Banner: return "banner";
          case AdType.Interstitial: return "interstitial";
          // Rewarded is sent as incentivized, not as rewarded.
          case AdType.Rewarded: return "incentivized";
          case AdType.Offerwall: return "offerwall";
          // Reached only by values cast outside the four members.
          default:
            return matchErr<String>(nameof(AdType), t.ToString());
        }
      });

    public static readonly ISerializedRW<AdType> serializedRW =
      SerializedRW.byte_.mapTry(b => (AdType) b, t => (byte) t);
  }

  public static class AdEvent_ {
    /// <summary>
    /// Only these three events have strings. Any other value leaves the switch and throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static string asStr(this AdEvent evt) {
      switch (evt) {
        case AdEvent.Shown: return "shown";
        case AdEvent.Clicked: return "clicked";
        case AdEvent.Closed: return "closed";
      }
      throw new ArgumentOutOfRangeException(nameof(evt), evt, null);
    }
  }

  /// <summary>
  /// Shared results for the Unit case: success wraps unit, and the two failures wrap their
  /// AdShowFailure reason.
  /// </summary>
  public static class AdShowResult {
    public static readonly AdShowResult<Unit> success = new AdShowResult<Unit>(unit);
    public static readonly AdShowResult<Unit> failCheck = new AdShowResult<Unit>(AdShowFailure.FailCheck);
    public static readonly AdShowResult<Unit> failException = new AdShowResult<Unit>(AdShowFailure.FailException);
  }

  /// <summary>
  /// The left side of the Either holds the failure reason and the right side holds the value.
  /// </summary>
  public struct AdShowResult<A> {
    public readonly Either<AdShowFailure, A> result;

    public AdShowResult(Either<AdShowFailure, A> result) {
      this.result = result;
    }
  }

  public static class ReportAdEvents_ {
    /// <summary>
    /// A reporter that ignores whatever it is given, for callers that must pass one but report
    /// nothing.
    /// </summary>
    public static readonly ReportAdEvents empty = _ => {};
  }
}
