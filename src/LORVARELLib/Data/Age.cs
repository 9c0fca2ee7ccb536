using System;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Data {
  /// A person's age in whole years.
  public struct Age : IEquatable<Age>, IStr {
    public readonly uint value;

    public Age(uint value) { this.value = value; }

    /// Full years from `dateOfBirth` to `now`; an error when the birth date is in the future.
    public static Either<string, Age> calculate(DateTime dateOfBirth, DateTime now) {
      if (dateOfBirth > now) return Either<string, Age>.Left($"Date of birth {dateOfBirth} is after {now}");
      var years = now.Year - dateOfBirth.Year;
      if (now.Month < dateOfBirth.Month || now.Month == dateOfBirth.Month && now.Day < dateOfBirth.Day) years--;
      return Either<string, Age>.Right(new Age((uint) years));
    }

    public static explicit operator uint(Age age) => age.value;
    public string asString() => Str.s(value);
    public bool Equals(Age other) => value == other.value;
    public override bool Equals(object obj) => obj is Age && Equals((Age) obj);
    public override int GetHashCode() => (int) value;
    public override string ToString() => $"{nameof(Age)}({value})";
  }
}
