using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.DebugConsole {
  /// The debug console: pages of named commands that developers run on a device. Parts register their commands
  /// when it is shown (`onShow`); `run` runs one by page and name and gives its result as text.
  public class DConsole {
    public static readonly DConsole instance = new DConsole();
    public static readonly bool[] bools = { false, true };

    public struct Command {
      public readonly string name;
      public readonly Fn<object> run;
      public Command(string name, Fn<object> run) { this.name = name; this.run = run; }
    }

    public event Act<DConsole> onShow;
    readonly Dictionary<string, List<Command>> pages = new Dictionary<string, List<Command>>();

    DConsole() {}

    public bool isShown { get; private set; }
    public IEnumerable<string> pageNames => pages.Keys;
    public IEnumerable<string> commandNames(string page) =>
      pages.TryGetValue(page, out var cmds) ? cmds.Select(c => c.name) : Enumerable.Empty<string>();

    /// Registers the commands anew and shows them; a part that fails to register is logged and left out.
    public void show() {
      destroy();
      isShown = true;
      if (onShow == null) return;
      foreach (var register in onShow.GetInvocationList()) {
        try { ((Act<DConsole>) register)(this); }
        catch (Exception e) { Log.d.error($"[DConsole] registering {register.Method} failed", e); }
      }
    }

    /// Hides the console, dropping its commands.
    public void destroy() {
      pages.Clear();
      isShown = false;
    }

    /// Runs the command and gives its result as text; None when there is no such command.
    public Option<string> run(string page, string name) {
      if (!pages.TryGetValue(page, out var cmds)) return Option<string>.None;
      foreach (var cmd in cmds.Where(c => c.name == name)) {
        var result = cmd.run();
        var text = result is Unit ? "done" : result == null ? "null" : result.ToString();
        Log.d.info($"[DConsole] {page}/{name}: {text}");
        return text.some();
      }
      return Option<string>.None;
    }

    internal void add(string page, string name, Fn<object> run) {
      if (!pages.TryGetValue(page, out var cmds)) pages[page] = cmds = new List<Command>();
      cmds.Add(new Command(name, run));
    }

    public DConsoleRegistrar registrarFor(string page) => new DConsoleRegistrar(this, page);

    /// A command for each value that adds it to or removes it from the set, and one that clears it.
    public void registerHashSet<A>(string name, IRxRef<ImmutableHashSet<A>> set, IEnumerable<A> values) {
      var r = registrarFor(name);
      r.register("show", () => string.Join(", ", set.value));
      r.register("clear", () => set.value = ImmutableHashSet<A>.Empty);
      foreach (var a in values.Distinct())
        r.registerToggle(a.ToString(), () => set.value.Contains(a), v => set.value = v ? set.value.Add(a) : set.value.Remove(a));
    }

    /// The screen split into `width` x `height` regions, numbered row by row from the bottom left.
    public struct DebugSequenceMouseData {
      public readonly int width, height;
      public readonly ImmutableList<int> sequence;

      public DebugSequenceMouseData(int width, int height, ImmutableList<int> sequence) {
        this.width = width;
        this.height = height;
        this.sequence = sequence;
      }
    }

    /// Opens the console and emits when the player clicks the regions of `data` in its order.
    public static Reactive.IObservable<Unit> registerDebugSequence(IDisposableTracker tracker, DebugSequenceMouseData data) {
      var subject = new Subject<Unit>();
      var clicked = new List<int>();
      tracker.track(ASync.EveryFrame(() => {
        if (!Input.GetMouseButtonDown(0)) return true;
        var pos = Input.mousePosition;
        var x = Mathf.Clamp((int) (pos.x / Screen.width * data.width), 0, data.width - 1);
        var y = Mathf.Clamp((int) (pos.y / Screen.height * data.height), 0, data.height - 1);
        clicked.Add(y * data.width + x);
        if (clicked.Count > data.sequence.Count) clicked.RemoveAt(0);
        if (clicked.SequenceEqual(data.sequence)) {
          clicked.Clear();
          instance.show();
          subject.push(F.unit);
        }
        return true;
      }));
      return subject;
    }
  }

  public class DConsoleRegistrar {
    readonly DConsole console;
    readonly string page;

    public DConsoleRegistrar(DConsole console, string page) {
      this.console = console;
      this.page = page;
    }

    public void register(string name, Action run) => console.add(page, name, () => { run(); return F.unit; });
    public void register<A>(string name, Fn<A> run) => console.add(page, name, () => run());
    /// Runs `run` on the object that `obj` gives, if it gives one.
    public void register<A>(string name, Fn<Option<A>> obj, Act<A> run) =>
      register(name, () => obj().map(a => { run(a); return F.unit; }));
    public void register<A, B>(string name, Fn<Option<A>> obj, Fn<A, B> run) => register(name, () => obj().map(run));

    public void registerToggle(string name, Fn<bool> get, Act<bool> set) {
      register($"{name}?", get);
      register($"{name} = true", () => set(true));
      register($"{name} = false", () => set(false));
    }

    public void registerToggle(string name, Ref<bool> r) => registerToggle(name, () => r.value, v => r.value = v);

    /// Runs `run` when invoked `count` times in a row.
    public void registerCountdown(string name, uint count, Action run) {
      var left = count;
      register(name, () => {
        left--;
        if (left > 0) return $"press {left} more times";
        left = count;
        run();
        return "done";
      });
    }
  }
}
