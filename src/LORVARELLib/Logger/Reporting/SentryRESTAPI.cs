/*
 * Builds error callbacks that post each reported log entry as JSON to a Sentry store endpoint. The
 * callback formats the entry through SentryAPI.message and hands it to send, which posts without
 * waiting and writes any failure straight to the Unity console.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace com.beltelor.LORVARELLib.Logger.Reporting {
  /// Sends error reports to Sentry's store API over HTTP.
  public static class SentryRESTAPI {
    static readonly HttpClient http = new HttpClient();

    public static ErrorReporter.OnError createSendOnError(
      SentryAPI.SendOnErrorData sendData, Uri reportingUrl, SentryAPI.DSN.Keys keys, bool onlySendUniqueErrors
    ) {
      // Messages already sent; shared by every call of the returned callback.
      var sent = new HashSet<string>();
      return (level, entry) => {
        // Add returns false for a message seen before, so with onlySendUniqueErrors two entries
        // with message "x" are sent once.
        if (onlySendUniqueErrors && !sent.Add(entry.message)) return;
        send(reportingUrl, keys, SentryAPI.message(sendData, level, entry));
      };
    }

    static void send(Uri reportingUrl, SentryAPI.DSN.Keys keys, string json) {
      var request = new HttpRequestMessage(HttpMethod.Post, reportingUrl) {
        Content = new StringContent(json, Encoding.UTF8, "application/json")
      };
      request.Headers.TryAddWithoutValidation("X-Sentry-Auth",
        "Sentry sentry_version=7, sentry_client=LORVARELLib/1.0, " +
        $"sentry_timestamp={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}, " +
        $"sentry_key={keys.publicKey}, sentry_secret={keys.secretKey}"
      );
      // The continuation disposes the request and, on success, the response.
      http.SendAsync(request).ContinueWith(t => {
        request.Dispose();
        // Not through the logger: a failed report must not be reported again.
        if (t.IsFaulted) UnityEngine.Debug.LogWarning($"Sentry report failed: {t.Exception?.InnerException?.Message}");
        else using (t.Result) if (!t.Result.IsSuccessStatusCode) UnityEngine.Debug.LogWarning($"Sentry report failed: HTTP {(int) t.Result.StatusCode}");
      });
    }
  }
}
