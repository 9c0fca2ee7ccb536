/*
 * Holds one named Facebook event parameter whose value is a string, an int or a bool, and prints
 * it as name=value.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.FacebookCore {
  /// One named parameter of a Facebook app event.
  public struct FacebookEventParameter {
    public readonly string name;
    public readonly OneOf<string, int, bool> value;

    public FacebookEventParameter(string name, OneOf<string, int, bool> value) {
      this.name = name;
      this.value = value;
    }

    /// <summary>
    /// The three overloads let callers skip building the OneOf, and each relies on OneOf converting
    /// from that value type.
    /// </summary>
    public static FacebookEventParameter a(string name, string value) => new FacebookEventParameter(name, value);
    public static FacebookEventParameter a(string name, int value) => new FacebookEventParameter(name, value);
    public static FacebookEventParameter a(string name, bool value) => new FacebookEventParameter(name, value);

    /// <summary>
    /// Example: a("level", 3) prints "level=3", and a bool prints lowercase "true" or "false"
    /// instead of .NET's "True".
    /// </summary>
    public override string ToString() => $"{name}={value.fold(s => s, i => i.ToString(), b => b ? "true" : "false")}";
  }
}
