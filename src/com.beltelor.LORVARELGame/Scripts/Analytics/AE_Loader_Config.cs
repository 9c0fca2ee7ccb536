/*
 * Reports a stage of configuration loading, as a kind and a config name, under the Crunchy event
 * "config". The nested Kind_.str turns each stage into its text label.
 */
using System.Collections.Generic;
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_Loader_Config : ICrunchyEvent, IAnalyticsEvent {
		public readonly Kind kind;
		public readonly string name;

		public AE_Loader_Config(Kind kind, string name) {
			this.kind = kind;
			this.name = name;
		}

		/// <summary>
		/// Both keys are always present; name goes in exactly as given.
		/// </summary>
		public CrunchyData crunchy {
			get { return new CrunchyData( 
				"config",
				new Dictionary<string, string> {{
	                "kind", kind.s(Kind_.str)}, {
					"name", name
				}
	            } 
			); 
	    }}

		/// <summary>
		/// Some labels are shortened from the member names: InitFromNet is sent as "InitNet",
		/// InitFromCache as "InitCache" and InitFromDefaults as "InitDefault". Any undeclared byte
		/// value goes to F.matchErr.
		/// </summary>
		public static class Kind_ {
			public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
				switch (k) {
					case Kind.FetchStart: return "FetchStart";
					case Kind.FetchFailed: return "FetchFailed";
					case Kind.InitFromNet: return "InitNet";
					case Kind.InitFromCache: return "InitCache";
					case Kind.InitFromDefaults: return "InitDefault";
					case Kind.InitFail: return "InitFail";
					default: return F.matchErr<string>("Kind", k.ToString());
				}
			});
		}

		/// <summary>
		/// The explicit values 0 to 5 keep each stage's number fixed.
		/// </summary>
		public enum Kind : byte {
			FetchStart = 0,
			FetchFailed = 1,
			InitFromNet = 2,
			InitFromCache = 3,
			InitFromDefaults = 4,
			InitFail = 5
		}
	}
}
