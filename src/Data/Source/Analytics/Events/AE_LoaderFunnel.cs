/*
 * Records one step of the loading funnel as an analytics event. The constructor stores device
 * details, the step's name and index and the time the step took. crunchy sends them as six string
 * pairs under loader-funnel, and ToString lists the same fields for logs.
 */
#pragma warning disable 1591
#pragma warning disable 1587
#pragma warning disable 1570
using System.Collections.Immutable;

using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public class AE_LoaderFunnel : ICrunchyEvent {
    readonly string deviceModel, graphicsDeviceName, osVersion, stepName;
    /// <summary>
    /// Time is held in whole milliseconds as an int measured by the caller. Like every other field,
    /// it is turned into text by Str.s when sent.
    /// </summary>
    readonly int stepIndex, timeTakenMs;

    public AE_LoaderFunnel(string deviceModel,
      string graphicsDeviceName, string osVersion, string stepName,
      int stepIndex, int timeTakenMs
    ) {
      this.deviceModel = deviceModel;
      this.graphicsDeviceName = graphicsDeviceName;
      this.osVersion = osVersion;
      this.stepName = stepName;
      this.stepIndex = stepIndex;
      this.timeTakenMs = timeTakenMs;
    }
    
    #region Analytics Event contract

    /// <summary>
    /// These snake_case keys are what the receiver reads. ToString uses the C# field names instead,
    /// so changing one does not change the other.
    /// </summary>
    public CrunchyData crunchy => new CrunchyData(
      name: "loader-funnel",
      data: ImmutableArray.Create(
        F.kv("device_model", Str.s(deviceModel)),
        F.kv("graphics_device_name", Str.s(graphicsDeviceName)),
        F.kv("os_version", Str.s(osVersion)),
        F.kv("step_name", Str.s(stepName)),
        F.kv("step_index", Str.s(stepIndex)),
        F.kv("time_taken_ms", Str.s(timeTakenMs))
      )
    );

    public override string ToString() =>
      $"{nameof(AE_LoaderFunnel)}[" +
      $"{nameof(deviceModel)}: {deviceModel}, " +
      $"{nameof(graphicsDeviceName)}: {graphicsDeviceName}, " +
      $"{nameof(osVersion)}: {osVersion}, " +
      $"{nameof(stepName)}: {stepName}, " +
      $"{nameof(stepIndex)}: {stepIndex}, " +
      $"{nameof(timeTakenMs)}: {timeTakenMs}" +
      "]";
    #endregion
  }
}
