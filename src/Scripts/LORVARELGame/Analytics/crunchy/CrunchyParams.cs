/*
 * Defines the settings a crunchy collector request is built from. These are a protocol version,
 * the collector URL, app and user identifiers, an optional country and variant, an experiment name
 * that arrives as a future, and a callback for the current screen. CrunchyVersion compares and
 * hashes by its number alone. It prints in two forms: ToString shows the wrapped form, and
 * asString gives the bare number. CrunchyHelpers supplies a string form for an optional ad
 * network.
 */
using System.Runtime.CompilerServices;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public struct CrunchyVersion : IStr, System.IEquatable<CrunchyVersion> {
    /// <summary>
    /// The trailing underscore is needed because default is a C# keyword.
    /// </summary>
    public static readonly CrunchyVersion default_ = new CrunchyVersion(11);

    public readonly uint version;

    public CrunchyVersion(uint version) {
      this.version = version;
    }

    public bool Equals(CrunchyVersion other) {
      return version == other.version;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is CrunchyVersion && Equals((CrunchyVersion) obj);
    }

    public override int GetHashCode() {
      // Values above int.MaxValue wrap to negative numbers, which stays consistent with Equals
      // since equal versions still hash alike.
      return (int) version;
    }

    public static bool operator ==(CrunchyVersion left, CrunchyVersion right) {
      return left.Equals(right);
    }

    public static bool operator !=(CrunchyVersion left, CrunchyVersion right) {
      return !left.Equals(right);
    }

    public override string ToString() => "{0}({1})".F("CrunchyVersion", version);

    /// <summary>
    /// Gives just the number, for example "11", where ToString gives "CrunchyVersion(11)".
    /// </summary>
    public string asString() => version.ToString();
  }

  public struct CrunchyParams {
    public readonly CrunchyVersion version;
    public readonly Url collectorUrl;
    public readonly string appName;
    public readonly string userId;
    public readonly Option<string> deviceCountryCode;
    public readonly Option<string> gameVariantName;
    /// <summary>
    /// CrunchyRequest.build reads its value and flattens it, so the name is sent only if both the
    /// outer and inner options are Some at that moment.
    /// </summary>
    public readonly Future<Option<string>> experimentName;
    /// <summary>
    /// Called on every request build, so screen info reflects the moment each request is made.
    /// </summary>
    public readonly System.Fn<CurrentScreenInfo> getCurrentScreenInfo;

    public CrunchyParams(
      CrunchyVersion version,
      Url collectorUrl,
      string appName,
      string userId,
      Option<string> deviceCountryCode,
      Option<string> gameVariantName,
      Future<Option<string>> experimentName,
      System.Fn<CurrentScreenInfo> getCurrentScreenInfo
    ) {
      this.version = version;
      this.collectorUrl = collectorUrl;
      this.appName = appName;
      this.userId = userId;
      this.deviceCountryCode = deviceCountryCode;
      this.gameVariantName = gameVariantName;
      this.experimentName = experimentName;
      this.getCurrentScreenInfo = getCurrentScreenInfo;
    }
  }

  public static class CrunchyHelpers {
    /// <summary>
    /// An absent network prints as "no-fill"; otherwise the text comes from AdNetwork_.name.
    /// </summary>
    public static readonly Str<Option<AdNetwork>> networkOptStr =
      new Str.LambdaStr<Option<AdNetwork>>(o => o.fold("no-fill", AdNetwork_.name));
  }
}
