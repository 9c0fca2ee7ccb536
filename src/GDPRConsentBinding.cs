/*
 * Shows a GDPR consent dialog with two toggles and three answer buttons, and turns the user's
 * answer into a future consent value. Init activates the dialog, seeds the toggle state from the
 * current consent, and keeps the toggle visuals in step on each click. It then builds the future
 * from the reject, accept-checked and accept-all clicks and deactivates the dialog once that
 * future completes. GDPRConsent is an immutable pair of flags compared by both values.
 */
using JetBrains.Annotations;
using UnityEngine;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Forwarders;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.modules.legal_gates {
	[System.Serializable]
	public class GDPRConsentBindingPrefab : TagPrefab<GDPRConsentBinding> { }
	
	public class GDPRConsentBinding : MonoBehaviour {
		[PublicAPI]
		public struct GDPRConsent : System.IEquatable<GDPRConsent>{
			public readonly bool analyticsChecked, adTargetingChecked;

			public GDPRConsent(bool analyticsChecked, bool adTargetingChecked) {
				this.analyticsChecked = analyticsChecked;
				this.adTargetingChecked = adTargetingChecked;
			}

			public override string ToString() => $"GDPRConsent(analyticsChecked: {analyticsChecked}, adTargetingChecked: {adTargetingChecked})";

			/// <summary>
			/// Bool hashes are 1 or 0, so (true,false) gives 397, (false,true) gives 1, (true,true)
			/// gives 396 and (false,false) gives 0; the four values never collide.
			/// </summary>
			public override int GetHashCode() {
				unchecked {
					var hashCode = 0;
					hashCode = (hashCode*397) ^ analyticsChecked.GetHashCode();
					hashCode = (hashCode*397) ^ adTargetingChecked.GetHashCode();
					return hashCode;
				}
			}

			public bool Equals(GDPRConsent other) => analyticsChecked.Equals(other.analyticsChecked) && adTargetingChecked.Equals(other.adTargetingChecked);

			public override bool Equals(object obj) {
				if (ReferenceEquals(null, obj)) return false;
				return obj is GDPRConsent && Equals((GDPRConsent) obj);
			}

			public static bool operator ==(GDPRConsent left, GDPRConsent right) => left.Equals(right);
			public static bool operator !=(GDPRConsent left, GDPRConsent right) => !left.Equals(right);
		}

		public class Init {
			public readonly Future<GDPRConsent> consent;
			
			public Init(GDPRConsentBinding backing, GDPRConsent currentConsent) {
				backing.gameObject.SetActive(true);
				backing.privacyPolicy
					.onClick.subscribe(
						backing.gameObject, _ => {
							Application.OpenURL(ConsentAndAgeGate.PRIVACY_POLICY_LINK);
						}
					);

				// These locals are captured by the closures below. Toggle clicks flip them, and
				// the accept-checked mapping reads them when that button is clicked, so it reports
				// the toggles as they stand at that moment.
				var analyticsChecked = currentConsent.analyticsChecked;
				var adTargetingChecked = currentConsent.adTargetingChecked;
				void update() {
					// Accept-checked looks active only while at least one toggle is on.
					var anyChecked = analyticsChecked || adTargetingChecked;
					backing.acceptCheckedActive.SetActive(anyChecked);
					backing.acceptCheckedInactive.SetActive(!anyChecked);
					backing.analyticsCheckBoxActive.SetActive(analyticsChecked);
					backing.analyticsCheckBoxInactive.SetActive(!analyticsChecked);
					backing.adTargetingCheckBoxActive.SetActive(adTargetingChecked);
					backing.adTargetingCheckBoxInactive.SetActive(!adTargetingChecked);
				}
				// Runs once so the visuals match the seeded consent before any click.
				update();
				
				backing.analyticsCheckBox
					.onClick.subscribe(
						backing.gameObject, _ => {
							analyticsChecked = !analyticsChecked;
							update();
						}
					);
				backing.adTargetingCheckBox
					.onClick.subscribe(
						backing.gameObject, _ => {
							adTargetingChecked = !adTargetingChecked;
							update();
						}
					);

				// Reject yields (false,false) and accept-all yields (true,true), whatever the
				// toggles show. The three click streams are merged, so the button clicked supplies
				// the future's value.
				consent = 
					backing.reject.onClick.map(_ => new GDPRConsent(false, false))
						.join(backing.acceptChecked.onClick.map(_ => new GDPRConsent(analyticsChecked, adTargetingChecked)))
						.join(backing.acceptAll.onClick.map(_ => new GDPRConsent(true, true))).toFuture();
				consent.onComplete(_ => backing.gameObject.SetActive(false));
			}
		}

		[SerializeField, NotNull] UIClickForwarder reject;
		[SerializeField, NotNull] UIClickForwarder acceptChecked;
		[SerializeField, NotNull] UIClickForwarder acceptAll;

		[SerializeField, NotNull] UIClickForwarder analyticsCheckBox;
		[SerializeField, NotNull] UIClickForwarder adTargetingCheckBox;
		[SerializeField, NotNull] UIClickForwarder privacyPolicy;

		/// <summary>
		/// Each pair below holds an active and an inactive visual, and update shows exactly one of
		/// each pair.
		/// </summary>
		[SerializeField, NotNull] GameObject acceptCheckedActive;
		[SerializeField, NotNull] GameObject acceptCheckedInactive;
		[SerializeField, NotNull] GameObject analyticsCheckBoxActive;
		[SerializeField, NotNull] GameObject analyticsCheckBoxInactive;
		[SerializeField, NotNull] GameObject adTargetingCheckBoxActive;
		[SerializeField, NotNull] GameObject adTargetingCheckBoxInactive;
	}
}
