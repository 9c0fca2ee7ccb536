/*
 * Reports retention timing under the Crunchy event "retention": the first bootup time and, when
 * known, the last bootup time.
 */
using System;
using System.Collections.Generic;
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_Retention : ICrunchyEvent, IAnalyticsEvent {
		readonly DateTime firstBootupTime;
		readonly Option<DateTime> lastBootupTime;

		public AE_Retention(DateTime firstBootupTime, Option<DateTime> lastBootupTime) {
			this.firstBootupTime = firstBootupTime;
			this.lastBootupTime = lastBootupTime;
		}

		/// <summary>
		/// first_bootup is always added. last_bootup goes through addOptAnd, so it can be left out
		/// when lastBootupTime has no value. Both are converted with secondsFromNow when the
		/// property is read.
		/// </summary>
		public CrunchyData crunchy {
			get { return new CrunchyData( 
				"retention",
				new Dictionary<string, string>()
				             .addAnd("first_bootup", firstBootupTime.secondsFromNow().s())
				             .addOptAnd("last_bootup", lastBootupTime.map(_ => _.secondsFromNow().s()))
			); 
		}}
	}
}
