/*
 * Only ThingRestriction.Unrestricted counts as allowed; every other value counts as restricted.
 */
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.user_consent {
  public static class ThingRestrictionExts {
    public static bool allowed(this ThingRestriction r) => r == ThingRestriction.Unrestricted;
    public static bool restricted(this ThingRestriction r) => !allowed(r);
  }
}
