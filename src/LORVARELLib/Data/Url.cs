/*
 * Wraps a URL string, an error text and a pair of ints in small immutable value types that compare
 * and hash by their contents. Url builds longer URLs through its / and + operators and converts
 * implicitly to string. ErrorMsg turns into a logger entry and can rewrite its text. A default Url
 * or ErrorMsg holds null text and hashes to 0.
 */
using System;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELLib.Data {
  public struct Url : IEquatable<Url>, IStr {
    public readonly string url;

    public Url(string url) { this.url = url; }

    public static Url create(string url) => new Url(url);

    /// Joins a path part with a single slash between.
    public static Url operator /(Url url, string part) => new Url(url.url.TrimEnd('/') + "/" + part.TrimStart('/'));
    /// Appends as is.
    public static Url operator +(Url url, string s) => new Url(url.url + s);
    /// <summary>
    /// Gives the raw text, while ToString wraps it as Url(...), so use this conversion or asString
    /// where the plain URL is needed.
    /// </summary>
    public static implicit operator string(Url url) => url.url;

    public string asString() => url;
    public bool Equals(Url other) => string.Equals(url, other.url);
    public override bool Equals(object obj) => obj is Url && Equals((Url) obj);
    public override int GetHashCode() => url != null ? url.GetHashCode() : 0;
    public static bool operator ==(Url a, Url b) => a.Equals(b);
    public static bool operator !=(Url a, Url b) => !a.Equals(b);
    public override string ToString() => $"{nameof(Url)}({url})";
  }

  /// A message describing what went wrong.
  public struct ErrorMsg : IEquatable<ErrorMsg> {
    public readonly string s;
    public ErrorMsg(string s) { this.s = s; }
    public Logger.LogEntry toLogEntry() => Logger.LogEntry.simple(s);
    public static implicit operator Logger.LogEntry(ErrorMsg e) => e.toLogEntry();
    /// <summary>
    /// Builds a new message from f applied to the old text, leaving this one unchanged.
    /// </summary>
    public ErrorMsg withMessage(Fn<string, string> f) => new ErrorMsg(f(s));
    public bool Equals(ErrorMsg other) => string.Equals(s, other.s);
    public override bool Equals(object obj) => obj is ErrorMsg && Equals((ErrorMsg) obj);
    public override int GetHashCode() => s != null ? s.GetHashCode() : 0;
    public override string ToString() => $"{nameof(ErrorMsg)}({s})";
  }

  public struct Size : IEquatable<Size> {
    public readonly int width, height;
    public Size(int width, int height) { this.width = width; this.height = height; }
    public bool Equals(Size other) => width == other.width && height == other.height;
    public override bool Equals(object obj) => obj is Size && Equals((Size) obj);
    /// <summary>
    /// Multiplication binds before XOR, so Size(2, 3) hashes to 794 ^ 3 = 793.
    /// </summary>
    public override int GetHashCode() => width * 397 ^ height;
    public override string ToString() => $"{nameof(Size)}({width}x{height})";
  }
}
