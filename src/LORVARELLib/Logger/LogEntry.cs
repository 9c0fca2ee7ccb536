using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Logger {
  public struct LogEntry {
    public readonly string message;
    public readonly ImmutableArray<Tpl<string, string>> tags, extras;
    public readonly bool reportToErrorTracking;
    public readonly Option<Backtrace> backtrace;
    public readonly Option<UnityEngine.Object> context;

    public LogEntry(
      string message,
      ImmutableArray<Tpl<string, string>> tags = default(ImmutableArray<Tpl<string, string>>),
      ImmutableArray<Tpl<string, string>> extras = default(ImmutableArray<Tpl<string, string>>),
      bool reportToErrorTracking = true,
      Option<Backtrace> backtrace = default(Option<Backtrace>),
      Option<UnityEngine.Object> context = default(Option<UnityEngine.Object>)
    ) {
      this.message = message;
      this.tags = tags.IsDefault ? ImmutableArray<Tpl<string, string>>.Empty : tags;
      this.extras = extras.IsDefault ? ImmutableArray<Tpl<string, string>>.Empty : extras;
      this.reportToErrorTracking = reportToErrorTracking;
      this.backtrace = backtrace;
      this.context = context;
    }

    public static LogEntry simple(
      string message, bool reportToErrorTracking = true,
      Option<Backtrace> backtrace = default(Option<Backtrace>), UnityEngine.Object context = null
    ) => new LogEntry(
      message, reportToErrorTracking: reportToErrorTracking, backtrace: backtrace,
      context: context == null ? Option<UnityEngine.Object>.None : new Option<UnityEngine.Object>(context)
    );

    public static LogEntry fromException(string message, Exception ex, bool reportToErrorTracking = true) =>
      new LogEntry(
        message.Length == 0 ? ex.ToString() : $"{message}: {ex}",
        reportToErrorTracking: reportToErrorTracking
      );

    public LogEntry withMessage(string message) =>
      new LogEntry(message, tags, extras, reportToErrorTracking, backtrace, context);
    public LogEntry withMessage(Fn<string, string> f) => withMessage(f(message));

    public override string ToString() {
      var s = message;
      if (tags.Any()) s += $"\ntags: {string.Join(", ", tags.Select(t => $"{t._1}={t._2}"))}";
      if (extras.Any()) s += $"\nextras: {string.Join(", ", extras.Select(t => $"{t._1}={t._2}"))}";
      return s;
    }
  }

  /// The call stack where a log entry was made.
  public class Backtrace {
    public readonly string stackTrace;
    public Backtrace(string stackTrace) { this.stackTrace = stackTrace; }
    public override string ToString() => stackTrace;
  }
}
