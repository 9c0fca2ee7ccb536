/*
 * Each draw returns a number and the next generator through an out parameter, leaving the caller's
 * Rng unchanged.
 */
using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  /// An immutable random number generator (xorshift64*): each draw gives the next generator.
  [Serializable]
  public struct Rng {
    [SerializeField] ulong state;

    /// <summary>
    /// The xorshift steps keep zero at zero, so a zero seed is swapped for a fixed nonzero one;
    /// only a default struct keeps state 0, which isInitialized reports.
    /// </summary>
    public Rng(ulong seed) { state = seed == 0 ? 0x9E3779B97F4A7C15UL : seed; }

    public static Rng now => new Rng((ulong) DateTime.Now.Ticks);
    public bool isInitialized => state != 0;

    ulong next(out Rng newState) {
      var x = state;
      x ^= x >> 12; x ^= x << 25; x ^= x >> 27;
      newState = new Rng(x);
      return x * 0x2545F4914F6CDD1DUL;
    }

    public int nextIntInRange(Range range, out Rng newState) {
      // The width is worked out in long so that wide ranges do not overflow: Range(1, 6) has width
      // 6 and gives 1 plus the draw modulo 6.
      var width = (ulong) ((long) range.to - range.from + 1);
      return (int) (range.from + (long) (next(out newState) % width));
    }
  }
}
