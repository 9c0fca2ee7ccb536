/*
 * Chains the given tweeners into one new DOTween sequence, each appended to play after the one
 * before it.
 */
using System.Linq;
using DG.Tweening;

namespace com.beltelor.LORVARELGame.Utils {
  public static class DOTweenUtils {
    public static Sequence sequence(
      this System.Collections.Generic.IEnumerable<Tweener> tweeners
    ) {
      return tweeners.Aggregate(DOTween.Sequence(), (s, t) => s.Append(t));
    }
  }
}
