using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace LORVARELGame.Tests {
  /// Plays the host around the framework: the company's servers (the stand-in, in this process), time passing.
  static class Host {
    /// <summary>
    /// The repository root is the first parent holding stubs/server/data. Past the filesystem root,
    /// GetDirectoryName returns null and Path.Combine throws.
    /// </summary>
    public static readonly string repo = findRepo(AppContext.BaseDirectory);

    static string findRepo(string dir) =>
      Directory.Exists(Path.Combine(dir, "stubs", "server", "data")) ? dir : findRepo(Path.GetDirectoryName(dir));

    /// <summary>
    /// Each call gives a new, unique folder.
    /// </summary>
    public static string tempDir() {
      var dir = Path.Combine(Path.GetTempPath(), "lorvarel-tests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }

    /// The stand-in server's data, as the repository ships it.
    public static readonly string serverData = Path.Combine(repo, "stubs", "server", "data");

    /// A copy of the server's data in `to` (a new folder if not given), for a test to change.
    public static string copyServerData(string to = null) {
      // File.Copy does not overwrite, so a `to` that already holds these files throws.
      to = to ?? tempDir();
      foreach (var f in Directory.GetFiles(serverData, "*", SearchOption.AllDirectories)) {
        var dest = Path.Combine(to, Path.GetRelativePath(serverData, f));
        Directory.CreateDirectory(Path.GetDirectoryName(dest));
        File.Copy(f, dest);
      }
      return to;
    }

    public static int freePort() {
      // Port 0 lets the OS choose a free port, which is read and then released.
      var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
      l.Start();
      var port = ((System.Net.IPEndPoint) l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    /// A stand-in server on a free port (or `port`), serving a copy of stubs/server/data that `edit` may change.
    public static StandInServer.Server server(Action<string> edit = null, int port = 0) {
      var data = copyServerData();
      edit?.Invoke(data);
      return new StandInServer.Server(port == 0 ? freePort() : port, data).start();
    }

    /// The server of the settings resource (LORVARELSettings.json), started once for the tests that reach it.
    public static readonly Lazy<StandInServer.Server> settingsServer = new Lazy<StandInServer.Server>(() => server(port: 8641));

    /// The start, booted once for the process as a developer's build on the Android device stand-in, against the
    /// settings' server: the device's install referrer carries a post-install URL, and its SDKs hand out their objects.
    public static readonly Lazy<LORVARELGameStart> start = new Lazy<LORVARELGameStart>(() => {
      LORVARELErrorReporting.init(); // errors go to the server's Sentry store, as off Android
      var server = settingsServer.Value;
      // These are restored in finally, so the boot's Android platform, DEBUG level and storage do
      // not outlast it.
      var (platform, storage, level) = (Application.platform, Application.persistentDataPath, Log.d.level);
      try {
        freshStorage();
        Application.platform = RuntimePlatform.Android;
        Log.d.level = Log.Level.DEBUG; // the ads' test network runs
        AndroidDevice.answer("com.beltelor.tlplib.InstallReferrerReceiver", "getReferrer",
          _ => $"utm_source=store&postinst={Uri.EscapeDataString(server.baseUrl + "/postinstall/example")}");
        // Each SDK factory returns an object of the SDK's own class.
        foreach (var (sdk, factory) in new[] {
          ("com.google.firebase.analytics.FirebaseAnalytics", "getInstance"), (AppEventsLogger.CLASS, "newLogger")
        }) AndroidDevice.answer(sdk, factory, _ => new AndroidJavaObject(sdk));
        new GameObject("First scene").AddComponent<LORVARELGameStart>();
        // The boot gets up to 60 seconds of real time.
        waitFor(() => LORVARELGameStart.instance.done, 60);
        return LORVARELGameStart.instance;
      }
      finally {
        Application.platform = platform;
        Application.persistentDataPath = storage;
        Log.d.level = level;
      }
    });

    /// Runs frames of `frame` game seconds (with a sleep of `sleepMs` between, so that HTTP answers arrive) until
    /// `done` or until `seconds` of real time pass; tells whether `done`.
    public static bool frames(Func<bool> done, double seconds, float frame = 0.02f, int sleepMs = 5) {
      var clock = Stopwatch.StartNew();
      while (true) {
        // `done` is checked before each frame, so a condition that is already true runs no frame;
        // the timeout is checked after it.
        if (done()) return true;
        if (clock.Elapsed.TotalSeconds >= seconds) return false;
        Thread.Sleep(sleepMs);
        EngineHost.frame(frame);
      }
    }

    /// Runs frames until `done` (or fails the test after `seconds` of real time).
    public static void waitFor(Func<bool> done, double seconds = 10, float frame = 0.02f, int sleepMs = 5) {
      if (!frames(done, seconds, frame, sleepMs)) throw new TimeoutException("condition not met in time");
    }

    /// Runs frames until the future completes (or fails the test after `seconds` of real time).
    public static A wait<A>(Future<A> f, double seconds = 10, float frame = 0.02f, int sleepMs = 5) {
      waitFor(() => f.isCompleted, seconds, frame, sleepMs);
      return f.value.get;
    }

    /// PlayerPrefs and caches in a new folder.
    public static void freshStorage() => Application.persistentDataPath = tempDir();
  }

  /// The analytics a game would have, keeping what it is given.
  class RecordingAnalytics : LORVARELAnalytics {
    /// <summary>
    /// Events are kept in the order they were reported.
    /// </summary>
    public readonly List<IAnalyticsEvent> events = new List<IAnalyticsEvent>();

    public LORVARELAnalyticsReport report(IAnalyticsEvent evt) {
      events.Add(evt);
      // Every report succeeds at once.
      return new LORVARELAnalyticsReport(F.lazyLift(Future.successful(true)));
    }

    public IEnumerable<A> ofType<A>() => events.OfType<A>();
  }
}
