/*
 * Two singleton cache helpers that build cache file names for fetched configs and supply the
 * serializer for each stored type. Both names include the product short name and the game variant,
 * and an empty string stands in for the variant when none is set.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Configuration {
  public class LORVARELConfigsWithURLAndCfgVerCacheOps : LORVARELCacheOpsBase<ConfigJsonWithURLAndCfgVer> {
    public static readonly LORVARELConfigsWithURLAndCfgVerCacheOps instance = 
      new LORVARELConfigsWithURLAndCfgVerCacheOps();
    LORVARELConfigsWithURLAndCfgVerCacheOps() {}

    /// <summary>
    /// Example: cfgVer "3" with subversion "1", product "p" and no variant gives "3_1_p_.json";
    /// without a subversion it gives "3_p_.json".
    /// </summary>
    public string cacheFileNameFor(CfgVer cfgVer, Option<CfgSubVer> subVersion) {
      var gameVariant = Option.getOrElse(GeneratedBuildInfo.gameVariantName, "");
      var subVerStr = subVersion.fold("", (a) => $"_{a.value}");
      return $"{cfgVer.value}{subVerStr}_{GeneratedBuildInfo.productShortName}_{gameVariant}.json";
    }

    public override ISerializedRW<ConfigJsonWithURLAndCfgVer> serializedRW =>
      ConfigJsonWithURLAndCfgVer.serializedRW;
  }

  public class LORVARELConfigsWithURLOps : LORVARELCacheOpsBase<ConfigJsonWithURL> {
    public static readonly LORVARELConfigsWithURLOps instance = new LORVARELConfigsWithURLOps();

    LORVARELConfigsWithURLOps() { }

    /// <summary>
    /// Example: name "xp", version "2", product "p" and variant "v" give "xp_p_v_2.json".
    /// </summary>
    public string cacheFileNameFor(string name, CfgVer version) {
      var gameVariant = Option.getOrElse(GeneratedBuildInfo.gameVariantName, "");
      return $"{name}_{GeneratedBuildInfo.productShortName}_{gameVariant}_{version.value}.json";
    }

    public override ISerializedRW<ConfigJsonWithURL> serializedRW => ConfigJsonWithURL.serializedRW;
  }
}
