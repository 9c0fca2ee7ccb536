/*
 * Analytics event that carries an IFacebookData payload on top of the base IAnalyticsEvent
 * contract.
 */
using com.beltelor.LORVARELLib.Functional;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Analytics {
  public interface IFacebookEvent : IAnalyticsEvent {
    IFacebookData facebookData { get; }
  }
}
