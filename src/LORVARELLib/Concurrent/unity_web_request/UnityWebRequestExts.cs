/*
 * Turns a UnityWebRequest into a future that is polled every frame. Each outcome lands in one of
 * three cases: no response at all, a response code outside the accepted range, or a success value
 * built by the caller's function. Errors keep the request URL so a log can name it. The simpler
 * variants fold both error kinds into one LogEntry, and one of them returns the raw downloaded
 * bytes.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.Networking;

namespace com.beltelor.LORVARELLib.Concurrent.unity_web_request {
  /// The HTTP status codes that count as success.
  public struct AcceptedResponseCodes {
    /// <summary>
    /// Both ends are inclusive, so 200 and 299 pass while 300 fails.
    /// </summary>
    public static readonly AcceptedResponseCodes _20X = new AcceptedResponseCodes(200, 299);

    readonly long from, to;
    public AcceptedResponseCodes(long from, long to) { this.from = from; this.to = to; }
    public bool contains(long code) => code >= from && code <= to;
    public override string ToString() => $"{nameof(AcceptedResponseCodes)}({from}-{to})";
  }

  /// The request got no response at all.
  public struct NoInternetError {
    public readonly string message;
    public NoInternetError(string message) { this.message = message; }
    public override string ToString() => $"{nameof(NoInternetError)}({message})";
  }

  public struct WebRequestError {
    public readonly Url url;
    /// What went wrong: the server's answer was not accepted, or there was no answer.
    public readonly Either<LogEntry, NoInternetError> message;

    public WebRequestError(Url url, Either<LogEntry, NoInternetError> message) {
      this.url = url;
      this.message = message;
    }

    /// <summary>
    /// Both error kinds end as one LogEntry: an unaccepted answer passes its entry through
    /// unchanged, and no answer becomes a simple entry naming the URL. The field is copied into a
    /// local because a lambda inside a struct cannot capture this.
    /// </summary>
    public LogEntry simplify { get {
      var u = url;
      return message.fold(e => e, noInternet => LogEntry.simple($"No internet while requesting {u.url}: {noInternet.message}", false));
    } }

    public override string ToString() => $"{nameof(WebRequestError)}({url}, {message})";
  }

  public static class UnityWebRequestExts {
    /// Sends the request; the future completes on the frame loop once it is done.
    public static Future<Either<WebRequestError, A>> toFuture<A>(
      this UnityWebRequest req, AcceptedResponseCodes acceptedResponseCodes, Fn<UnityWebRequest, A> onSuccess
    ) {
      var f = Future<Either<WebRequestError, A>>.async(out var promise);
      // The request is sent before polling starts, and EveryFrame first checks on the next frame.
      req.SendWebRequest();
      ASync.EveryFrame(() => {
        if (!req.isDone) return true;
        var url = new Url(req.url);
        // The network error check comes first, so a request with no answer ends as NoInternetError
        // and never reaches the response code check.
        if (req.isNetworkError)
          promise.complete(new WebRequestError(url, Either<LogEntry, NoInternetError>.Right(new NoInternetError(req.error))));
        else if (!acceptedResponseCodes.contains(req.responseCode))
          promise.complete(new WebRequestError(url, Either<LogEntry, NoInternetError>.Left(new LogEntry(
            $"Received response code {req.responseCode} was not in {acceptedResponseCodes}", extras: System.Collections.Immutable
              .ImmutableArray.Create(F.t("url", req.url), F.t("response", req.downloadHandler.text ?? ""))
          ))));
        else promise.complete(onSuccess(req));
        // Returning false stops the per-frame polling once the promise has been completed.
        return false;
      });
      return f;
    }

    public static Future<Either<LogEntry, A>> toFutureSimple<A>(
      this UnityWebRequest req, AcceptedResponseCodes acceptedResponseCodes, Fn<UnityWebRequest, A> onSuccess
    ) => req.toFuture(acceptedResponseCodes, onSuccess).map(e => e.mapLeft(err => err.simplify));

    public static Future<Either<LogEntry, byte[]>> downloadToRamSimpleError(
      this UnityWebRequest req, AcceptedResponseCodes acceptedResponseCodes
    ) => req.toFutureSimple(acceptedResponseCodes, r => r.downloadHandler.data);

    /// The downloaded text, None when there was none.
    public static Option<string> downloadedText(this UnityWebRequest req) {
      // Null and empty text both give None.
      var text = req.downloadHandler.text;
      return string.IsNullOrEmpty(text) ? Option<string>.None : text.some();
    }
  }
}
