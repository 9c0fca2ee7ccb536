/*
 * Defines a byte-sized two-value gender enum and its Str instance, printing "male" or "female".
 */
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame {
  public enum Gender : byte { Male, Female }

  public static class Gender_ {
    public static readonly Str<Gender> str = new Str.LambdaStr<Gender>(g => g == Gender.Male ? "male" : "female");
  }
}
