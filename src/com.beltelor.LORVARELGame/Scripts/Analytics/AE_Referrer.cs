/*
 * Reports a Google Analytics referrer under the Crunchy event "referrer", together with whether
 * this is its first report.
 */
using System.Collections.Generic;
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_Referrer : ICrunchyEvent, IAnalyticsEvent {
		public readonly GAReferrer referrer;
		public readonly bool firstReport;

		public AE_Referrer(GAReferrer referrer, bool firstReport) {
			this.referrer = referrer;
			this.firstReport = firstReport;
		}

		/// <summary>
		/// "raw" and "first-report" are always present. The document referrer and the six campaign
		/// fields are passed to addOptAnd one by one, so any of them can be left out of the
		/// payload.
		/// </summary>
		public CrunchyData crunchy {
			get { return new CrunchyData( 
				"referrer",
				new Dictionary<string, string> {
					{"raw", referrer.raw},
					{"first-report", firstReport.s()}
				}
				             .addOptAnd("document-ref", referrer.documentReferrer)
				             .addOptAnd("campaign-name", referrer.campaignName)
				             .addOptAnd("campaign-source", referrer.campaignSource)
				             .addOptAnd("campaign-medium", referrer.campaignMedium)
				             .addOptAnd("campaign-keyword", referrer.campaignKeyword)
				             .addOptAnd("campaign-content", referrer.campaignContent)
				             .addOptAnd("campaign-id", referrer.campaignId)
			); 
		}}
	}
}
