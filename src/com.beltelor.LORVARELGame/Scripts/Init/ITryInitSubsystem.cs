/*
 * Init attempt that returns an optional A from tryInit.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Init {
  public interface ITryInitSubsystem<A> {
    Option<A> tryInit();
  }
}
