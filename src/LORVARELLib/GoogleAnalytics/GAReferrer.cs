/*
 * Holds where a user came from: the raw referrer text and the campaign fields read from it, each
 * as an Option. fromQueryString splits an install referrer into decoded key/value pairs and maps
 * the utm_campaign, utm_source, utm_medium, utm_term, utm_content and utm_id keys to the campaign
 * fields. documentReferrer is None there.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.GoogleAnalytics {
  /// Where the user came from: the raw referrer and the campaign fields GA reads from it.
  public class GAReferrer {
    public readonly string raw;
    public readonly Option<string>
      documentReferrer, campaignName, campaignSource, campaignMedium, campaignKeyword, campaignContent, campaignId;

    public GAReferrer(
      string raw, Option<string> documentReferrer, Option<string> campaignName, Option<string> campaignSource,
      Option<string> campaignMedium, Option<string> campaignKeyword, Option<string> campaignContent,
      Option<string> campaignId
    ) {
      this.raw = raw;
      this.documentReferrer = documentReferrer;
      this.campaignName = campaignName;
      this.campaignSource = campaignSource;
      this.campaignMedium = campaignMedium;
      this.campaignKeyword = campaignKeyword;
      this.campaignContent = campaignContent;
      this.campaignId = campaignId;
    }

    /// Reads the utm_* campaign parameters of an install referrer such as
    /// `utm_source=google&utm_medium=cpc&utm_campaign=spring`.
    public static GAReferrer fromQueryString(string query) {
      var kv = new Dictionary<string, string>();
      // A leading '?' is dropped, then the text splits on '&'; empty pieces from '&&' or a
      // trailing '&' are skipped.
      foreach (var part in query.TrimStart('?').Split('&')) {
        if (part.Length == 0) continue;
        var idx = part.IndexOf('=');
        var key = decode(idx == -1 ? part : part.Substring(0, idx));
        // The first occurrence of a key wins, so 'utm_source=a&utm_source=b' gives source a; a key
        // without '=' maps to an empty string.
        if (!kv.ContainsKey(key)) kv[key] = idx == -1 ? "" : decode(part.Substring(idx + 1));
      }
      Option<string> get(string key) {
        string value;
        // Missing keys and empty values both give None, so 'utm_term=' leaves campaignKeyword
        // None.
        return kv.TryGetValue(key, out value) && value.Length != 0 ? F.some(value) : Option<string>.None;
      }
      return new GAReferrer(
        query, Option<string>.None, get("utm_campaign"), get("utm_source"), get("utm_medium"),
        get("utm_term"), get("utm_content"), get("utm_id")
      );
    }

    /// <summary>
    /// '+' becomes a space before percent-decoding, so 'spring+sale%21' reads 'spring sale!'.
    /// </summary>
    static string decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

    public override string ToString() =>
      $"{nameof(GAReferrer)}({nameof(raw)}: {raw}, {nameof(documentReferrer)}: {documentReferrer}, " +
      $"{nameof(campaignName)}: {campaignName}, {nameof(campaignSource)}: {campaignSource}, " +
      $"{nameof(campaignMedium)}: {campaignMedium}, {nameof(campaignKeyword)}: {campaignKeyword}, " +
      $"{nameof(campaignContent)}: {campaignContent}, {nameof(campaignId)}: {campaignId})";
  }
}
