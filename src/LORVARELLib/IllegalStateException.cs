using System;

namespace com.beltelor.LORVARELLib {
  /// The program reached a state that it should never be in.
  public class IllegalStateException : Exception {
    public IllegalStateException(string message) : base(message) {}
  }
}
