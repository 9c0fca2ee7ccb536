/*
 * Defines log levels and loggers. Every entry passes through ILog.log, and a logger drops any
 * entry whose level is numerically above its own threshold. The ILogExts helpers wrap text and
 * exceptions into LogEntry values at a fixed level. LogBase applies the threshold and then raises
 * logged, UnityLog writes to Unity's console, and ScopedLog prefixes messages while sharing its
 * backing logger's level.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger {
  public interface ILog {
    Log.Level level { get; set; }
    bool willLog(Log.Level l);
    void log(Log.Level l, LogEntry entry);
  }

  public static class Log {
    /// <summary>
    /// Lower numbers are more severe: a logger at level L writes every entry whose level is &lt;=
    /// L, so a WARN logger writes NONE, ERROR and WARN entries but not INFO.
    /// </summary>
    public enum Level : byte { NONE = 10, ERROR = 20, WARN = 30, INFO = 40, DEBUG = 50, VERBOSE = 60 }

    public static class Level_ {
      /// <summary>
      /// A byte that isn't a defined Level, e.g. 35, reads as None; a level is written as its byte
      /// value.
      /// </summary>
      public static readonly ISerializedRW<Option<Level>> optRw = SerializedRW.opt(SerializedRW.byte_.map(
        b => Enum.IsDefined(typeof(Level), b) ? ((Level) b).some() : Option<Level>.None, l => (byte) l
      ));
    }

    /// The default logger, writing to Unity's console.
    public static readonly ILog @default = new UnityLog();
    public static ILog d => @default;
  }

  public static class ILogExts {
    public static bool isVerbose(this ILog log) => log.willLog(Log.Level.VERBOSE);
    public static bool isDebug(this ILog log) => log.willLog(Log.Level.DEBUG);
    public static bool isInfo(this ILog log) => log.willLog(Log.Level.INFO);
    public static bool isWarn(this ILog log) => log.willLog(Log.Level.WARN);

    public static void verbose(this ILog log, object msg) => log.logStr(Log.Level.VERBOSE, msg);
    public static void debug(this ILog log, object msg) => log.logStr(Log.Level.DEBUG, msg);
    public static void info(this ILog log, object msg) => log.logStr(Log.Level.INFO, msg);
    public static void warn(this ILog log, object msg) => log.logStr(Log.Level.WARN, msg);
    public static void warn(this ILog log, LogEntry entry) => log.log(Log.Level.WARN, entry);
    public static void error(this ILog log, object msg) => log.logStr(Log.Level.ERROR, msg);
    public static void error(this ILog log, LogEntry entry) => log.log(Log.Level.ERROR, entry);
    public static void error(this ILog log, Exception ex) => log.log(Log.Level.ERROR, LogEntry.fromException("", ex));
    public static void error(this ILog log, string msg, Exception ex) =>
      log.log(Log.Level.ERROR, LogEntry.fromException(msg, ex));
    public static void error(this ILog log, string msg, Tpl<string, string> extra, params Tpl<string, string>[] moreExtras) =>
      log.log(Log.Level.ERROR, new LogEntry(msg, extras: System.Collections.Immutable.ImmutableArray.Create(extra).AddRange(moreExtras)));

    public static void log(this ILog log, Log.Level l, string msg) => log.logStr(l, msg);

    static void logStr(this ILog log, Log.Level l, object msg) =>
      log.log(l, LogEntry.simple(msg == null ? "null" : msg.ToString()));

    /// Returns a logger that prefixes every message with `scope`.
    public static ILog withScope(this ILog log, string scope) => new ScopedLog(log, scope);
  }

  public abstract class LogBase : ILog {
    /// <summary>
    /// New loggers start at INFO, so DEBUG and VERBOSE entries are dropped until the level is
    /// raised.
    /// </summary>
    public Log.Level level { get; set; } = Log.Level.INFO;
    public bool willLog(Log.Level l) => l <= level;

    /// Every entry this logger writes, for error reporters.
    public event Act<Log.Level, LogEntry> logged;

    public void log(Log.Level l, LogEntry entry) {
      if (!willLog(l)) return;
      // logged fires after the entry is written and only when it passed the level check, so
      // subscribers see exactly the written entries.
      logInner(l, entry);
      logged?.Invoke(l, entry);
    }

    protected abstract void logInner(Log.Level l, LogEntry entry);
  }

  /// Writes to the Unity console through `Debug`.
  public class UnityLog : LogBase {
    protected override void logInner(Log.Level l, LogEntry entry) {
      var message = $"[{l}] {entry}";
      var context = entry.context.getOrNull();
      // ERROR and the lower NONE go to LogError, WARN to LogWarning, and INFO, DEBUG and VERBOSE
      // to Log.
      if (l <= Log.Level.ERROR) Debug.LogError(message, context);
      else if (l == Log.Level.WARN) Debug.LogWarning(message, context);
      else Debug.Log(message, context);
    }
  }

  class ScopedLog : ILog {
    readonly ILog backing;
    readonly string scope;

    public ScopedLog(ILog backing, string scope) {
      this.backing = backing;
      this.scope = scope;
    }

    public Log.Level level { get => backing.level; set => backing.level = value; }
    public bool willLog(Log.Level l) => backing.willLog(l);
    /// <summary>
    /// level and willLog read the backing logger, so setting a scoped logger's level changes the
    /// backing one; the scope is prepended with no separator.
    /// </summary>
    public void log(Log.Level l, LogEntry entry) => backing.log(l, entry.withMessage(m => scope + m));
  }
}
