/*
 * Describes, as reactive values, how a running ad wants the game to behave: whether UI input is
 * blocked and in which spinner mode, whether game sound is muted, whether the application is
 * paused and whether Unity renders the ad. Each network supplies one AdNetworkSignals, and fold
 * merges a list of them into a single set. The or extension ranks the UI input modes during that
 * merge.
 */
using System;
using System.Linq;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /**
  * Signal that an ad network emits to adjust game state.
  * 
  * E.g. disabling application pause for ad to be able to do anything,
  * even not pausing while ad is being watched - ad network providers are
  * mostly about to handle it.
  **/
  public struct AdNetworkSignals : IEquatable<AdNetworkSignals> {
    public enum DisableUIInput : byte { False, WithSpinner, WithoutSpinner }
    
    public readonly IRxVal<DisableUIInput> disableUiInput;
    public readonly IRxVal<bool> disableGameSound, pauseApplication, adRenderedByUnity;

    /// <summary>
    /// Neutral signals with constant, all-off values, for networks that need no change to game
    /// state.
    /// </summary>
    public static readonly AdNetworkSignals empty = new AdNetworkSignals(
      disableUiInput: RxVal.cached(DisableUIInput.False),
      disableGameSound: RxVal.cached(false),
      pauseApplication: RxVal.cached(false),
      adRenderedByUnity: RxVal.cached(false)
    );

    /// <summary>
    /// The one pause value drives both muting and pausing, so the two switch together. UI input
    /// stays enabled and the ad is not marked as rendered by Unity.
    /// </summary>
    public static AdNetworkSignals disableSoundsAndPauseTimer(IRxVal<bool> pause) => new AdNetworkSignals(
      disableUiInput: RxVal.cached(DisableUIInput.False),
      disableGameSound: pause,
      pauseApplication: pause,
      adRenderedByUnity: RxVal.cached(false)
    );

    public AdNetworkSignals(
      IRxVal<DisableUIInput> disableUiInput,
      IRxVal<bool> disableGameSound, IRxVal<bool> pauseApplication,
      IRxVal<bool> adRenderedByUnity
    ) {
      this.disableUiInput = disableUiInput;
      this.disableGameSound = disableGameSound;
      this.pauseApplication = pauseApplication;
      this.adRenderedByUnity = adRenderedByUnity;
    }

    public override string ToString() => 
      $"AdNetworkSignals(" + 
      $"disableUiInput: {disableUiInput}, " +
      $"disableGameSound: {disableGameSound}, " +
      $"pauseApplication: {pauseApplication}, " +
      $"adRenderedByUnity: {adRenderedByUnity}" +
      ")";

    public override int GetHashCode() {
      // unchecked lets the multiply by 397 wrap on overflow instead of throwing, and a null field
      // contributes 0.
      unchecked {
        var hashCode = disableUiInput?.GetHashCode() ?? 0;
        hashCode = (hashCode * 397) ^ (disableGameSound?.GetHashCode() ?? 0);
        hashCode = (hashCode * 397) ^ (pauseApplication?.GetHashCode() ?? 0);
        hashCode = (hashCode * 397) ^ (adRenderedByUnity?.GetHashCode() ?? 0);
        return hashCode;
      }
    }

    public bool Equals(AdNetworkSignals other) =>
      disableUiInput.Equals(other.disableUiInput) &&
      disableGameSound.Equals(other.disableGameSound) &&
      pauseApplication.Equals(other.pauseApplication) &&
      adRenderedByUnity.Equals(other.adRenderedByUnity);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is AdNetworkSignals && Equals((AdNetworkSignals) obj);
    }

    public static bool operator ==(AdNetworkSignals left, AdNetworkSignals right) => 
      left.Equals(right);

    public static bool operator !=(AdNetworkSignals left, AdNetworkSignals right) => 
      !left.Equals(right);
  }

  public static class AdNetworkSignalsExts {
    public static AdNetworkSignals fold(this System.Collections.Generic.IList<AdNetworkSignals> signals) {
      // Each boolean signal is combined across all networks with anyOf into a single reactive
      // value.
      var disableGameSound = signals.Select(s => s.disableGameSound).anyOf(defaultValue: true);
      var pauseApplication = signals.Select(s => s.pauseApplication).anyOf(defaultValue: true);
      var disableUiInput = 
        signals.Select(s => s.disableUiInput).traverse(allStates => 
          allStates.Aggregate(AdNetworkSignals.DisableUIInput.False, (s1, s2) => s1.or(s2))
        );
      var adRenderedByUnity = signals.Select(s => s.adRenderedByUnity).anyOf(defaultValue: true);
      
      return new AdNetworkSignals(
        disableUiInput: disableUiInput,
        disableGameSound: disableGameSound,
        pauseApplication: pauseApplication,
        adRenderedByUnity: adRenderedByUnity
      );
    }

    /// <summary>
    /// Ranks the modes WithSpinner over WithoutSpinner over False, so merging keeps the strongest
    /// block; two False inputs give False.
    /// </summary>
    public static AdNetworkSignals.DisableUIInput or(this AdNetworkSignals.DisableUIInput s1, AdNetworkSignals.DisableUIInput s2) {
      if (s1 == AdNetworkSignals.DisableUIInput.WithSpinner || s2 == AdNetworkSignals.DisableUIInput.WithSpinner) return AdNetworkSignals.DisableUIInput.WithSpinner;
      else if (s1 == AdNetworkSignals.DisableUIInput.WithoutSpinner || s2 == AdNetworkSignals.DisableUIInput.WithoutSpinner) return AdNetworkSignals.DisableUIInput.WithoutSpinner;
      else return AdNetworkSignals.DisableUIInput.False;
    }

    /// <summary>
    /// Both spinner modes count as disabled input.
    /// </summary>
    public static bool isDisabled(this AdNetworkSignals.DisableUIInput state) => state != AdNetworkSignals.DisableUIInput.False;
  }
}
