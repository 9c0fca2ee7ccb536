/*
 * Describes the screen currently shown as a required name plus optional extra text. ToString
 * prints both fields for logs.
 */
#pragma warning disable 1591
#pragma warning disable 1587
#pragma warning disable 1570

using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public struct CurrentScreenInfo {
    public readonly string name;
    /// <summary>
    /// None when the screen has no extra detail. ToString prints it through the Option's own text
    /// form.
    /// </summary>
    public readonly Option<string> additionalData;

    public CurrentScreenInfo(string name, Option<string> additionalData) {
      this.name = name;
      this.additionalData = additionalData;
    }

    public override string ToString() {
      return $"{nameof(CurrentScreenInfo)}[" +
             $"{nameof(name)}: {name}, " +
             $"{nameof(additionalData)}: {additionalData}" +
             "]";
    }
  }
}
