/*
 * Carries one log entry: a message, tag and extra key/value lists, a flag that asks for error
 * tracking, and an optional call stack and Unity object. simple and fromException build entries
 * from text or from an exception. The with methods copy an entry with one part changed.
 * Backtrace.generateFromHere captures the caller's stack as a non-empty list of frames.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Collection;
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
      // A default ImmutableArray is replaced by Empty, so tags and extras can be enumerated
      // without an IsDefault check.
      this.tags = tags.IsDefault ? ImmutableArray<Tpl<string, string>>.Empty : tags;
      this.extras = extras.IsDefault ? ImmutableArray<Tpl<string, string>>.Empty : extras;
      this.reportToErrorTracking = reportToErrorTracking;
      this.backtrace = backtrace;
      this.context = context;
    }

    /// <summary>
    /// A non-null context is wrapped in Some; a null one gives None.
    /// </summary>
    public static LogEntry simple(
      string message, bool reportToErrorTracking = true,
      Option<Backtrace> backtrace = default(Option<Backtrace>), UnityEngine.Object context = null
    ) => new LogEntry(
      message, reportToErrorTracking: reportToErrorTracking, backtrace: backtrace,
      context: context == null ? Option<UnityEngine.Object>.None : new Option<UnityEngine.Object>(context)
    );

    /// <summary>
    /// An empty message gives only the exception's text; otherwise the result is 'message:
    /// exception', e.g. 'Save failed: System.IO.IOException: ...'.
    /// </summary>
    public static LogEntry fromException(string message, Exception ex, bool reportToErrorTracking = true) =>
      new LogEntry(
        message.Length == 0 ? ex.ToString() : $"{message}: {ex}",
        reportToErrorTracking: reportToErrorTracking
      );

    public LogEntry withMessage(string message) =>
      new LogEntry(message, tags, extras, reportToErrorTracking, backtrace, context);
    /// <summary>
    /// Applies f to the current message and keeps every other field.
    /// </summary>
    public LogEntry withMessage(Fn<string, string> f) => withMessage(f(message));
    public LogEntry withExtras(Fn<ImmutableArray<Tpl<string, string>>, ImmutableArray<Tpl<string, string>>> f) =>
      new LogEntry(message, tags, f(extras), reportToErrorTracking, backtrace, context);

    public override string ToString() {
      var s = message;
      // Tags and extras each get their own line of key=value pairs, e.g. 'tags: a=1, b=2'; an
      // empty list adds nothing.
      if (tags.Any()) s += $"\ntags: {string.Join(", ", tags.Select(t => $"{t._1}={t._2}"))}";
      if (extras.Any()) s += $"\nextras: {string.Join(", ", extras.Select(t => $"{t._1}={t._2}"))}";
      return s;
    }
  }

  /// The call stack where a log entry was made.
  public class Backtrace {
    /// <summary>
    /// Holds at least one frame. generateFromHere skips its own frame, drops frames that have no
    /// method, and gives None when no frames are left.
    /// </summary>
    public readonly NonEmpty<ImmutableArray<BacktraceElem>> elements;

    public Backtrace(NonEmpty<ImmutableArray<BacktraceElem>> elements) { this.elements = elements; }

    /// The stack of the caller; None when it can't be read.
    public static Option<Backtrace> generateFromHere() =>
      new System.Diagnostics.StackTrace(1, true).GetFrames()
        .Where(f => f.GetMethod() != null)
        .Select(f => new BacktraceElem(
          $"{f.GetMethod().DeclaringType}.{f.GetMethod().Name}",
          f.GetFileName() == null ? Option<BacktraceElem.FileInfo>.None
            : new BacktraceElem.FileInfo(f.GetFileName(), f.GetFileLineNumber()).some()
        ))
        .ToImmutableArray().toNonEmpty().map(e => new Backtrace(e));

    /// <summary>
    /// One frame per line.
    /// </summary>
    public override string ToString() => string.Join("\n", elements.a);
  }

  public struct BacktraceElem {
    public struct FileInfo {
      public readonly string file;
      public readonly int lineNo;
      public FileInfo(string file, int lineNo) { this.file = file; this.lineNo = lineNo; }
    }

    public readonly string method;
    /// <summary>
    /// None when the frame reports no file name; ToString then prints only the method, and
    /// otherwise 'Type.Method (file:line)'.
    /// </summary>
    public readonly Option<FileInfo> fileInfo;

    public BacktraceElem(string method, Option<FileInfo> fileInfo) {
      this.method = method;
      this.fileInfo = fileInfo;
    }

    public override string ToString() => method + fileInfo.fold("", fi => $" ({fi.file}:{fi.lineNo})");
  }
}
