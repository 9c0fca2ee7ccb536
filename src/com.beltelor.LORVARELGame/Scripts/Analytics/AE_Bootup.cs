/*
 * Builds the "bootup" analytics event from optional last-session data, player age and gender. Each
 * optional value goes to addOptAnd as an Option, so fields with no data can be left out of the
 * payload. The getter builds a fresh dictionary on every read, so the two time fields are computed
 * when the property is read, not when the event is built.
 */
using System.Collections.Generic;
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_Bootup : ICrunchyEvent, IAnalyticsEvent {
		readonly Option<LastSessionData> lastSessionData;
		readonly Option<Age> playerAge;
		readonly Option<Gender> gender;

		public AE_Bootup(Option<LastSessionData> lastSessionData, Option<Age> playerAge, Option<Gender> gender) {
			this.lastSessionData = lastSessionData;
			this.playerAge = playerAge;
			this.gender = gender;
		}

		/// <summary>
		/// The last_activity and last_bootup entries both come from one LastSessionData and are
		/// turned into seconds with secondsFromNow at read time. Reading this property twice on the
		/// same event can give different numbers.
		/// </summary>
		public CrunchyData crunchy {
			get { return new CrunchyData( 
				"bootup",
				new Dictionary<string, string>()
				             .addOptAnd("age", playerAge.map(_ => _.s()))
				             .addOptAnd("gender", gender.map(_ => _.s(Gender_.str)))
				             .addOptAnd("last_activity", lastSessionData.map(d => d.lastActivity.secondsFromNow().s()))
				             .addOptAnd("last_bootup", lastSessionData.map(d => d.lastBootup.secondsFromNow().s()))
			); 
		}}
	}
}
