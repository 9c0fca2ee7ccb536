/*
 * Contract with an init that takes an API key string, plus optOut.
 */
using System.Runtime.CompilerServices;
using com.beltelor.LORVARELLib.Functional;


namespace com.beltelor.LORVARELGame.data_monetization.huq_industries {
  public interface IHuqIndustries {
    void init(string apiKey);
    void optOut();
  }
}
