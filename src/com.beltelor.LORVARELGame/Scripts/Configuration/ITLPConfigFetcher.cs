/*
 * Fetches configuration: from a config version, optional geocoding, device info and player age, a
 * timeout, URLs and a log, it yields a Future of either a Failure or config JSON with its URL and
 * version.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.data_monetization.area_metrics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Configuration {
  public interface ITLPConfigFetcher {
    Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetch(
      CfgVer cfgVer, Option<DeviceGeocodingResult> deviceGeocoding, Option<DeviceInfo> deviceInfo,
      Duration fetchTimeout, LORVARELConfigFetcherUrls urls, Option<Age> playerAge,
      ILog log
    );
  }
}
