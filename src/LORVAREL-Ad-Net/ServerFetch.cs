/*
 * Sends ad requests to the ad server through UnityWebRequest and turns each reply into a Future of
 * Either<LogEntry, Option<A>>. fetch builds the ad URL and form parameters and hands them to a
 * pluggable Post function. Each reply goes through parse, which checks a marker header, reads the
 * body and then runs a body parser. A reply without the marker header, or a body of "null", yields
 * None rather than an error. Empty bodies and parse failures become Left log entries, merged with
 * any Left the transport future produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Concurrent.unity_web_request;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine.Networking;

namespace com.beltelor.LORVARELGame.AdNetworks.lorvarel_ad_net {

  public static class ServerFetch {
    /// <summary>
    /// Transport abstraction for fetch; unityWebRequestPost has exactly this shape, so either it or
    /// any other function of this signature can be passed in.
    /// </summary>
    public delegate Future<Either<LogEntry, A>> Post<A>(Url url, IEnumerable<KeyValuePair<string, string>> parameters, Fn<Response, A> onSuccess);

    /// <summary>
    /// Only 20X status codes are accepted; passing the UnityWebRequest to onSuccess relies on the
    /// implicit conversion to Response defined below.
    /// </summary>
    public static Future<Either<LogEntry, A>> unityWebRequestGet<A>(Url url, Fn<Response, A> onSuccess) =>
      UnityWebRequest.Get(url).toFutureSimple(AcceptedResponseCodes._20X, response => onSuccess(response));

    public static Future<Either<LogEntry, A>> unityWebRequestPost<A>(Url url, IEnumerable<KeyValuePair<string, string>> parameters, Fn<Response, A> onSuccess) {
      var form = new UnityEngine.WWWForm();
      foreach (var pair in parameters) {
        form.AddField(pair.Key, pair.Value);
      }
      // Same 20X rule and Response conversion as the GET variant, with the parameters sent as form
      // fields.
      return UnityWebRequest.Post(url, form).toFutureSimple(AcceptedResponseCodes._20X, response => onSuccess(response));
    }

    /// <summary>
    /// The returned delegate resolves to Right(None) for "no ad", Right(Some) for a processed ad,
    /// and Left for any failure along the way.
    /// </summary>
    public static Fetch<A> fetch<A>(Post<Either<LogEntry, Option<A>>> post) =>
      delegate(ServerAPI.FetchArgs args, Fn<ServerAPI.AdServerResponse, Either<LogEntry, A>> processResponse, ILog log) {
        // The "/" operator on Url appends the "ad" path segment to the configured base URL.
        var url = args.staticArgs.baseUrl / "ad";
        // Materialised once so the same parameters are both posted and, lazily, printed in the
        // debug log below.
        var argParams = args.toParams().ToArray();
        var nested = post(url, argParams, response =>
          parse<Option<A>>(response, log, url, responseBody =>
              responseBody == "null"
                ? (Either<LogEntry, Option<A>>) Option<A>.None
                : parseResponseBodyAsJson(responseBody, ServerAPI.AdServerResponse.parser)
                  .flatMapRight(processResponse)
                  .mapRight(F.some),
            // Have to vomit params here since AdServerResponse does not have all of them
            () => $" ({argParams.mkStringEnum(", ", "[", "]")})"
          ).mapRight(a => a.flatten())
        );
        // Merges the transport Left from post with the Left from parsing into a single Either.
        return new FetchResult<A>(nested.map(EitherExts.flatten));
      };
    
    /// <summary>
    /// Fails in two distinct stages, first on invalid JSON syntax, then on JSON that the given
    /// parser rejects; each Left carries the underlying extras.
    /// </summary>
    public static Either<LogEntry, A> parseResponseBodyAsJson<A>(this string responseBody, Config.Parser<object, A> parser) {
      var json = Config.parseJson(responseBody);
      if (json.isLeft) {
        return new LogEntry(
          "Can't parse server response as JSON", 
          extras: json.__unsafeGetLeft.getExtras()
        );
      }
      else {
        var cfg = json.__unsafeGetRight;
        var either = cfg.eitherAs(parser);
        if (either.isLeft) {
          var error = either.__unsafeGetLeft;
          return new LogEntry(
            $"Can't read json as lorvarel ad net server response: {error.kind}", 
            extras: error.extras
          );
        }
        else {
          return either.__unsafeGetRight;
        }
      }
    }

    /// <summary>
    /// Returns Right(None) for replies lacking the ad network marker, Left for empty or unparsable
    /// bodies, and Right(Some) otherwise.
    /// </summary>
    public static Either<LogEntry, Option<ParsedResponse>> parse<ParsedResponse>(
      this Response response, ILog log, Url url,
      Fn<string, Either<LogEntry, ParsedResponse>> parser,
      Fn<string> onResponseBodyFetchedAdditionalLog
    ) {
      // A missing header or any value other than exactly "yes" is treated as a non-ad-network
      // reply and reported as no result, not as an error.
      if (!response.getHeader("X-LORVAREL-AdNet").exists("yes")) {
        if (log.isDebug()) log.debug("LORVARELAdNet response received not from lorvarel ad network!");
        return Option<ParsedResponse>.None;
      }

      var data = response.getData();
      if (data.isNone) return LogEntry.simple("Response from server was empty.");
      var responseBody = data.__unsafeGetValue;

      // The extra log text is produced only when debug logging is on, so callers can pass
      // something costly to build.
      if (log.isDebug()) {
        log.debug($"response for {url}{onResponseBodyFetchedAdditionalLog()}: '{responseBody}'");
      }

      var parsedResponseE = parser(responseBody);
      // Prefixes the parser's message with the target type name, keeping the original entry's
      // other data.
      if (parsedResponseE.isLeft) return parsedResponseE.__unsafeGetLeft.withMessage(msg => $"Can't parse response as {typeof(ParsedResponse)}: {msg}");
      var parsedResponse = parsedResponseE.__unsafeGetRight;

      return F.some(parsedResponse);
    }

    /// <summary>
    /// Wraps header lookup and body access as functions, so parse can run on a real UnityWebRequest
    /// or on any hand-built pair of getters.
    /// </summary>
    public struct Response : IEquatable<Response> {
      public readonly Fn<string, Option<string>> getHeader;
      public readonly Fn<Option<string>> getData;

      /// <summary>
      /// Both getters read from the request only when they are invoked, not at conversion time.
      /// </summary>
      public static implicit operator Response(UnityWebRequest response) =>
        new Response(header => response.GetResponseHeader(header).opt(), response.downloadedText);

      public Response(Fn<string, Option<string>> getHeader, Fn<Option<string>> getData) {
        this.getHeader = getHeader;
        this.getData = getData;
      }

      public override string ToString() => $"Response(getHeader: {getHeader}, getData: {getData})";

      /// <summary>
      /// Combines the two delegate hashes with the usual 397 multiply and xor; unchecked lets the
      /// multiplication wrap instead of throwing.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ (getHeader != null ? getHeader.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (getData != null ? getData.GetHashCode() : 0);
          return hashCode;
        }
      }

      /// <summary>
      /// Equality is delegate equality of the two getters, not a comparison of actual header or
      /// body contents.
      /// </summary>
      public bool Equals(Response other) => getHeader.Equals(other.getHeader) && getData.Equals(other.getData);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is Response && Equals((Response) obj);
      }

      public static bool operator ==(Response left, Response right) => left.Equals(right);
      public static bool operator !=(Response left, Response right) => !left.Equals(right);
    }
  }
}
