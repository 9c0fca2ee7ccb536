using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  public static class WWWExts {
    /// Lazily: the future of the request, completed on the frame loop once it is done. Left: no answer (the network
    /// error); Right(Left): an answer with an error status; Right(Right): the answer.
    public static LazyVal<Future<Either<string, Either<string, WWW>>>> toFuture(this WWW www) => F.lazy(() => {
      var f = Future<Either<string, Either<string, WWW>>>.async(out var promise);
      ASync.EveryFrame(() => {
        if (!www.isDone) return true;
        var error = www.error;
        promise.complete(
          error == null ? Either<string, Either<string, WWW>>.Right(Either<string, WWW>.Right(www))
          : www.bytes.Length == 0 && www.responseHeaders.Count == 0 ? Either<string, Either<string, WWW>>.Left(error)
          : Either<string, Either<string, WWW>>.Right(Either<string, WWW>.Left(error))
        );
        return false;
      });
      return f;
    });
  }
}
