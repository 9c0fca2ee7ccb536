/*
 * Copies a colour with a new alpha, or sets a UI graphic's alpha keeping its RGB.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class ColorExts {
    public static Color withAlpha(this Color c, float alpha) => new Color(c.r, c.g, c.b, alpha);
    public static void setAlpha(this UnityEngine.UI.Graphic g, float alpha) => g.color = g.color.withAlpha(alpha);
  }
}
