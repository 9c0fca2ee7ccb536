/*
 * Reports a cross-promotion action on one game, identified by its package name, under the Crunchy
 * event "xpromo-game".
 */
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_XPromo_Game : ICrunchyEvent, IAnalyticsEvent {
		public readonly Kind kind;
		public readonly string gamePackageName;

		public AE_XPromo_Game(Kind kind, string gamePackageName) {
			this.kind = kind;
			this.gamePackageName = gamePackageName;
		}

		public CrunchyData crunchy {
			get { return new CrunchyData( 
				"xpromo-game",
				ImmutableArray.Create( F.kv(
	                "kind", kind.s(Kind_.str)
	            ), 
	            F.kv(
					"game", gamePackageName
				)
	            ) 
			); 
	    }}

		/// <summary>
		/// Two labels differ from the member names: ClickedInstall is sent as "InstallBtn" and
		/// ClickedOpenGame as "OpenBtn". An undeclared value goes to F.matchErr.
		/// </summary>
		public static class Kind_ {
			public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
				switch (k) {
					case Kind.Opened: return "Opened";
					case Kind.ClickedInstall: return "InstallBtn";
					case Kind.ClickedOpenGame: return "OpenBtn";
					default: return F.matchErr<string>("Kind", k.ToString());
				}
			});
		}

		public enum Kind : byte {
			Opened = 0,
			ClickedInstall = 1,
			ClickedOpenGame = 2
		}
	}
}
