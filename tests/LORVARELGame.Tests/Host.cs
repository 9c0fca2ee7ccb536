using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace LORVARELGame.Tests {
  /// Plays the host around the framework: the company's servers (the stand-in, in this process), time passing.
  static class Host {
    public static readonly string repo = findRepo(AppContext.BaseDirectory);

    static string findRepo(string dir) =>
      Directory.Exists(Path.Combine(dir, "stubs", "server", "data")) ? dir : findRepo(Path.GetDirectoryName(dir));

    public static string tempDir() {
      var dir = Path.Combine(Path.GetTempPath(), "lorvarel-tests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }

    /// A stand-in server on a free port (or `port`), serving a copy of stubs/server/data that `edit` may change.
    public static StandInServer.Server server(Action<string> edit = null, int port = 0) {
      var data = tempDir();
      var src = Path.Combine(repo, "stubs", "server", "data");
      foreach (var f in Directory.GetFiles(src, "*", SearchOption.AllDirectories)) {
        var to = Path.Combine(data, Path.GetRelativePath(src, f));
        Directory.CreateDirectory(Path.GetDirectoryName(to));
        File.Copy(f, to);
      }
      edit?.Invoke(data);
      if (port == 0) {
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        port = ((System.Net.IPEndPoint) l.LocalEndpoint).Port;
        l.Stop();
      }
      return new StandInServer.Server(port, data).start();
    }

    /// The server of the settings resource (LORVARELSettings.json), started once for the tests that reach it.
    public static readonly Lazy<StandInServer.Server> settingsServer = new Lazy<StandInServer.Server>(() => server(port: 8641));

    /// Runs frames until the future completes (or fails the test after `seconds` of real time).
    public static A wait<A>(Future<A> f, double seconds = 10) {
      var clock = Stopwatch.StartNew();
      while (!f.isCompleted) {
        if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException($"{f} did not complete");
        Thread.Sleep(5);
        EngineHost.frame(0.02f);
      }
      return f.value.get;
    }

    /// Runs frames until `done` (or fails the test after `seconds` of real time).
    public static void waitFor(Func<bool> done, double seconds = 10) {
      var clock = Stopwatch.StartNew();
      while (!done()) {
        if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("condition not met in time");
        Thread.Sleep(5);
        EngineHost.frame(0.02f);
      }
    }

    /// PlayerPrefs and caches in a new folder.
    public static void freshStorage() => Application.persistentDataPath = tempDir();
  }

  /// The analytics a game would have, keeping what it is given.
  class RecordingAnalytics : LORVARELAnalytics {
    public readonly List<IAnalyticsEvent> events = new List<IAnalyticsEvent>();

    public LORVARELAnalyticsReport report(IAnalyticsEvent evt) {
      events.Add(evt);
      return new LORVARELAnalyticsReport(F.lazyLift(Future.successful(true)));
    }

    public IEnumerable<A> ofType<A>() => events.OfType<A>();
  }
}
