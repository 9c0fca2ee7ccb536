/*
 * Builds error reports in the JSON format of Sentry's store requests. DSN.parse turns a project
 * DSN into the store endpoint and its keys. message merges tags and extras for one log entry in a
 * fixed order: static app and system values first, then the entry's own values, then values from
 * the ExtraData callbacks. Each later source overwrites equal keys. createLogOnError wraps this in
 * an ErrorReporter.OnError that only prints the report with Debug.Log.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text.Json;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger.Reporting {
  /// Error reports in the format of Sentry's store API.
  public static class SentryAPI {
    /// Where a Sentry project takes reports: `{scheme}://{publicKey}:{secretKey}@{host}/{projectId}`.
    public struct DSN {
      public struct Keys {
        public readonly string publicKey, secretKey;

        public Keys(string publicKey, string secretKey) {
          this.publicKey = publicKey;
          this.secretKey = secretKey;
        }
      }

      public readonly Uri reportingUrl;
      public readonly Keys keys;

      public DSN(Uri reportingUrl, Keys keys) {
        this.reportingUrl = reportingUrl;
        this.keys = keys;
      }

      public static Either<string, DSN> parse(string dsn) {
        Uri uri;
        // Only absolute URLs pass; any other input gives a Left that quotes it.
        if (!Uri.TryCreate(dsn, UriKind.Absolute, out uri)) return Either<string, DSN>.Left($"Not an URL: '{dsn}'");
        // User info 'pub:sec' splits into the two keys. With no ':' the secret key is empty, and
        // with no user info the public key is empty and parsing fails.
        var userInfo = uri.UserInfo.Split(':');
        // The project id is the path without slashes, so '/42/' gives '42'; an empty path fails.
        var projectId = uri.AbsolutePath.Trim('/');
        if (userInfo[0].Length == 0 || projectId.Length == 0)
          return Either<string, DSN>.Left($"A DSN needs a public key and a project id: '{dsn}'");
        // The store URL keeps the scheme, host and port, drops the user info, and puts the project
        // id between /api/ and /store/.
        return Either<string, DSN>.Right(new DSN(
          new Uri($"{uri.Scheme}://{uri.Authority}/api/{projectId}/store/"),
          new Keys(userInfo[0], userInfo.Length > 1 ? userInfo[1] : "")
        ));
      }

      /// <summary>
      /// Leaves out the secret key.
      /// </summary>
      public override string ToString() => $"{nameof(DSN)}({reportingUrl}, key: {keys.publicKey})";
    }

    /// Tags and extras that are read anew for each report.
    public struct ExtraData {
      public delegate void AddTag(string key, string value);
      public delegate void AddExtra(string key, string value);

      /// <summary>
      /// Called for each report with a callback that adds a tag; it runs after the static and entry
      /// tags, so its values win.
      /// </summary>
      public readonly Act<AddTag> addTags;
      public readonly Act<AddExtra> addExtras;

      public ExtraData(Act<AddTag> addTags, Act<AddExtra> addExtras) {
        this.addTags = addTags;
        this.addExtras = addExtras;
      }
    }

    /// Sentry's user interface: who had the error.
    public struct UserInterface {
      public struct Id {
        public readonly string id;
        public Id(string id) { this.id = id; }
      }

      public struct IpAddress {
        public readonly string address;
        public IpAddress(string address) { this.address = address; }
      }

      public readonly Option<Id> id;
      public readonly Option<IpAddress> ipAddress;
      public readonly Option<string> email, username;
      public readonly IDictionary<string, string> extras;

      public UserInterface(
        These<Id, IpAddress> idOrIpAddress, Option<string> email, Option<string> username,
        IDictionary<string, string> extras
      ) {
        // Whichever of id and IP address the These holds becomes Some.
        id = idOrIpAddress.thisValue;
        ipAddress = idOrIpAddress.thatValue;
        this.email = email;
        this.username = username;
        this.extras = extras;
      }

      /// <summary>
      /// Writes only the fields that are Some; extras go under 'data', and only when there are any.
      /// </summary>
      public Dictionary<string, object> toJson() {
        var json = new Dictionary<string, object>();
        foreach (var i in id) json["id"] = i.id;
        foreach (var ip in ipAddress) json["ip_address"] = ip.address;
        foreach (var e in email) json["email"] = e;
        foreach (var u in username) json["username"] = u;
        if (extras.Count != 0) json["data"] = extras;
        return json;
      }
    }

    public struct SendOnErrorData {
      public readonly ErrorReporter.AppInfo appInfo;
      public readonly ExtraData extraData;
      public readonly Option<UserInterface> userInterface;
      public readonly ImmutableDictionary<string, string> staticTags, staticExtras;

      public SendOnErrorData(
        ErrorReporter.AppInfo appInfo, ExtraData extraData, Option<UserInterface> userInterface,
        ImmutableDictionary<string, string> staticTags, ImmutableDictionary<string, string> staticExtras
      ) {
        this.appInfo = appInfo;
        this.extraData = extraData;
        this.userInterface = userInterface;
        this.staticTags = staticTags;
        this.staticExtras = staticExtras;
      }
    }

    /// <summary>
    /// Three tags: bundle identifier, product name and the Unity runtime platform.
    /// </summary>
    public static ImmutableDictionary<string, string> staticTags(ErrorReporter.AppInfo appInfo) =>
      ImmutableDictionary<string, string>.Empty
        .Add("App:BundleIdentifier", appInfo.bundleIdentifier)
        .Add("App:ProductName", appInfo.productName)
        .Add("App:Platform", Application.platform.ToString());

    /// <summary>
    /// Read once when the class initializes: OS version and processor count.
    /// </summary>
    public static readonly ImmutableDictionary<string, string> staticExtras =
      ImmutableDictionary<string, string>.Empty
        .Add("OS", Environment.OSVersion.ToString())
        .Add("ProcessorCount", Environment.ProcessorCount.ToString());

    /// The report of one log entry, as the JSON body of a store request.
    public static string message(SendOnErrorData data, Log.Level level, LogEntry entry) {
      // Copies, so the per-report additions below don't change the shared static dictionaries.
      var tags = new Dictionary<string, string>(data.staticTags);
      var extras = new Dictionary<string, string>(data.staticExtras);
      foreach (var t in entry.tags) tags[t._1] = t._2;
      foreach (var e in entry.extras) extras[e._1] = e._2;
      // Either callback may be null, and it is then skipped.
      data.extraData.addTags?.Invoke((k, v) => tags[k] = v);
      data.extraData.addExtras?.Invoke((k, v) => extras[k] = v);
      // A backtrace, when present, overrides any 'backtrace' extra from the sources above.
      foreach (var bt in entry.backtrace) extras["backtrace"] = bt.ToString();

      var json = new Dictionary<string, object> {
        { "event_id", Guid.NewGuid().ToString("N") },
        { "timestamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss") },
        { "level", level == Log.Level.WARN ? "warning" : level <= Log.Level.ERROR ? "error" : "info" },
        { "logger", "LORVARELLib" },
        { "platform", "csharp" },
        { "message", entry.message },
        { "release", $"{data.appInfo.bundleIdentifier}@{data.appInfo.bundleVersion}" },
        { "tags", tags },
        { "extra", extras }
      };
      // The user block appears only when a UserInterface is given.
      foreach (var ui in data.userInterface) json["user"] = ui.toJson();
      // Level maps WARN to 'warning', ERROR and NONE to 'error', and the rest to 'info'; the
      // timestamp is UTC to the second, and release reads 'bundleIdentifier@bundleVersion'.
      return JsonSerializer.Serialize(json);
    }

    /// Writes the report that would be sent to the console, for the editor.
    public static ErrorReporter.OnError createLogOnError(SendOnErrorData sendData, DSN sentryDsn) =>
      (level, entry) => Debug.Log($"Sentry report for {sentryDsn.reportingUrl}: {message(sendData, level, entry)}");
  }
}
