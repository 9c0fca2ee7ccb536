/*
 * Converts uint to int, capping anything above int.MaxValue at int.MaxValue.
 */
namespace com.beltelor.LORVARELLib.Extensions {
  public static class NumberExts {
    public static int toIntClamped(this uint v) => v > int.MaxValue ? int.MaxValue : (int) v;
  }
}
