/*
 * Defines the cross-promotion config: a list of app buttons plus shared settings that hold the
 * base URL. The parser reads the "apps" list, passing the base URL to each entry's parser, drops
 * any app whose bundle identifier equals the optional own identifier, and pairs the rest with the
 * shared settings. The stateful variant keeps the same shared settings next to buttons that carry
 * extra state.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  public struct TLPXPromoSharedConfig {
    public readonly Url baseUrl;

    public TLPXPromoSharedConfig(Url baseUrl) {
      this.baseUrl = baseUrl;
    }
  }

  public struct TLPXPromoConfig {
    public const string VERSION = "2";
    public static readonly CfgVer version = new CfgVer(VERSION);

    public readonly ImmutableArray<XPromoGridButtonSettings> apps; 
    public readonly TLPXPromoSharedConfig shared;

    public TLPXPromoConfig(
      ImmutableArray<XPromoGridButtonSettings> apps, TLPXPromoSharedConfig shared
    ) {
      this.apps = apps;
      this.shared = shared;
    }

    public static Config.Parser<object, TLPXPromoConfig> parser(Url baseUrl, Option<string> selfBundleIdentifier) =>
      Config.configParser.flatMapTry((_, cfg) => {
        IEnumerable<XPromoGridButtonSettings> allApps = cfg.getList("apps", XPromoGridButtonSettings.parser(baseUrl));
        // With no own identifier, every app is kept. The filter is lazy and is applied only when
        // ToImmutableArray runs.
        foreach (var self in selfBundleIdentifier)
          allApps = allApps.Where(__ => __.bundleIdentifier != self);
        var shared = new TLPXPromoSharedConfig(baseUrl);

        return new TLPXPromoConfig(allApps.ToImmutableArray(), shared);
      });
  }
  
  public class TLPXPromoStatefulConfig {
    public readonly ImmutableArray<XPromoGridButtonStatefulSettings> apps;
    public readonly TLPXPromoSharedConfig shared;

    public TLPXPromoStatefulConfig(ImmutableArray<XPromoGridButtonStatefulSettings> apps, TLPXPromoSharedConfig shared) {
      this.apps = apps;
      this.shared = shared;
    }
  }
}
