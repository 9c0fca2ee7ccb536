/*
 * Contract with a single parameterless initialize call.
 */
namespace com.beltelor.LORVARELGame.Init {
  public interface IRocqAnalytics {
    void initialize();
  }
}
