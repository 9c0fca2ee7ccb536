/*
 * Parses an int with invariant culture, allowing surrounding whitespace and a leading sign; gives
 * Right with the int or Left with a message.
 */
using System.Globalization;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class StringParseExts {
    public static Either<string, int> parseInt(this string s) =>
      int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
        ? Either<string, int>.Right(i) : Either<string, int>.Left($"'{s}' is not an int");
  }
}
