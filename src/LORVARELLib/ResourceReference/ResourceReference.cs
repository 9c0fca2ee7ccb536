using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.ResourceReference {
  public static class ResourceReference {
    /// Starts loading the asset at `path` under Resources: the request and the asset, or why it is missing.
    public static Tpl<ResourceRequest, Future<Either<ErrorMsg, A>>> loadAsync<A>(PathStr path) where A : UnityEngine.Object {
      var request = Resources.LoadAsync<A>(path.unityPath);
      var asset = request.asset as A;
      return F.t(request, Future.successful(asset
        ? Either<ErrorMsg, A>.Right(asset)
        : Either<ErrorMsg, A>.Left(new ErrorMsg($"Resource of type {typeof(A)} not found at '{path.unityPath}'"))
      ));
    }
  }
}
