/*
 * Reports the outcome of a named subsystem under the Crunchy event "subsystem", with its kind
 * written as text.
 */
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_Subsystem : ICrunchyEvent, IAnalyticsEvent {
		public readonly string name;
		public readonly Kind kind;

		public AE_Subsystem(string name, Kind kind) {
			this.name = name;
			this.kind = kind;
		}

		public CrunchyData crunchy {
			get { return new CrunchyData( 
				"subsystem",
				ImmutableArray.Create( F.kv(
	                "kind", kind.s(Kind_.str)
	            ), 
	            F.kv(
					"name", name
				)
	            ) 
			); 
	    }}

		/// <summary>
		/// Each label matches its member name exactly. Any other byte value is passed to F.matchErr
		/// with the type name "Kind".
		/// </summary>
		public static class Kind_ {
			public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
				switch (k) {
					case Kind.Success: return "Success";
					case Kind.NoSource: return "NoSource";
					case Kind.Error: return "Error";
					case Kind.MapperNone: return "MapperNone";
					default: return F.matchErr<string>("Kind", k.ToString());
				}
			});
		}

		public enum Kind : byte {
			Success = 0,
			NoSource = 1,
			Error = 2,
			MapperNone = 3
		}
	}
}
