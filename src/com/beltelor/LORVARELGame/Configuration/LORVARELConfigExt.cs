/*
 * Adds a way to read a Size from a config: getSize takes the subconfig under the key and builds a
 * Size from its integer "w" and "h" entries.
 */
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using GenerationAttributes;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Configuration {
  [Generate]
  public static class LORVARELConfigExts {
    static Size asSize(this IConfig cfg) => new Size(
      cfg.getInt("w"), cfg.getInt("h")
    );

    public static Size getSize(this IConfig cfg, string key) => cfg.getSubConfig(key).asSize();
  }
}
