/*
 * Builds and parses URL query strings: append escapes each key and value and joins the pairs with
 * '&', while parseKV splits a string back into unescaped pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace com.beltelor.LORVARELLib.Net {
  /// Builds an URL query string ("a=1&b=2"), escaping keys and values.
  public class QueryString {
    readonly StringBuilder sb = new StringBuilder();

    public static QueryString build(IEnumerable<KeyValuePair<string, string>> parameters) {
      var qs = new QueryString();
      foreach (var kv in parameters) qs.append(kv.Key, kv.Value);
      return qs;
    }

    public QueryString append(string key, string value) {
      // The separator goes only between pairs, so appending a=1 then b=2 gives "a=1&b=2" with no
      // leading '&'.
      if (sb.Length != 0) sb.Append('&');
      // A null value is written as an empty one, as "key=".
      sb.Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
      return this;
    }

    public string queryString => sb.ToString();
    public override string ToString() => queryString;

    /// The key-value pairs of a query string, unescaped; a key without '=' has an empty value.
    public static IEnumerable<Tpl<string, string>> parseKV(string queryString) =>
      (queryString ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(part => {
        var idx = part.IndexOf('=');
        // '+' is turned into a space before unescaping, as form encoding writes spaces; "a+b%21"
        // gives "a b!".
        Fn<string, string> unescape = s => Uri.UnescapeDataString(s.Replace('+', ' '));
        return idx < 0 ? pair(unescape(part), "") : pair(unescape(part.Substring(0, idx)), unescape(part.Substring(idx + 1)));
      });

    static Tpl<string, string> pair(string a, string b) => new Tpl<string, string>(a, b);
  }
}
