/*
 * A small value type carrying one flag that says whether a blocked UI should also show a spinner.
 * Two values combine with + so that a spinner shows if either side asks for one. Equality, hashing
 * and the separate comparer all look only at that flag.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELGame {
  public struct BlockUI : IEquatable<BlockUI> {
    public readonly bool showSpinner;

    public BlockUI(bool showSpinner) { this.showSpinner = showSpinner; }

    public override string ToString() => $"BlockUI[showSpinner: {showSpinner}]";

    /// <summary>
    /// Combining is a logical OR, so false + true gives showSpinner true, and only false + false
    /// stays false.
    /// </summary>
    public static BlockUI operator +(BlockUI a, BlockUI b) =>
      new BlockUI(a.showSpinner || b.showSpinner);

    public bool Equals(BlockUI other) =>
      showSpinner == other.showSpinner;

    public override bool Equals(object obj) =>
      obj is BlockUI && Equals((BlockUI) obj);

    public override int GetHashCode() => showSpinner.GetHashCode();

    public static bool operator ==(BlockUI left, BlockUI right) => left.Equals(right);
    public static bool operator !=(BlockUI left, BlockUI right) => !left.Equals(right);

    /// <summary>
    /// This gives the same result as the struct's own Equals, because showSpinner is its only
    /// field.
    /// </summary>
    public static IEqualityComparer<BlockUI> showSpinnerComparer { get; } =
      new ShowSpinnerEqualityComparer();
    sealed class ShowSpinnerEqualityComparer : IEqualityComparer<BlockUI> {
      public bool Equals(BlockUI x, BlockUI y) =>
        x.showSpinner == y.showSpinner;

      public int GetHashCode(BlockUI obj) => obj.showSpinner.GetHashCode();
    }
  }
}
