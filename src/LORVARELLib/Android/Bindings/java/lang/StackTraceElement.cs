using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELLib.Android.Bindings.java.lang {
  public static class StackTraceElementExts {
    /// The frame as Java prints it: "at Type.method(File:line)".
    public static string asAndroid(this BacktraceElem e) =>
      $"at {e.method}({e.fileInfo.fold("Unknown Source", fi => $"{fi.file}:{fi.lineNo}")})";
  }
}
