/*
 * Holds a Flurry event as a name plus a string-to-string parameter dictionary. The dictionary is
 * stored by reference and exposed through the explicit IFlurryEvent.flurryParams implementation.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.LORVARELGame.Analytics {
  public class FlurryEvent : IFlurryEvent {
    /// <summary>
    /// One shared mutable instance. Anything added to it shows up in every event that returns it,
    /// so events with their own parameters start from createEmptyParams instead.
    /// </summary>
    public static readonly IDictionary<string, string> emptyParamsDoNotMutate =
      new Dictionary<string, string>();

    public string eventName { get; }
    public readonly IDictionary<string, string> flurryParams;

    public FlurryEvent(string eventName, IDictionary<string, string> flurryParams) {
      this.eventName = eventName;
      this.flurryParams = flurryParams;
    }

    IDictionary<string, string> IFlurryEvent.flurryParams() => flurryParams;

    /// <summary>
    /// Returns a new dictionary on each call, so adding entries to it never touches other events.
    /// </summary>
    public static IDictionary<string, string> createEmptyParams() => 
      new Dictionary<string, string>();
  }
}
