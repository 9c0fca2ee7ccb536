/*
 * Holds a length of time as whole milliseconds in a long. Every operator and comparison works on
 * that count, and the extensions build durations from seconds, days, TimeSpans and config
 * integers.
 */
using System;

namespace com.beltelor.LORVARELLib.Data {
  public struct Duration : IEquatable<Duration>, IComparable<Duration> {
    public static readonly System.Collections.Generic.IComparer<Duration> comparable =
      typeclasses.Comparable.lambda<Duration>((a, b) => typeclasses.CompareResultExts.asCmpRes(a.CompareTo(b)));

    public static readonly Duration zero = new Duration(0);

    public readonly long millis;

    public Duration(long millis) { this.millis = millis; }

    /// <summary>
    /// Multiplies as long, so large int second counts do not overflow: 3 gives 3000.
    /// </summary>
    public static Duration fromSeconds(int seconds) => new Duration(seconds * 1000L);
    /// <summary>
    /// Truncates anything below a millisecond: 2.5f gives 2500, and 0.0019f gives 1.
    /// </summary>
    public static Duration fromSeconds(float seconds) => new Duration((long) (seconds * 1000));

    public float seconds => millis / 1000f;
    /// A number of milliseconds in a config.
    public static readonly Configuration.Config.Parser<object, Duration> configParser =
      Configuration.Config.map(Configuration.Config.intParser, (int ms) => new Duration(ms));
    public TimeSpan toTimeSpan => TimeSpan.FromMilliseconds(millis);

    public static Duration operator +(Duration d1, Duration d2) => new Duration(d1.millis + d2.millis);
    public static Duration operator -(Duration d1, Duration d2) => new Duration(d1.millis - d2.millis);
    /// <summary>
    /// Truncates toward zero: 1000 ms times 0.3333 gives 333 ms.
    /// </summary>
    public static Duration operator *(Duration d, float multiplier) => new Duration((long) (d.millis * multiplier));
    public static bool operator <(Duration d1, Duration d2) => d1.millis < d2.millis;
    public static bool operator >(Duration d1, Duration d2) => d1.millis > d2.millis;
    public static bool operator <=(Duration d1, Duration d2) => d1.millis <= d2.millis;
    public static bool operator >=(Duration d1, Duration d2) => d1.millis >= d2.millis;
    public static bool operator ==(Duration d1, Duration d2) => d1.millis == d2.millis;
    public static bool operator !=(Duration d1, Duration d2) => d1.millis != d2.millis;

    public int CompareTo(Duration other) => millis.CompareTo(other.millis);
    public bool Equals(Duration other) => millis == other.millis;
    public override bool Equals(object obj) => obj is Duration && Equals((Duration) obj);
    public override int GetHashCode() => millis.GetHashCode();
    public override string ToString() => $"{nameof(Duration)}({millis}ms)";
  }

  public static class DurationExts {
    public static Duration seconds(this int v) => new Duration(v * 1000L);
    public static Duration seconds(this float v) => Duration.fromSeconds(v);
    /// <summary>
    /// Computed in long arithmetic: 2 days gives 172800000.
    /// </summary>
    public static Duration days(this int v) => new Duration(v * 24L * 3600 * 1000);
    public static Duration toDuration(this TimeSpan ts) => new Duration((long) ts.TotalMilliseconds);
  }
}
