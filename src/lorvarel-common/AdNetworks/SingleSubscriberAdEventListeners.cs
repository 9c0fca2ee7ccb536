/*
 * Forwards shown, clicked and closed ad events to one ReportAdEvents callback. subscribe replaces
 * any earlier callback, and until the first subscribe each event is logged as an error.
 */
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /** Event listeners without an ability to subscribe multiple observers. **/
  public class SingleSubscriberAdEventListeners {
    static readonly ReportAdEvents defaultReport = evt => 
      Log.d.error($"{nameof(SingleSubscriberAdEventListeners)}.{nameof(report)}({evt}) called when nobody subscribed to it", null);

    ReportAdEvents report = defaultReport;

    public void shown() => report(AdEvent.Shown);
    public void clicked() => report(AdEvent.Clicked);
    public void closed() => report(AdEvent.Closed);

    public void subscribe(ReportAdEvents report) => this.report = report;
  }
}
