// The host's part of a game: what Unity would do with the first scene. It makes the game object with the start
// component and runs the frame loop until the start is done or a time limit passes.
using System;
using System.Diagnostics;
using System.Threading;
using com.beltelor.LORVARELGame.Init;
using UnityEngine;

namespace Example {
  static class Program {
    static int Main() {
      var start = new GameObject("First scene").AddComponent<LORVARELGameStart>();
      var clock = Stopwatch.StartNew();
      var last = clock.Elapsed;
      while (!start.done && clock.Elapsed < TimeSpan.FromSeconds(60)) {
        Thread.Sleep(10);
        var now = clock.Elapsed;
        EngineHost.frame((float) (now - last).TotalSeconds);
        last = now;
      }
      Console.WriteLine(start.done ? "Start done." : "Start did not finish in time.");
      return start.done ? 0 : 1;
    }
  }
}
