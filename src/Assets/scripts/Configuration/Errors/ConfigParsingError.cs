/*
 * Wraps a config parsing error as an ApplyError with a fixed message, taking its extras from the
 * wrapped error.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;
using GenerationAttributes;

namespace com.beltelor.LORVARELGame.Configuration {
  public sealed class ConfigParsingError : ApplyError {
    public readonly Config.ParsingError error;
    public string message { get { return "Can't parse config"; } }
    /// <summary>
    /// Recomputed from the wrapped error on every read.
    /// </summary>
    public ImmutableArray<Tpl<string, string>> extras { get { return error.getExtras(); } }

    public ConfigParsingError(Config.ParsingError error) {
      this.error = error;
    }

    public override string ToString() {
      return $"{nameof(ConfigParsingError)}({error})";
    }
  }
}
