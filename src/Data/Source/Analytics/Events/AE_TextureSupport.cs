/*
 * Captures which of five texture formats the device supports and sends the five flags as the
 * texture-support event. ToString prints the same flags in the same order.
 */
#pragma warning disable 1591
#pragma warning disable 1587
#pragma warning disable 1570
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
namespace com.beltelor.LORVARELGame.Analytics
{
  // Logs which texture formats are supported on the device.
  public class AE_TextureSupport : ICrunchyEvent {
    /// <summary>
    /// Field initializers run once, when the object is constructed. Each instance therefore
    /// reflects the device at that moment, and reading crunchy again does not query support a
    /// second time.
    /// </summary>
    public readonly bool astc = Texture2DExts.isSupported(TextureFormat.ASTC_RGBA_8x8);
    public readonly bool atc = Texture2DExts.isSupported(TextureFormat.ATC_RGBA8);
    public readonly bool dxt5 = Texture2DExts.isSupported(TextureFormat.DXT5);
    public readonly bool etc2 = Texture2DExts.isSupported(TextureFormat.ETC2_RGBA8);
    public readonly bool pvrtc = Texture2DExts.isSupported(TextureFormat.PVRTC_RGBA4);

    #region Analytics Event contract

    /// <summary>
    /// Keys match the field names, and each value is the flag's text from Str.s.
    /// </summary>
    public CrunchyData crunchy => new CrunchyData(
      name: "texture-support",
      data: ImmutableArray.Create(
        F.kv("astc", Str.s(astc)),
        F.kv("atc", Str.s(atc)),
        F.kv("dxt5", Str.s(dxt5)),
        F.kv("etc2", Str.s(etc2)),
        F.kv("pvrtc", Str.s(pvrtc))
      )
    );

#pragma warning restore 1591

    public override string ToString() =>
      $"{nameof(AE_TextureSupport)}[" +
      $"{nameof(astc)}: {astc}, " +
      $"{nameof(atc)}: {atc}, " +
      $"{nameof(dxt5)}: {dxt5}, " +
      $"{nameof(etc2)}: {etc2}, " +
      $"{nameof(pvrtc)}: {pvrtc}" +
      "]";
    #endregion
  }
}
