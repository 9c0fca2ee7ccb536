/*
 * Exposes a read-only unsigned index for implementing types.
 */
namespace com.beltelor.GoogleAnalytics {
  public interface IIndexed {
    uint index { get; }
  }
}
