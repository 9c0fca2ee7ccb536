/*
 * Describes one crunchy event as a type string plus two ordered lists of key-value pairs: one goes
 * into the request query string, the other is sent as POST fields.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace com.beltelor.LORVARELGame.Analytics {
  public struct CrunchyData {
    public static readonly ImmutableArray<KeyValuePair<string, string>> emptyParams =
      ImmutableArray<KeyValuePair<string, string>>.Empty;

    public static ImmutableArray<KeyValuePair<string, string>>.Builder newBuilder() =>
      ImmutableArray.CreateBuilder<KeyValuePair<string, string>>();

    public readonly string type;
    public readonly ImmutableArray<KeyValuePair<string, string>> queryParams;
    public readonly ImmutableArray<KeyValuePair<string, string>> postParams;

    public CrunchyData(
      string type, 
      ImmutableArray<KeyValuePair<string, string>> queryParams,
      ImmutableArray<KeyValuePair<string, string>> postParams
    ) {
      this.type = type;
      this.queryParams = queryParams;
      this.postParams = postParams;
    }

    /// <summary>
    /// Copies the dictionary's pairs, in its enumeration order, into the query params and sends no
    /// post params.
    /// </summary>
    public CrunchyData(string type, IDictionary<string, string> dict) 
      : this(type, ImmutableArray.CreateRange(dict)) { }

    /// <summary>
    /// Uses the shared empty array for post params.
    /// </summary>
    public CrunchyData(string name, ImmutableArray<KeyValuePair<string, string>> data) 
      : this(name, data, emptyParams) { }
  }
}
