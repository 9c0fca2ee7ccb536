/*
 * Wraps one bool so the cost flag for offerwall versus banner has its own type, with value
 * equality, an implicit conversion back to bool and a config parser. Two instances are equal
 * exactly when their bools are equal.
 */
using System;
using com.beltelor.LORVARELLib.Configuration;

namespace com.beltelor.LORVARELGame.AdNetworks {
public struct OfferwallMoreExpensiveThanBanner : IEquatable<OfferwallMoreExpensiveThanBanner> {
  public readonly bool value;

  public OfferwallMoreExpensiveThanBanner(bool value) {
    this.value = value;
  }

  public bool Equals(OfferwallMoreExpensiveThanBanner other) => value == other.value;

  public override bool Equals(object obj) {
    // Null or a boxed value of another type is never equal, and the type check runs before the
    // unboxing cast, so the cast cannot throw.
    if (obj == null) return false;
    return obj is OfferwallMoreExpensiveThanBanner && Equals((OfferwallMoreExpensiveThanBanner) obj);
  }

  public override int GetHashCode() => value.GetHashCode();

  public static bool operator ==(OfferwallMoreExpensiveThanBanner left, OfferwallMoreExpensiveThanBanner right) =>
    left.Equals(right);

  public static bool operator !=(OfferwallMoreExpensiveThanBanner left, OfferwallMoreExpensiveThanBanner right) =>
    !left.Equals(right);

  public override string ToString() => $"{nameof(OfferwallMoreExpensiveThanBanner)}({value})";

  public static implicit operator bool(OfferwallMoreExpensiveThanBanner a) => a.value;

  public static readonly Config.Parser<object, OfferwallMoreExpensiveThanBanner> parser =
    Config.boolParser.map((path, v) => new OfferwallMoreExpensiveThanBanner(v));
}
}
