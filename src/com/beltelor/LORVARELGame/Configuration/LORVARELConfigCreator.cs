/*
 * Turns fetched config JSON into a typed value in two timed stages: the raw JSON text is parsed
 * into a generic config tree, then the given parser reads that tree into A. The second stage runs
 * only when the first succeeds. A failure in the first stage becomes a ConfigParsingError, and a
 * failure in the second becomes a ConfigReadingError that keeps the parsed config for context.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Net;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Configuration {
  /// <summary>
  /// Tools for "creating" config &amp; shit.
  /// </summary>
  public static class LORVARELConfigCreator {
    public static Either<ApplyError, A> apply<A>(
      ConfigJsonWithURL cfgJson, Config.Parser<object, A> parser, ITiming timing
    ) {
      // Each scope is closed right after its step, so each timing covers only that stage.
      timing.openScope("json_to_IConfig");
      var parsedJson = Config.parseJson(cfgJson.json);
      timing.closeScope();
      return parsedJson.mapLeft<ApplyError>(err => new ConfigParsingError(err)).flatMapRight(cfg => {
        timing.openScope("IConfig_to_A");
        var afterParse = cfg.eitherAs(parser);
        timing.closeScope();
        
        return afterParse.mapLeft<ApplyError>(err => new ConfigReadingError(cfg, err));
      });
    }
  }
}
