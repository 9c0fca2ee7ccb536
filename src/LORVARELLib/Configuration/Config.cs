/*
 * Parses a JSON string into nested dictionaries, lists and plain values, then reads typed values
 * out of them with parser delegates. Each parser takes the path of a node and returns either a
 * lookup error or the value. Leaf parsers are built from casts. Combinators map, flatMap, join,
 * make optional, or read lists and dictionaries, passing paths down so that an error names where
 * it happened. Parsers treat the Missing marker as an absent key, kept distinct from a JSON null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Configuration {
  /// Reads typed values out of a JSON document through composable parsers.
  public static class Config {
    /// Parses the JSON node found at `path` into an A.
    public delegate Either<ConfigLookupError, A> Parser<From, A>(ConfigPath path, From node);

    /// <summary>
    /// Keeps the raw JSON next to the exception so that getExtras can attach the failing input to a
    /// log entry.
    /// </summary>
    public struct ParsingError {
      public readonly string json;
      public readonly Exception exception;

      public ParsingError(string json, Exception exception) {
        this.json = json;
        this.exception = exception;
      }

      public ImmutableArray<Tpl<string, string>> getExtras() =>
        ImmutableArray.Create(F.t("json", json), F.t("exception", exception.Message));

      public override string ToString() => $"{nameof(ParsingError)}({exception.Message})";
    }

    /// The JSON document as a config; its root must be an object.
    public static Either<ParsingError, IConfig> parseJson(string json) {
      // A null string makes JsonDocument.Parse throw ArgumentNullException, an ArgumentException,
      // so it also ends as Left instead of escaping.
      try {
        // The document is disposed right after conversion, which is why toNode copies everything
        // into plain objects first: JsonElement values are not valid once their document is
        // disposed.
        using (var doc = JsonDocument.Parse(json)) {
          var root = toNode(doc.RootElement);
          // For {"a":1} the root is a dictionary and becomes a config at the root path. For [1]
          // the root is a list, which gives the FormatException Left.
          if (root is IDictionary<string, object> dict) return Either<ParsingError, IConfig>.Right(new ConfigNode(ConfigPath.root, dict));
          return Either<ParsingError, IConfig>.Left(new ParsingError(json, new FormatException("The JSON root is not an object")));
        }
      }
      catch (JsonException e) { return Either<ParsingError, IConfig>.Left(new ParsingError(json, e)); }
      catch (ArgumentException e) { return Either<ParsingError, IConfig>.Left(new ParsingError(json, e)); }
    }

    static object toNode(JsonElement e) {
      switch (e.ValueKind) {
        case JsonValueKind.Object:
          // ToDictionary throws ArgumentException on a repeated key such as {"a":1,"a":2};
          // parseJson catches it and returns Left.
          return e.EnumerateObject().ToDictionary(p => p.Name, p => toNode(p.Value));
        case JsonValueKind.Array: return e.EnumerateArray().Select(toNode).ToList();
        case JsonValueKind.String: return e.GetString();
        // Numbers that fit in 64-bit integers become long and all others become double: 3 gives a
        // long, while 3.5 and 1e30 give doubles.
        case JsonValueKind.Number: return e.TryGetInt64(out var l) ? (object) l : e.GetDouble();
        case JsonValueKind.True: return true;
        case JsonValueKind.False: return false;
        // JSON null maps to null, which opt reads as None.
        default: return null;
      }
    }

    /// Marks a key that is not in its object.
    internal sealed class Missing {
      public static readonly Missing instance = new Missing();
      public override string ToString() => "<missing>";
    }

    /// <summary>
    /// Missing gives keyNotFound before the cast is tried. A present node that the cast rejects
    /// gives wrongType, naming the expected type and the node.
    /// </summary>
    static Parser<object, A> castParser<A>(Fn<object, Option<A>> cast) => (path, node) =>
      node is Missing ? Either<ConfigLookupError, A>.Left(ConfigLookupError.keyNotFound(path))
      : cast(node).fold(
        () => Either<ConfigLookupError, A>.Left(ConfigLookupError.wrongType(path, typeof(A), node)),
        a => Either<ConfigLookupError, A>.Right(a)
      );

    static Option<long> asLong(object node) => node is long l ? l.some() : Option<long>.None;

    public static readonly Parser<object, object> objectParser = castParser(n => n.some());
    public static readonly Parser<object, string> stringParser = castParser(n => n is string s ? s.some() : Option<string>.None);
    public static readonly Parser<object, bool> boolParser = castParser(n => n is bool b ? b.some() : Option<bool>.None);
    public static readonly Parser<object, long> longParser = castParser(asLong);
    /// <summary>
    /// Only numbers stored as long pass: 3000000000 is outside the int range and 2.5 is a double,
    /// so both fail as wrongType.
    /// </summary>
    public static readonly Parser<object, int> intParser =
      castParser(n => asLong(n).filter(l => l >= int.MinValue && l <= int.MaxValue).map(l => (int) l));
    /// <summary>
    /// The filter rejects negative numbers such as -1 as a wrong type, so they never wrap around to
    /// large unsigned values.
    /// </summary>
    public static readonly Parser<object, uint> uintParser =
      castParser(n => asLong(n).filter(l => l >= 0 && l <= uint.MaxValue).map(l => (uint) l));
    /// <summary>
    /// Accepts both kinds of number, though a long can lose precision as float: 16777217 becomes
    /// 16777216.
    /// </summary>
    public static readonly Parser<object, float> floatParser =
      castParser(n => n is long l ? ((float) l).some() : n is double d ? ((float) d).some() : Option<float>.None);
    public static readonly Parser<object, Url> urlParser = stringParser.map(s => new Url(s));

    /// An URL whose parts may hold characters that must be escaped (spaces, non-ASCII): they are; its query stays one.
    public static readonly Parser<object, Url> uriEscapedUrlParser = stringParser.map(s => new Url(string.Join(
      "/", s.Split('/').Select(part => Uri.EscapeDataString(Uri.UnescapeDataString(part))
        .Replace("%3A", ":").Replace("%3F", "?").Replace("%3D", "=").Replace("%26", "&"))
    )));

    /// <summary>
    /// A nested object becomes a config that keeps the path where it was found, so lookups inside
    /// it report full paths.
    /// </summary>
    public static readonly Parser<object, IConfig> configParser = (path, n) =>
      n is IDictionary<string, object> dict
        ? Either<ConfigLookupError, IConfig>.Right(new ConfigNode(path, dict))
        : Either<ConfigLookupError, IConfig>.Left(
          n is Missing ? ConfigLookupError.keyNotFound(path) : ConfigLookupError.wrongType(path, typeof(IConfig), n)
        );

    /// None for null or a missing key.
    public static Parser<object, Option<A>> opt<A>(Parser<object, A> parser) => (path, node) =>
      node == null || node is Missing ? Either<ConfigLookupError, Option<A>>.Right(Option<A>.None) : parser(path, node).map(a => a.some());

    /// <summary>
    /// Stops at the first failing element and returns its error, whose path carries the element
    /// index. An empty array gives an empty list.
    /// </summary>
    public static Parser<object, ImmutableList<A>> immutableListParser<A>(Parser<object, A> parser) => (path, node) => {
      if (!(node is List<object> list))
        return node is Missing ? ConfigLookupError.keyNotFound(path) : ConfigLookupError.wrongType(path, typeof(ImmutableList<A>), node);
      var b = ImmutableList.CreateBuilder<A>();
      for (var i = 0; i < list.Count; i++) {
        var e = parser(path.indexed(i), list[i]);
        if (e.isLeft) return e.__unsafeGetLeft;
        b.Add(e.__unsafeGetRight);
      }
      return b.ToImmutable();
    };

    /// <summary>
    /// Each value is parsed at path / key. When keyParser maps two keys to the same K, the later
    /// value overwrites the earlier one because results are assigned by index.
    /// </summary>
    public static Parser<object, Dictionary<K, V>> dictParser<K, V>(Fn<ConfigPath, string, K> keyParser, Parser<object, V> valueParser) =>
      (path, node) => {
        if (!(node is IDictionary<string, object> dict))
          return node is Missing ? ConfigLookupError.keyNotFound(path) : ConfigLookupError.wrongType(path, typeof(Dictionary<K, V>), node);
        var result = new Dictionary<K, V>();
        foreach (var kv in dict) {
          var keyPath = path / kv.Key;
          var v = valueParser(keyPath, kv.Value);
          if (v.isLeft) return v.__unsafeGetLeft;
          result[keyParser(keyPath, kv.Key)] = v.__unsafeGetRight;
        }
        return result;
      };

    /// Reads `key` of a config object with `parser`.
    public static Parser<object, A> configPathedParser<A>(string key, Parser<object, A> parser) =>
      configParser.flatMap((path, cfg) => cfg.eitherGet(key, parser));

    /// <summary>
    /// Both keys are read from the same object. The second key is tried only if the first succeeds,
    /// because and chains through flatMap.
    /// </summary>
    public static Parser<object, B> configPathedParser<A1, A2, B>(
      string key1, Parser<object, A1> parser1, string key2, Parser<object, A2> parser2, Fn<A1, A2, B> mapper
    ) => configPathedParser(key1, parser1).and(configPathedParser(key2, parser2)).map(t => mapper(t._1, t._2));

    public static Parser<object, B> map<A, B>(this Parser<object, A> p, Fn<A, B> f) => (path, node) => p(path, node).map(f);
    public static Parser<object, B> map<A, B>(this Parser<object, A> p, Fn<ConfigPath, A, B> f) =>
      (path, node) => p(path, node).map(a => f(path, a));

    /// None from `f` fails the parse.
    public static Parser<object, B> flatMap<A, B>(this Parser<object, A> p, Fn<A, Option<B>> f) => p.flatMap((_, a) => f(a));
    /// <summary>
    /// When f gives None, the wrongType error names B as the expected type and reports the node,
    /// not the parsed value.
    /// </summary>
    public static Parser<object, B> flatMap<A, B>(this Parser<object, A> p, Fn<ConfigPath, A, Option<B>> f) =>
      (path, node) => p(path, node).flatMap(a => f(path, a).fold(
        () => Either<ConfigLookupError, B>.Left(ConfigLookupError.wrongType(path, typeof(B), node)),
        b => Either<ConfigLookupError, B>.Right(b)
      ));
    public static Parser<object, B> flatMap<A, B>(this Parser<object, A> p, Fn<ConfigPath, A, Either<ConfigLookupError, B>> f) =>
      (path, node) => p(path, node).flatMap(a => f(path, a));

    /// `f` may throw (a lookup of a config, or anything else): that fails the parse.
    public static Parser<object, B> flatMapTry<A, B>(this Parser<object, A> p, Fn<ConfigPath, A, B> f) =>
      (path, node) => p(path, node).flatMap(a => {
        // A ConfigLookupException keeps its own error and path; any other exception is wrapped
        // together with this node's path.
        try { return Either<ConfigLookupError, B>.Right(f(path, a)); }
        catch (ConfigLookupException e) { return Either<ConfigLookupError, B>.Left(e.error); }
        catch (Exception e) { return Either<ConfigLookupError, B>.Left(ConfigLookupError.fromException(path, e)); }
      });
    public static Parser<object, B> flatMapTry<A, B>(this Parser<object, A> p, Fn<A, B> f) => p.flatMapTry((_, a) => f(a));

    /// <summary>
    /// Both parsers see the same path and node. The first error short-circuits, so p2 does not run.
    /// </summary>
    public static Parser<object, Tpl<A, B>> and<A, B>(this Parser<object, A> p1, Parser<object, B> p2) =>
      (path, node) => p1(path, node).flatMap(a => p2(path, node).map(b => F.t(a, b)));
  }
}
