/*
 * Kinds of rewarded-ad analytics event: button rendered, button clicked, full view and partial
 * view.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public enum AE_LORVARELAds_Rewarded_Kind : byte { ButtonRendered, ButtonClicked, FullView, PartialView }
}
