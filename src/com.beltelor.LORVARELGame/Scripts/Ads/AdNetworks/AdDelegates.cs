/*
 * Callback shapes for showing ads: interstitial shows receive a ReportAdEvents sink, rewarded
 * shows return a Future of bool, possibly wrapped in AdShowResult.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public delegate void ReportAdEvents(AdEvent evt);
  public delegate AdShowResult<Unit> ShowInterstitialFn(ReportAdEvents report);
  public delegate void ShowInterstitialSimpleFn(ReportAdEvents report);
  public delegate AdShowResult<Future<bool>> ShowRewardedFn();
  public delegate Future<bool> ShowRewardedSimpleFn();
}
