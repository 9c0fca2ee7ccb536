using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Configuration;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public enum AdNetwork : ushort {
    Adbuddiz = 0, Adcolony = 1, AdMob = 2, Appodeal = 24, UnityAds = 3, Applovin = 4, Applovin2 = 75, Applovin3 = 76, Applovin4 = 77, Applovin5 = 78, Applovin6 = 79, Applovin7 = 80, Applovin8 = 81,
    Chartboost = 5, IAD = 6, InMobi = 7, Inneractive = 8, RevMob = 9,
    Mopub = 11, Supersonic = 13, Smaato = 14, SmaatoVideo = 33, Ogury = 19, Superawesome = 15, SuperawesomeVideo = 16, Inlocomedia = 18, Kidoz = 20, AgeQuestion = 21,
    TestNetwork = 22, WildTangent = 23, GreedyGame = 28, Mobfox = 29, Ampiri = 30, Appnext = 31, Amazon = 32, Fallback = 35, Epom = 47, LoopMe = 37, LoopMe2 = 38, LoopMe3 = 39, LoopMe4 = 41, LoopMe5 = 42,
    LoopMe6 = 43, LoopMe7 = 44, LoopMe8 = 45, Aerserv = 46, Youappi = 49, YouappiVideo = 50, Fyber = 51, Aerserv2 = 52, Aerserv3 = 53, Aerserv4 = 54, Aerserv5 = 55, Aerserv6 = 56,
    Aerserv7 = 57, Aerserv8 = 58, Superawesome2 = 59, Superawesome3 = 60, Superawesome4 = 61, Superawesome5 = 62, Superawesome6 = 63, Superawesome7 = 64, Superawesome8 = 65,
    SuperawesomeVideo2 = 66, SuperawesomeVideo3 = 67, SuperawesomeVideo4 = 68, SuperawesomeVideo5 = 69, SuperawesomeVideo6 = 70, SuperawesomeVideo7 = 71,
    SuperawesomeVideo8 = 72, Mobvista = 73, MobvistaVideo = 74, AdMob2 = 82, AdMob3 = 83, AdMob4 = 84, AdMob5 = 85, AdMob6 = 86, AdMob7 = 87, AdMob8 = 88, LORVARELAdNet = 89, FacebookAudience = 90,
    FacebookAudience2 = 91, FacebookAudience3 = 92, FacebookAudience4 = 93, FacebookAudience5 = 94, FacebookAudience6 = 95, FacebookAudience7 = 96, FacebookAudience8 = 97,
    PokktInterstitial = 99, PokktVideo = 100
  }

  public static class AdNetwork_ {
    public static string name(this AdNetwork network) => str.asString(network);
    public static readonly ISerializedRW<AdNetwork> serializedRW = SerializedRW.uShort.mapTry(u => (AdNetwork) u, an => (ushort)an);

    public static readonly Config.Parser<object, AdNetwork> cfgParser =
      Config.stringParser.flatMap((path, s) => map.get(s));

    public static readonly BiMap<AdNetwork, string> map = new BiMap<AdNetwork, string> {
      { AdNetwork.Adbuddiz, "adbuddiz" },
      { AdNetwork.Adcolony, "adcolony" },
      { AdNetwork.AdMob, "admob" },
      { AdNetwork.Appodeal, "appodeal" },
      { AdNetwork.UnityAds, "unityads" },
      { AdNetwork.Applovin, "applovin" },
      { AdNetwork.Applovin2, "applovin2" },
      { AdNetwork.Applovin3, "applovin3" },
      { AdNetwork.Applovin4, "applovin4" },
      { AdNetwork.Applovin5, "applovin5" },
      { AdNetwork.Applovin6, "applovin6" },
      { AdNetwork.Applovin7, "applovin7" },
      { AdNetwork.Applovin8, "applovin8" },
      { AdNetwork.Chartboost, "chartboost" },
      { AdNetwork.IAD, "iad" },
      { AdNetwork.InMobi, "inmobi" },
      { AdNetwork.Inneractive, "inneractive" },
      { AdNetwork.RevMob, "revmob" },
      { AdNetwork.Mopub, "mopub" },
      { AdNetwork.Supersonic, "supersonic" },
      { AdNetwork.Smaato, "smaato" },
      { AdNetwork.SmaatoVideo, "smaato-video" },
      { AdNetwork.Ogury, "ogury" },
      { AdNetwork.Superawesome, "superawesome" },
      { AdNetwork.SuperawesomeVideo, "superawesome-video" },
      { AdNetwork.Inlocomedia, "inlocomedia" },
      { AdNetwork.Kidoz, "kidoz" },
      { AdNetwork.AgeQuestion, "age-question" },
      { AdNetwork.TestNetwork, "test-network" },
      { AdNetwork.WildTangent, "wildtangent" },
      { AdNetwork.GreedyGame, "greedygame" },
      { AdNetwork.Mobfox, "mobfox" },
      { AdNetwork.Ampiri, "ampiri" },
      { AdNetwork.Appnext, "appnext" },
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
      { AdNetwork.Youappi, "youappi" },
      { AdNetwork.YouappiVideo, "youappi-video" },
      { AdNetwork.Fyber, "fyber" },
      { AdNetwork.Aerserv2, "aerserv2" },
      { AdNetwork.Aerserv3, "aerserv3" },
      { AdNetwork.Aerserv4, "aerserv4" },
      { AdNetwork.Aerserv5, "aerserv5" },
      { AdNetwork.Aerserv6, "aerserv6" },
      { AdNetwork.Aerserv7, "aerserv7" },
      { AdNetwork.Aerserv8, "aerserv8" },
      { AdNetwork.Superawesome2, "superawesome2" },
      { AdNetwork.Superawesome3, "superawesome3" },
      { AdNetwork.Superawesome4, "superawesome4" },
      { AdNetwork.Superawesome5, "superawesome5" },
      { AdNetwork.Superawesome6, "superawesome6" },
      { AdNetwork.Superawesome7, "superawesome7" },
      { AdNetwork.Superawesome8, "superawesome8" },
      { AdNetwork.SuperawesomeVideo2, "superawesome-video2" },
      { AdNetwork.SuperawesomeVideo3, "superawesome-video3" },
      { AdNetwork.SuperawesomeVideo4, "superawesome-video4" },
      { AdNetwork.SuperawesomeVideo5, "superawesome-video5" },
      { AdNetwork.SuperawesomeVideo6, "superawesome-video6" },
      { AdNetwork.SuperawesomeVideo7, "superawesome-video7" },
      { AdNetwork.SuperawesomeVideo8, "superawesome-video8" },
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

    public static readonly Str<AdNetwork> str = new Str.LambdaStr<AdNetwork>(n => map[n]);
  }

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

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is AdTargetingData && Equals((AdTargetingData) obj);
    }

    public static bool operator ==(AdTargetingData left, AdTargetingData right) => left.Equals(right);
    public static bool operator !=(AdTargetingData left, AdTargetingData right) => !left.Equals(right);
  }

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
          case AdType.Rewarded: return "incentivized";
          case AdType.Offerwall: return "offerwall";
          default:
            return matchErr<String>(nameof(AdType), t.ToString());
        }
      });

    public static readonly ISerializedRW<AdType> serializedRW =
      SerializedRW.byte_.mapTry(b => (AdType) b, t => (byte) t);
  }

  public static class AdEvent_ {
    public static string asStr(this AdEvent evt) {
      switch (evt) {
        case AdEvent.Shown: return "shown";
        case AdEvent.Clicked: return "clicked";
        case AdEvent.Closed: return "closed";
      }
      throw new ArgumentOutOfRangeException(nameof(evt), evt, null);
    }
  }

  public static class AdShowResult {
    public static readonly AdShowResult<Unit> success = new AdShowResult<Unit>(unit);
    public static readonly AdShowResult<Unit> failCheck = new AdShowResult<Unit>(AdShowFailure.Check);
    public static readonly AdShowResult<Unit> failException = new AdShowResult<Unit>(AdShowFailure.Exception);
  }

  public struct AdShowResult<A> {
    public readonly Either<AdShowFailure, A> result;

    public AdShowResult(Either<AdShowFailure, A> result) {
      this.result = result;
    }
  }

  public static class ReportAdEvents_ {
    public static readonly ReportAdEvents empty = _ => {};
  }
}
