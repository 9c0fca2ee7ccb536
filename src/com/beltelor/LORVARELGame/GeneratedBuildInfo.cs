using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELGame {
  /// What the build knows of the game, read from the settings resource the build ships ("LORVARELSettings").
  public static class GeneratedBuildInfo {
    internal static readonly IConfig settings =
      Config.parseJson(Resources.Load<TextAsset>("LORVARELSettings").text).rightOrThrow;

    public static readonly string productShortName = settings.getString("productShortName");
    public static readonly string bundleIdentifier = settings.getString("bundleIdentifier");
    public static readonly Option<string> gameVariantName = settings.optGet("gameVariantName", Config.stringParser);
  }
}
