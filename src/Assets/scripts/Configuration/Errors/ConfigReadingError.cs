/*
 * Wraps a config lookup error and the config it came from as an ApplyError. The message is the
 * error kind's name, and the extras are passed through unchanged.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  public sealed class ConfigReadingError : ApplyError {
    public readonly IConfig config;
    public readonly ConfigLookupError error;
    public string message { get { return error.kind.ToString(); } }
    public ImmutableArray<Tpl<string, string>> extras { get { return error.extras; } }

    public ConfigReadingError(IConfig config, ConfigLookupError error) {
      this.config = config;
      this.error = error;
    }

    public override string ToString() { 
      // Prints the error first, then the config, in square brackets.
      return $"{nameof(ConfigReadingError)}[{$"{nameof(error)}: {error}"},{$"{nameof(config)}: {config}"}]";
    }
  }
}
