using System;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.caching {
  public interface ICachedBlob {
    Try<Unit> clear();
  }

  /// One cached value, kept somewhere that outlives the run.
  public interface ICachedBlob<A> : ICachedBlob {
    bool cached { get; }
    /// None when nothing is cached.
    Option<Try<A>> read();
    Try<Unit> store(A data);
  }

  public interface ICache<A> {
    ICachedBlob<A> blobFor(string name);
  }
}
