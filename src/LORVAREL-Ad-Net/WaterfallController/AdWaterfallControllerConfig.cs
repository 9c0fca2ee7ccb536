/*
 * Parses the ad waterfall configuration, made of controller timings plus an ordered list of ad
 * networks. Each networks entry names an ad-net and a times count and expands into that many
 * consecutive copies, so a network can occur several times. The two public parsers differ only in
 * how an entry's ad-net is read: the strict one requires it, while the lenient one uses optGet and
 * drops entries for which that yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public class AdWaterfallControllerConfig {
    public readonly Duration adFetchTimeout;
    public readonly Duration resetMinPeriod;

    public AdWaterfallControllerConfig(Duration adFetchTimeout, Duration resetMinPeriod) {
      this.adFetchTimeout = adFetchTimeout;
      this.resetMinPeriod = resetMinPeriod;
    }

    public override string ToString() =>
      $"{nameof(AdWaterfallControllerConfig)}[{nameof(adFetchTimeout)}: {adFetchTimeout}, {nameof(resetMinPeriod)}: {resetMinPeriod}]";

    /// <summary>
    /// Both durations are read from the keys ad-fetch-timeout and reset-min-period of the same
    /// config object.
    /// </summary>
    public static Config.Parser<System.Object, AdWaterfallControllerConfig> parser = Config.configParser.flatMapTry((_, cfg) =>
      new AdWaterfallControllerConfig(
        cfg.get("ad-fetch-timeout", Duration.configParser),
        cfg.get("reset-min-period", Duration.configParser)
      )
    );
  }

  public struct AdWaterfallConfig {
    public readonly AdWaterfallControllerConfig controllerConfig;
    public readonly ImmutableList<AdNetwork> networks;

    public AdWaterfallConfig(AdWaterfallControllerConfig controllerConfig, ImmutableList<AdNetwork> networks) {
      this.controllerConfig = controllerConfig;
      this.networks = networks;
    }

    public AdWaterfallConfig withNetworks(ImmutableList<AdNetwork> networks) =>
      new AdWaterfallConfig(controllerConfig, networks);
    public override string ToString() =>
      $"{nameof(AdWaterfallConfig)}[{controllerConfig}, {nameof(networks)}: {networks.mkStringEnum()}]";

    /// <summary>
    /// Linear Contains over the list; duplicates from times do not change the answer.
    /// </summary>
    public bool networkEnabled(AdNetwork network) => networks.Contains(network);

    /// <summary>
    /// Built once at type initialisation; strict and lenient differ only in waterfallEntryParser.
    /// </summary>
    public static readonly Config.Parser<System.Object, AdWaterfallConfig> strictParser = parser(true);
    public static readonly Config.Parser<System.Object, AdWaterfallConfig> ignoreUnknownNetworksParser = parser(false);

    static Config.Parser<System.Object, IEnumerable<AdNetwork>> waterfallEntryParser(bool strict) =>
      Config.configParser.flatMapTry((path, cfg) => {
        var adNetOptional = strict
          ? cfg.get("ad-net", AdNetwork_.cfgParser).some()
          : cfg.optGet("ad-net", AdNetwork_.cfgParser);

        // Iterating an Option runs the body at most once, so an entry yields its repeated network
        // or, when none was read, an empty sequence.
        foreach (var adNet in adNetOptional) {
          var times = cfg.getInt("times");
          // Example: entries {ad-net: A, times: 2} and {ad-net: B, times: 1} become [A, A, B]
          // after networksParser flattens them; times 0 contributes nothing.
          return Enumerable.Repeat(adNet, times);
        }
        return Enumerable.Empty<AdNetwork>();
      });

    /// <summary>
    /// Keeps entry order, so the final list follows the order of the config followed by the
    /// repetition counts.
    /// </summary>
    static Config.Parser<System.Object, ImmutableList<AdNetwork>> networksParser(bool strict) =>
      Config.immutableListParser(waterfallEntryParser(strict)).map(
        l => l.flatten().ToImmutableList()
      );

    /// <summary>
    /// The controller settings are read from the same object as networks, so ad-fetch-timeout and
    /// reset-min-period sit beside the networks key.
    /// </summary>
    static Config.Parser<System.Object, AdWaterfallConfig> parser(bool strict) =>
      Config.configParser.flatMapTry((_, cfg) => new AdWaterfallConfig(
          cfg.as_(AdWaterfallControllerConfig.parser),
          cfg.get("networks", networksParser(strict))
      ));
  }
}
