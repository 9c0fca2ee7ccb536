/*
 * Reads values out of a parsed config tree of nested string-keyed dictionaries. ConfigNode follows
 * a dotted key down through the dictionaries, building a ConfigPath as it goes. It hands the found
 * node, or Config.Missing.instance, together with that path to a Config.Parser, which returns
 * either a value or a ConfigLookupError. The IConfigExts getters unwrap these results and throw
 * ConfigLookupException on an error, while the either-methods let callers handle errors as values.
 * Each ConfigLookupError keeps its kind and key-value extras such as the path, and these become a
 * LogEntry.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELLib.Configuration {
  /// Where a value is in the config: "a.b[2].c".
  public struct ConfigPath {
    /// <summary>
    /// An empty path, so the first key added to it gets no leading dot.
    /// </summary>
    public static readonly ConfigPath root = new ConfigPath("");
    public readonly string path;

    ConfigPath(string path) { this.path = path; }

    /// <summary>
    /// root / "a" gives "a", then / "b" gives "a.b", and indexed(2) on that gives "a.b[2]".
    /// </summary>
    public static ConfigPath operator /(ConfigPath p, string key) => new ConfigPath(p.path.Length == 0 ? key : $"{p.path}.{key}");
    public ConfigPath indexed(int i) => new ConfigPath($"{path}[{i}]");
    public override string ToString() => path.Length == 0 ? "<root>" : path;
  }

  public struct ConfigLookupError {
    public enum Kind : byte { KeyNotFound, WrongType, Exception }

    public readonly Kind kind;
    public readonly ImmutableArray<Tpl<string, string>> extras;

    public ConfigLookupError(Kind kind, ImmutableArray<Tpl<string, string>> extras) {
      this.kind = kind;
      this.extras = extras;
    }

    public static ConfigLookupError keyNotFound(ConfigPath path) =>
      new ConfigLookupError(Kind.KeyNotFound, ImmutableArray.Create(F.t("path", path.ToString())));

    /// <summary>
    /// The actual node is shown as its runtime type and value, as in System.Int64: 5, or as null.
    /// </summary>
    public static ConfigLookupError wrongType(ConfigPath path, Type expected, object node) =>
      new ConfigLookupError(Kind.WrongType, ImmutableArray.Create(
        F.t("path", path.ToString()), F.t("expected", expected.ToString()),
        F.t("actual", node == null ? "null" : $"{node.GetType()}: {node}")
      ));

    public static ConfigLookupError fromException(ConfigPath path, Exception e) =>
      new ConfigLookupError(Kind.Exception, ImmutableArray.Create(F.t("path", path.ToString()), F.t("exception", e.ToString())));

    /// <summary>
    /// The kind follows the message, so toLogEntry("bad config") reads "bad config: KeyNotFound";
    /// moreExtras go after the error's own extras.
    /// </summary>
    public LogEntry toLogEntry(string message, params Tpl<string, string>[] moreExtras) =>
      new LogEntry($"{message}: {kind}", extras: extras.AddRange(moreExtras));

    public override string ToString() => $"{nameof(ConfigLookupError)}({kind}, {string.Join(", ", extras.Select(t => $"{t._1}={t._2}"))})";
  }

  /// Thrown by the IConfig getters that return plain values; Config.Parser.flatMapTry turns it back into the error.
  public class ConfigLookupException : Exception {
    public readonly ConfigLookupError error;
    public ConfigLookupException(ConfigLookupError error) : base(error.ToString()) { this.error = error; }
  }

  public interface IConfig {
    ConfigPath scope { get; }
    /// The value at `key` (dots go into nested objects).
    Either<ConfigLookupError, A> eitherGet<A>(string key, Config.Parser<object, A> parser);
    /// This config read as a whole.
    Either<ConfigLookupError, A> eitherAs<A>(Config.Parser<object, A> parser);
  }

  class ConfigNode : IConfig {
    readonly IDictionary<string, object> dict;
    public ConfigPath scope { get; }

    public ConfigNode(ConfigPath scope, IDictionary<string, object> dict) {
      this.scope = scope;
      this.dict = dict;
    }

    public Either<ConfigLookupError, A> eitherGet<A>(string key, Config.Parser<object, A> parser) {
      // Each dot-separated part is one step down. The path grows by every part even after the
      // lookup has failed, so errors name the full key: scope server with key a.b reports
      // server.a.b.
      var parts = key.Split('.');
      var path = scope;
      object node = dict;
      foreach (var part in parts) {
        path = path / part;
        // A node that is not a dictionary, or lacks the part, becomes Missing. Whether Missing is
        // an error is left to the parser, which is how optGet can turn it into None.
        node = node is IDictionary<string, object> d && d.TryGetValue(part, out var child) ? child : Config.Missing.instance;
      }
      return parser(path, node);
    }

    /// <summary>
    /// The parser gets this node's whole dictionary, with its own scope as the path.
    /// </summary>
    public Either<ConfigLookupError, A> eitherAs<A>(Config.Parser<object, A> parser) => parser(scope, dict);
    public override string ToString() => $"Config({scope})";
  }

  public static class IConfigExts {
    /// <summary>
    /// Returns the value of a Right, or throws a ConfigLookupException holding the Left error.
    /// </summary>
    static A orThrow<A>(Either<ConfigLookupError, A> e) =>
      e.isRight ? e.__unsafeGetRight : throw new ConfigLookupException(e.__unsafeGetLeft);

    public static A get<A>(this IConfig cfg, string key, Config.Parser<object, A> parser) => orThrow(cfg.eitherGet(key, parser));

    /// None when the key is missing or null; a value of the wrong type still throws.
    public static Option<A> optGet<A>(this IConfig cfg, string key, Config.Parser<object, A> parser) =>
      cfg.get(key, Config.opt(parser));

    public static A as_<A>(this IConfig cfg, Config.Parser<object, A> parser) => orThrow(cfg.eitherAs(parser));

    public static string getString(this IConfig cfg, string key) => cfg.get(key, Config.stringParser);
    public static int getInt(this IConfig cfg, string key) => cfg.get(key, Config.intParser);
    public static uint getUInt(this IConfig cfg, string key) => cfg.get(key, Config.uintParser);
    public static long getLong(this IConfig cfg, string key) => cfg.get(key, Config.longParser);
    public static float getFloat(this IConfig cfg, string key) => cfg.get(key, Config.floatParser);
    public static bool getBool(this IConfig cfg, string key) => cfg.get(key, Config.boolParser);
    public static IConfig getSubConfig(this IConfig cfg, string key) => cfg.get(key, Config.configParser);
    /// <summary>
    /// Like getSubConfig, but returns the lookup error instead of throwing it.
    /// </summary>
    public static Either<ConfigLookupError, IConfig> eitherSubConfig(this IConfig cfg, string key) =>
      cfg.eitherGet(key, Config.configParser);
    public static ImmutableList<A> getList<A>(this IConfig cfg, string key, Config.Parser<object, A> parser) =>
      cfg.get(key, Config.immutableListParser(parser));
  }
}
