/*
 * Runs a birth-year picker that completes a future with the chosen year once the user confirms it.
 * Init builds a cyclic list of years from 1900 to the current year, with an empty placeholder slot
 * after 2000. It starts on the stored year or on the placeholder and shows the previous, current
 * and next entries. Slides and arrow clicks move the index with wraparound. Continue completes the
 * future with 31 December of the selected year, or pulses the scaled elements when the placeholder
 * is selected.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Forwarders;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELGame.Analytics;
using Assets.modules.module_sounds;
using UnityEngine.UI;
using Unit = com.beltelor.LORVARELLib.Functional.Unit;

namespace Assets.modules.legal_gates {
	public class ConsentAndAgeGate : MonoBehaviour {
		[Serializable]
		public class Prefab : TagPrefab<ConsentAndAgeGate> { }

		public const string PRIVACY_POLICY_LINK = "http://kidsgames.example/KidsPrivacyPolicy.html";

		public const string TERMS_OF_USE_LINK = "http://kidsgames.example/KidsTermOfUse.html";

		[SerializeField, NotNull] UIClickForwarder privacyPolicy;
		[SerializeField, NotNull] UIClickForwarder termsOfService;
		[SerializeField, NotNull] UIClickForwarder left;
		[SerializeField, NotNull] UIClickForwarder right;
		[SerializeField, NotNull] UIClickForwarder continueButton;
		[SerializeField, NotNull] Transform[] elementsToScale;
		[SerializeField, NotNull] Text leftYear;
		[SerializeField, NotNull] Text middleYear;
		[SerializeField, NotNull] Text rightYear;
		[SerializeField, NotNull] SlideTickerForwarder slideTicker;
		[SerializeField, NotNull] SoundInfo clickSound;
		[SerializeField, NotNull] GameObject continueActive;
		[SerializeField, NotNull] GameObject continueInactive;

		public class Init {
			const int startYear = 1900;
			const int splitAfter = 2000;

			public readonly Future<DateTime> dateSelected;
			/// <summary>
			/// Index i holds 1900+i up to 2000 at index 100, the placeholder at 101, and 2001
			/// onward from 102.
			/// </summary>
			readonly List<Option<int>> elements = new List<Option<int>>();

			public Init(ConsentAndAgeGate backing, Option<DateTime> dateOfBirthOpt) {
				backing.gameObject.SetActive(true);
				backing.privacyPolicy
					.onClick.subscribe(
						backing.gameObject, _ => Application.OpenURL(PRIVACY_POLICY_LINK)
					);
				backing.termsOfService
					.onClick.subscribe(
						backing.gameObject, _ => Application.OpenURL(TERMS_OF_USE_LINK)
					);

				var currentYear = DateTime.Now.Year;

				for (var year = startYear; year <= splitAfter; year++) elements.Add(year.some());
				elements.Add(Option<int>.None);
				// Points at the placeholder, so continue starts inactive when no date is given.
				var currentElementIdx = elements.Count - 1;
				for (var year = splitAfter + 1; year <= currentYear; year++) elements.Add(year.some());

				foreach (var dateOfBirth in dateOfBirthOpt) {
					// Skips the placeholder for years after 2000: 1990 maps to 90, and 2005 maps
					// to 105+1 = 106.
					currentElementIdx = dateOfBirth.Year - startYear + (dateOfBirth.Year > splitAfter ? 1 : 0);
				}

				// Wraps any offset into range: with 126 entries, -1 becomes 125 and 126 becomes 0.
				int cycle(int elementIdx) {
					while (elementIdx < 0) elementIdx += elements.Count;
					while (elementIdx >= elements.Count) elementIdx -= elements.Count;
					return elementIdx;
				}
				string year_(int elementIdx) {
					var element = elements[cycle(elementIdx)];
					return element.map(_ => _.ToString()).getOrElse("----");
				}
				void refresh() {
					currentElementIdx = cycle(currentElementIdx);
					backing.leftYear.text = year_(currentElementIdx - 1);
					backing.middleYear.text = year_(currentElementIdx);
					backing.rightYear.text = year_(currentElementIdx + 1);
					var isSelected = elements[currentElementIdx].isSome;
					backing.continueActive.SetActive(isSelected);
					backing.continueInactive.SetActive(!isSelected);
				}
				refresh();

				var moveForward = backing.slideTicker.onSlideTick
					.filter(point => point.x != 0)
					.map(p => -p.x);

				moveForward
					.join(backing.left.onClick.map(_ => -1))
					.join(backing.right.onClick.map(_ => +1))
					.subscribe(
						backing.gameObject,
						pages => {
							currentElementIdx += pages;
							refresh();
						}
					);

				// Plays the click sound for slide ticks only, at most once per 0.15 seconds of
				// unscaled time, so fast swipes don't stack sounds.
				moveForward
					.onceEvery(0.15f.seconds(), TimeContext.unscaledTime)
					.subscribe(
						backing.gameObject,
						_ => backing.clickSound.playIfSet()
					);

				dateSelected = Future<DateTime>.async(out var selected);
				// Each tween scales to 1.5 and back in two 0.1 s yoyo loops. It is paused and not
				// auto-killed, so it can be restarted on each continue click that lands on the
				// placeholder.
				var arrowAnimations = backing.elementsToScale.map(t => t.DOScale(1.5f, .1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad).SetAutoKill(false).Pause());

				backing.continueButton
					.onClick.subscribe(
						backing.gameObject, _ => {
							var selectedYear = elements[currentElementIdx];
							// A real year completes the future through tryComplete, dated 31
							// December of that year.
							selectedYear.voidFold(() => {
									if (selectedYear.isNone) {
										foreach (var tween in arrowAnimations) {
											tween.Restart(true);
										}
									}
								},
								year => selected.tryComplete(new DateTime(year, 12, 31)));
						}
					);
			}
		}
	}
}
