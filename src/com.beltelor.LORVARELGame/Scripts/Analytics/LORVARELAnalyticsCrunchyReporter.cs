/*
 * Sends a Crunchy event as a request built from the shared CrunchyParams and the event's crunchy
 * data. It returns a lazy Future that is true only when the response text is exactly "OK".
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Analytics {
  public class LORVARELAnalyticsCrunchyReporter 
      : LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>> {
    readonly CrunchyParams crunchyParams;
    readonly ILog log;

    public LORVARELAnalyticsCrunchyReporter(CrunchyParams crunchyParams, ILog log) {
      this.crunchyParams = crunchyParams;
      this.log = log;
    }


    public LazyVal<Future<bool>> report(ICrunchyEvent evt) {
      var crunchyData = evt.crunchy;
      var request = CrunchyRequest.build(crunchyParams, crunchyData);
      var www = request.send();
      if (log.isDebug()) log.debug($"[{nameof(LORVARELAnalyticsCrunchyReporter)}]: {request}");
      // The request is already sent at this point; the lazy value only defers turning the response
      // into a Future.
      return F.lazy(() => {
        var wwwFuture = www.toFuture().value;

        return wwwFuture.map(outcome => {
          // Both Either layers must be right-sided for a true result; any left side gives false.
          var answer = outcome.rightValue.flatMap(v => v.rightValue);
          return answer.exists(a => a.text == "OK");
        });
      });
    }

    void LORVARELAnalyticsPipelineStage<ICrunchyEvent>.report(ICrunchyEvent data) => report(data);
  }
}
