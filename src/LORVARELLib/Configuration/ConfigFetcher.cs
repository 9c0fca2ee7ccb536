using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Configuration {
  /// Downloads config JSON over HTTP.
  public static class ConfigFetcher {
    /// An URL with the tags and extras that go into the logs of its errors.
    public struct UrlWithContext : IEquatable<UrlWithContext> {
      public readonly Uri url;
      public readonly ImmutableArray<Tpl<string, string>> tags, extras;

      public UrlWithContext(Uri url, ImmutableArray<Tpl<string, string>> tags, ImmutableArray<Tpl<string, string>> extras) {
        this.url = url;
        this.tags = tags;
        this.extras = extras;
      }

      static readonly ISerializedRW<ImmutableArray<Tpl<string, string>>> kvsRW =
        SerializedRW.immutableArray(SerializedRW.tpl(SerializedRW.str, SerializedRW.str));

      /// <summary>
      /// Writes the URL as its string form, then tags, then extras, each array as a count followed
      /// by its pairs; reading parses the string back with new Uri.
      /// </summary>
      public static readonly ISerializedRW<UrlWithContext> serializedRW = SerializedRW.and(
        SerializedRW.str, kvsRW, kvsRW,
        (url, tags, extras) => new UrlWithContext(new Uri(url), tags, extras),
        u => u.url.ToString(), u => u.tags, u => u.extras
      );

      /// <summary>
      /// Tags and extras compare element by element in order; the static Equals call lets a null
      /// url match only another null url.
      /// </summary>
      public bool Equals(UrlWithContext other) =>
        Equals(url, other.url) && tags.SequenceEqual(other.tags) && extras.SequenceEqual(other.extras);
      public override bool Equals(object obj) => obj is UrlWithContext && Equals((UrlWithContext) obj);
      /// <summary>
      /// Hashes the url alone, which still gives equal values equal hashes because Equals requires
      /// equal urls; a default value with no url hashes to 0.
      /// </summary>
      public override int GetHashCode() => url == null ? 0 : url.GetHashCode();
      public override string ToString() => $"{nameof(UrlWithContext)}({url})";
    }

    /// GETs the URL; an error status or no answer gives a ConfigWWWError.
    public static Tpl<UrlWithContext, Future<Either<ConfigFetchError, WWWWithHeaders>>> fetch(UrlWithContext url) {
      // Constructing the WWW starts the download. Both failure shapes, no answer and an error
      // answer, become a ConfigWWWError, and a success keeps the WWW together with its
      // responseHeaders.
      var www = new WWW(url.url.ToString());
      var future = www.toFuture().value.map(e => e.fold(
        noAnswer => Either<ConfigFetchError, WWWWithHeaders>.Left(new ConfigWWWError(url, noAnswer)),
        answer => answer.fold(
          error => Either<ConfigFetchError, WWWWithHeaders>.Left(new ConfigWWWError(url, error)),
          w => Either<ConfigFetchError, WWWWithHeaders>.Right(new WWWWithHeaders(w, w.responseHeaders))
        )
      ));
      return F.t(url, future);
    }

    /// Fails the fetch unless the answer's `header` is `expected`.
    public static Tpl<UrlWithContext, Future<Either<ConfigFetchError, WWWWithHeaders>>> checkingServerHeader(
      Tpl<UrlWithContext, Future<Either<ConfigFetchError, WWWWithHeaders>>> fetch, string header, string expected
    ) {
      var url = fetch._1;
      // flatMap leaves an earlier error as it is, so only a successful answer is checked; a
      // missing header is reported with an actual of None.
      return F.t(url, fetch._2.map(e => e.flatMap(w => {
        var actual = w.headers.TryGetValue(header, out var v) ? v.some() : Option<string>.None;
        return actual.exists(expected)
          ? Either<ConfigFetchError, WWWWithHeaders>.Right(w)
          : Either<ConfigFetchError, WWWWithHeaders>.Left(new ConfigWrongServerHeaderError(url, header, expected, actual));
      })));
    }

    /// Fails the fetch with a ConfigTimeoutError if it is not done within `timeout` of real time.
    public static Tpl<UrlWithContext, Future<Either<ConfigFetchError, WWWWithHeaders>>> withTimeout(
      this Tpl<UrlWithContext, Future<Either<ConfigFetchError, WWWWithHeaders>>> fetch, Duration timeout
    ) {
      var url = fetch._1;
      // A new future whose promise is completed by whichever comes first, the fetch result or the
      // timeout; tryComplete ignores the later one.
      var f = Future<Either<ConfigFetchError, WWWWithHeaders>>.async(out var promise);
      fetch._2.onComplete(e => promise.tryComplete(e));
      // The deadline is on the real-time clock, so Time.timeScale does not stretch it: a 5-second
      // timeout started at 10.0 ends at 15.0.
      var end = Time.realtimeSinceStartup + timeout.seconds;
      // Polled once per frame; returning false stops the polling, which happens on the first frame
      // after the future completes or the deadline passes.
      ASync.EveryFrame(() => {
        if (f.isCompleted) return false;
        if (Time.realtimeSinceStartup < end) return true;
        promise.tryComplete(Either<ConfigFetchError, WWWWithHeaders>.Left(new ConfigTimeoutError(url, timeout)));
        return false;
      });
      return F.t(url, f);
    }
  }

  public struct WWWWithHeaders {
    public readonly WWW www;
    public readonly IDictionary<string, string> headers;

    public WWWWithHeaders(WWW www, IDictionary<string, string> headers) {
      this.www = www;
      this.headers = headers;
    }
  }

  public abstract class ConfigFetchError {
    public readonly ConfigFetcher.UrlWithContext url;
    public readonly string message;

    protected ConfigFetchError(ConfigFetcher.UrlWithContext url, string message) {
      this.url = url;
      this.message = message;
    }

    /// <summary>
    /// Uses the runtime subclass name, giving for example ConfigTimeoutError(&lt;url&gt;: Timed out
    /// after Duration(5000ms)).
    /// </summary>
    public override string ToString() => $"{GetType().Name}({url.url}: {message})";
  }

  /// No answer, or an answer with an error status.
  public class ConfigWWWError : ConfigFetchError {
    public ConfigWWWError(ConfigFetcher.UrlWithContext url, string error) : base(url, $"WWW error: {error}") {}
  }

  public class ConfigTimeoutError : ConfigFetchError {
    public ConfigTimeoutError(ConfigFetcher.UrlWithContext url, Duration timeout) : base(url, $"Timed out after {timeout}") {}
  }

  public class ConfigWrongServerHeaderError : ConfigFetchError {
    public ConfigWrongServerHeaderError(ConfigFetcher.UrlWithContext url, string header, string expected, Option<string> actual)
      : base(url, $"Expected server header '{header}' to be '{expected}', but it was {actual}") {}
  }
}
