using System;
using System.Collections;
using System.Linq;

namespace GenerationAttributes {
  /// Marks a class whose constructor, equality and ToString a code generator wrote.
  public class Record : Attribute {}
  /// Marks a class whose constructor a code generator wrote.
  public class GenerateCtor : Attribute {}
  /// Marks a field whose accessor a code generator wrote.
  public class Generate : Attribute {}

  public static class Helpers {
    public static string enumerableToString(this IEnumerable enumerable) =>
      enumerable == null ? "null" : string.Join(", ", enumerable.Cast<object>());
  }
}
