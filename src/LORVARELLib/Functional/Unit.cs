/*
 * A value with no content: every Unit equals every other one, hashes to 0 and prints "()".
 */
using System;

namespace com.beltelor.LORVARELLib.Functional {
  public struct Unit : IEquatable<Unit> {
    public static readonly Unit _;
    public bool Equals(Unit other) => true;
    public override bool Equals(object obj) => obj is Unit;
    public override int GetHashCode() => 0;
    public override string ToString() => "()";
  }
}
