/*
 * Builds events that satisfy Firebase Analytics' limits before they reach the SDK. With the
 * constructor private, an event comes only from `a`, which gathers every name, count and length
 * error rather than stopping at the first one. It returns those errors as Left, or as Right the
 * event with an immutable copy of its parameters. `param` and `firebaseParam` cut strings to the
 * length limit so they pass `a`.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics {
  /// An event that passes Firebase Analytics' limits on names, parameter count and values.
  public class FirebaseEvent {
    public const int MAX_NAME_LENGTH = 40, MAX_PARAMS = 25, MAX_PARAM_VALUE_LENGTH = 100;

    /// How a string parameter longer than Firebase allows is cut.
    public enum Trim { KeepLeftSide, KeepRightSide, SubstringTo100chars }

    /// <summary>
    /// Must start with an ASCII letter, followed by letters, digits or underscores: "1abc" and
    /// "a-b" fail, "level_2" passes.
    /// </summary>
    static readonly Regex validName = new Regex("^[A-Za-z][A-Za-z0-9_]*$");
    static readonly string[] reservedPrefixes = { "firebase_", "google_", "ga_" };

    public readonly string name;
    public readonly ImmutableDictionary<string, OneOf<string, long, double>> parameters;

    FirebaseEvent(string name, ImmutableDictionary<string, OneOf<string, long, double>> parameters) {
      this.name = name;
      this.parameters = parameters;
    }

    /// <summary>
    /// Shared empty parameters that cannot be changed; adding to them throws NotSupportedException,
    /// so code that must add entries uses createEmptyParams instead.
    /// </summary>
    public static readonly IDictionary<string, OneOf<string, long, double>> emptyParamsDoNotMutate =
      new ReadOnlyDictionary<string, OneOf<string, long, double>>(createEmptyParams());

    public static Dictionary<string, OneOf<string, long, double>> createEmptyParams() =>
      new Dictionary<string, OneOf<string, long, double>>();

    /// <summary>
    /// KeepRightSide keeps the last 100 chars and the other two modes keep the first 100: a
    /// 130-char value keeps chars 30 to 129, or 0 to 99.
    /// </summary>
    public static OneOf<string, long, double> param(string value, Trim trim = Trim.KeepLeftSide) {
      if (value.Length <= MAX_PARAM_VALUE_LENGTH) return value;
      return trim == Trim.KeepRightSide
        ? value.Substring(value.Length - MAX_PARAM_VALUE_LENGTH)
        : value.Substring(0, MAX_PARAM_VALUE_LENGTH);
    }
    public static OneOf<string, long, double> param(long value) => value;

    /// The event, or every limit it breaks.
    public static Either<ImmutableList<string>, FirebaseEvent> a(
      string name, IDictionary<string, OneOf<string, long, double>> parameters
    ) {
      var errors = ImmutableList.CreateBuilder<string>();
      foreach (var e in nameErrors("event name", name)) errors.Add(e);
      // The count check adds one error but the loop still checks each parameter, so one call
      // reports everything.
      if (parameters.Count > MAX_PARAMS)
        errors.Add($"{name}: {parameters.Count} parameters, more than {MAX_PARAMS}");
      foreach (var kv in parameters) {
        foreach (var e in nameErrors($"{name}: parameter name", kv.Key)) errors.Add(e);
        // Only a string value can be too long; long and double values are not checked here.
        foreach (var s in kv.Value.aValue.filter(s => s.Length > MAX_PARAM_VALUE_LENGTH))
          errors.Add($"{name}: parameter '{kv.Key}' value is {s.Length} chars, more than {MAX_PARAM_VALUE_LENGTH}");
      }
      return errors.Count == 0
        ? Either<ImmutableList<string>, FirebaseEvent>.Right(new FirebaseEvent(name, parameters.ToImmutableDictionary()))
        : Either<ImmutableList<string>, FirebaseEvent>.Left(errors.ToImmutable());
    }

    static IEnumerable<string> nameErrors(string what, string name) {
      // An empty name gets this error and also the pattern error below, since the pattern needs at
      // least one letter.
      if (name.Length == 0 || name.Length > MAX_NAME_LENGTH)
        yield return $"{what} '{name}' must have 1 to {MAX_NAME_LENGTH} chars";
      if (!validName.IsMatch(name))
        yield return $"{what} '{name}' must start with a letter and hold only letters, digits and '_'";
      if (reservedPrefixes.Any(name.StartsWith))
        yield return $"{what} '{name}' starts with a reserved prefix";
    }

    public override string ToString() =>
      $"{nameof(FirebaseEvent)}({name}, {string.Join(", ", parameters.Select(kv => $"{kv.Key}={kv.Value}"))})";
  }

  public static class FirebaseEventExts {
    public static OneOf<string, long, double> firebaseParam(
      this string value, FirebaseEvent.Trim trim = FirebaseEvent.Trim.KeepLeftSide
    ) => FirebaseEvent.param(value, trim);
  }
}
