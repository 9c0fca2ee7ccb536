/*
 * Tests the legal gates and Android services by scripting device answers: AndroidDevice.answer
 * registers a reply per Java class and member, and callsTo reads back the calls the code made.
 * Gates are answered by clicking their UI through the event system, and private fields are read by
 * reflection. The constructor gives each test a new persistent data path, the Android platform,
 * debug logging and an empty device and permission state. Dispose switches the platform back and
 * resets the device.
 */
using com.beltelor.LORVARELLib.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.modules.legal_gates;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Android;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.Services;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Components.Forwarders;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace LORVARELGame.Tests {
  /// Consent and age gates (answered through their UI as a player would), Android permissions and geocoding on an
  /// Android device stand-in.
  public class ConsentTest : IDisposable {
    /// <summary>
    /// Java class and permission names that device answers, calls and permission lists are keyed
    /// by.
    /// </summary>
    const string FINE = "android.permission.ACCESS_FINE_LOCATION", COARSE = "android.permission.ACCESS_COARSE_LOCATION",
      PHONE = "android.permission.READ_PHONE_STATE", ACCOUNTS = "android.permission.GET_ACCOUNTS",
      BUILDER = "android.app.AlertDialog$Builder", ACTIVITY = "com.unity3d.player.UnityPlayerActivity",
      TELEPHONY = "android.telephony.TelephonyManager", PM = "android.content.pm.PackageManager";

    readonly RecordingAnalytics analytics = new RecordingAnalytics();

    public ConsentTest() {
      // A new temporary folder per test keeps stored choices, such as the date of birth or the
      // GDPR answer, from carrying over between tests.
      Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "consent-test-" + Guid.NewGuid());
      Application.platform = RuntimePlatform.Android;
      Log.d.level = Log.Level.DEBUG; // as a developer's build, where the ads' test network runs
      AndroidDevice.reset();
      Permission.granted.Clear();
      Permission.pending.Clear();
    }

    public void Dispose() {
      Application.platform = RuntimePlatform.LinuxPlayer;
      AndroidDevice.reset();
    }

    /// <summary>
    /// Reads a non-public instance field by name, casting it to T.
    /// </summary>
    static T get<T>(object o, string field) =>
      (T) o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    /// The event system hands a click on the object to its handlers.
    static void click(object gate, string field) => ExecuteEvents.ExecuteHierarchy(
      get<UIClickForwarder>(gate, field).gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler
    );

    // ---- Age gate

    [Fact]
    public void ageGatePicksAYearStoresDec31AndAnswersAtOnceOnceStored() {
      ((PrefVal<Option<DateTime>>) typeof(LegalGatesInitProcess)
        .GetField("_dateOfBirth", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).value = F.none<DateTime>();
      // The stored date of birth is cleared just before, so the gate has to be shown; the prefab
      // wrapper gets the gate loaded from resources.
      var prefab = new ConsentAndAgeGate.Prefab().set("_prefab", Resources.Load<ConsentAndAgeGate>("ConsentAndAgeGate"));
      ConsentAndAgeGate gate = null;
      // The factory stores the instance it creates in gate, so the test can reach the gate's
      // fields.
      var date = LegalGatesInitProcess.startConsentAndAgeGate(() => gate = prefab.instantiate(), analytics);
      Text year(string field) => get<Text>(gate, field);

      Assert.True(gate.gameObject.activeInHierarchy);
      // The gate opens with 2000 and 2001 on the sides and "----" in the middle until a year is
      // picked.
      Assert.Equal(new[] { "2000", "----", "2001" }, new[] { year("leftYear").text, year("middleYear").text, year("rightYear").text });
      // Continuing with no year picked does not complete the date; it scales up the hinted
      // elements and shows the inactive continue button.
      click(gate, "continueButton");
      EngineHost.run(0.05f);
      Assert.False(date.isCompleted);
      Assert.True(get<Transform[]>(gate, "elementsToScale")[0].localScale.x > 1);
      Assert.True(get<GameObject>(gate, "continueInactive").activeSelf);

      // After clicking left, a 110-pixel drag moves the middle year to 1998 and enables continue.
      click(gate, "left");
      var slide = get<SlideTickerForwarder>(gate, "slideTicker");
      slide.OnBeginDrag(new PointerEventData(null));
      slide.OnDrag(new PointerEventData(null) { delta = new Vector2(110, 0) });
      Assert.Equal("1998", year("middleYear").text);
      Assert.True(get<GameObject>(gate, "continueActive").activeSelf);
      click(gate, "continueButton");

      // The chosen year is stored as December 31, and the gate object is destroyed, which the
      // Unity null check sees as false.
      Assert.Equal(new DateTime(1998, 12, 31), date.value.get);
      Assert.False(gate);
      Assert.Equal(new DateTime(1998, 12, 31).some(), LegalGatesInitProcess.dateOfBirth.value);
      var now = DateTime.Now;
      // The age counts the birthday as December 31: on any other day it is the current year minus
      // 1999, and on December 31 it is the current year minus 1998.
      Assert.Equal(new Age((uint) (now.Year - 1998 - (now.Month == 12 && now.Day == 31 ? 0 : 1))).some(), LegalGatesInitProcess.age.value);
      // Passing the combined gate logs ConsentPassed first, then AgeGatePassed.
      Assert.Equal(new[] { AE_Generic.Kind.ConsentPassed, AE_Generic.Kind.AgeGatePassed }, analytics.ofType<AE_Generic>().Select(g => g.kind));

      // With a date stored, the gate is not built again: the factory would throw, and the stored
      // date is returned at once.
      var again = LegalGatesInitProcess.startConsentAndAgeGate(() => throw new Exception("gate shown again"), analytics);
      Assert.Equal(new DateTime(1998, 12, 31), again.value.get);
    }

    // ---- Consent

    static Future<Unit> gdprGate(Act<GDPRConsentBinding> answer, RecordingAnalytics analytics) {
      // Each call instantiates a new dialog, starts the gate on it, lets answer click, then checks
      // the dialog is hidden and destroyed.
      var binding = UnityEngine.Object.Instantiate(Resources.Load<GDPRConsentBinding>("GDPRConsent"));
      var done = GDPRConsent.startGDPRGate(binding, analytics.some<LORVARELAnalytics>());
      var dialog = binding.gameObject;
      Assert.True(dialog.activeInHierarchy);
      answer(binding);
      Assert.False(dialog.activeSelf);
      Assert.False(dialog); // gone, as the age gate's
      return done;
    }

    /// Whether OGury (a network that needs consent) is set up on the ads' targeting data.
    static bool oguryUp(IConsent consent) {
      // Walks up from the test binaries until it finds the stubs folder, then forces this network
      // on in force-init-networks.
      var root = Directory.GetParent(AppContext.BaseDirectory);
      while (!Directory.Exists(Path.Combine(root.FullName, "stubs"))) root = root.Parent;
      var json = File.ReadAllText(Path.Combine(root.FullName, "stubs/server/data/config/tlpgame.json"))
        .Replace("\"force-init-networks\": []", "\"force-init-networks\": [\"ogury\"]");
      var cfg = new LORVARELConfig(
        Config.parseJson(json).rightValue.get, F.none<DeviceGeocodingResult>(), F.none<ServerIPGeocodingResult>(),
        new FallbackAdsCfg(() => F.none<ShowInterstitialFn>(), () => F.none<BannerShowHideFns>()), TimingNoOp.instance
      );
      var targeting = new AdTargetingData(F.none<Gender>(), F.none<Age>(), consent.adTargetingDataCollectionAllowed.value);
      // Creating the network succeeds only when the targeting data built from the consent allows
      // it, so isSome reports whether it is set up.
      return OGuryAdNet.factory.create(new AdNetworkProvider.FactoryInitDependencies(
        cfg, new RecordingAnalytics(), targeting, NeverDisposeDisposableTracker.instance, null, null
      ), TimingNoOp.instance).isSome;
    }

    [Fact]
    public void gdprCountryAsksThroughTheGateAndTheChoiceReachesTheAds() {
      // A US geocode gives global consent with ad targeting unrestricted, and no gate is involved.
      var elsewhere = DataCollectionConsent.canConsent(new GeocodeResult("us").some());
      Assert.True(elsewhere.asGlobal.isSome);
      Assert.Equal(ThingRestriction.Unrestricted, elsewhere.adTargetingDataCollectionAllowed.value);

      // A German geocode needs GDPR consent; rejecting restricts ad targeting by user and turns
      // analytics off.
      var consent = DataCollectionConsent.canConsent(new GeocodeResult("de").some());
      Assert.True(consent.asGDPR.isSome);
      Assert.True(gdprGate(b => click(b, "reject"), analytics).isCompleted);
      Assert.Equal(ThingRestriction.RestrictedByUser, consent.adTargetingDataCollectionAllowed.value);
      Assert.False(consent.analyticsDataCollectionAllowed.value);
      Assert.False(oguryUp(consent));

      // Accepting everything on a later gate changes the same consent object's values, so the
      // consent reads the stored choice live.
      gdprGate(b => click(b, "acceptAll"), analytics);
      Assert.Equal(ThingRestriction.Unrestricted, consent.adTargetingDataCollectionAllowed.value);
      Assert.True(consent.analyticsDataCollectionAllowed.value);
      Assert.True(oguryUp(consent));
    }

    // ---- Android permissions

    /// The device: its activity runs UI work at once, builds dialogs, and its package manager lists the app's
    /// requested permissions with their protection levels.
    static void device(params (string permission, int level)[] requested) {
      // One activity object serves as both the current activity and the application context.
      var activity = new AndroidJavaObject(ACTIVITY);
      AndroidDevice.answer("com.unity3d.player.UnityPlayer", "currentActivity", activity);
      AndroidDevice.answer(ACTIVITY, "getApplicationContext", activity);
      AndroidDevice.answer(ACTIVITY, "getPackageManager", new AndroidJavaObject(PM));
      // These builder methods return the builder itself (c.target), so chained dialog calls keep
      // working.
      foreach (var m in new[] { "setTitle", "setMessage", "setPositiveButton", "setOnDismissListener" })
        AndroidDevice.answer(BUILDER, m, c => c.target);
      AndroidDevice.answer(PM, "getPackageInfo", new AndroidJavaObject("android.content.pm.PackageInfo"));
      AndroidDevice.answer("android.content.pm.PackageInfo", "requestedPermissions", requested.Select(r => r.permission).ToArray());
      // Each PermissionInfo created is remembered with its permission's level, so protectionLevel
      // can answer per object.
      var infos = new Dictionary<AndroidJavaObject, int>();
      AndroidDevice.answer(PM, "getPermissionInfo", c => {
        var info = new AndroidJavaObject("android.content.pm.PermissionInfo");
        infos[info] = requested.First(r => r.permission == (string) c.args[0]).level;
        return info;
      });
      AndroidDevice.answer("android.content.pm.PermissionInfo", "protectionLevel", c => infos[c.target]);
    }

    /// <summary>
    /// Returns the first argument of every call made to the given builder method, in call order.
    /// </summary>
    static string[] dialog(string member) => AndroidDevice.callsTo(BUILDER, member).Select(c => (string) c.args[0]).ToArray();

    /// The player dismisses the dialog that is shown.
    static void dismiss() {
      ((AndroidJavaProxy) AndroidDevice.callsTo(BUILDER, "setOnDismissListener").Last().args[0])
        .Invoke("onDismiss", new object[] { null });
      EngineHost.frame(0.02f);
    }

    /// <summary>
    /// The permissions whose requests are waiting for an answer.
    /// </summary>
    static string[] pending => Permission.pending.Select(p => p.Key).ToArray();

    [Fact]
    public void asksForTheDangerousPermissionsNotGrantedAfterExplainingThem() {
      // INTERNET has level 0 and is not asked for; PHONE is already granted, so only FINE and
      // COARSE remain.
      device(("android.permission.INTERNET", 0), (FINE, 1), (COARSE, 1), (PHONE, 1));
      Permission.granted.Add(PHONE);
      var settings = AndroidPermissionAskerSettings.loadFromResource().rightValue.get;

      var asked = AndroidPermissionAsker.instance.askForDangerousPermissions("com.beltelor.lorvarel.example", settings);
      Assert.Equal(new[] { "Permissions" }, dialog("setTitle"));
      Assert.Equal(
        new[] { "The game asks for:", "Location: to show what is available in your country.", "You can change this in the settings." },
        dialog("setMessage").Single().Split('\n').Select(l => l.Trim()).Where(l => l.Length != 0)
      );
      // Nothing is requested while the explanation is on screen; the requests start only after it
      // is dismissed.
      Assert.Empty(pending);
      dismiss();
      Assert.Equal(new[] { FINE, COARSE }, pending);
      Assert.False(asked.isCompleted);
      // Granting all pending requests completes the future, and COARSE then checks as granted.
      Permission.answerAll(true);
      Assert.True(asked.isCompleted);
      Assert.True(AndroidPermissionAsker.instance.checkForPermission(COARSE));
    }

    // ---- Geocoding

    static void phone(string sim, string network, int phoneType = 1, string location = null) {
      device();
      AndroidDevice.answer(ACTIVITY, "getSystemService", new AndroidJavaObject(TELEPHONY));
      AndroidDevice.answer(TELEPHONY, "getSimCountryIso", sim);
      AndroidDevice.answer(TELEPHONY, "getNetworkCountryIso", network);
      AndroidDevice.answer(TELEPHONY, "getPhoneType", phoneType);
      AndroidDevice.answer("com.beltelor.tlplib.LORVARELBridge", "countryCodeFromLastKnownLocation", location);
    }

    static Option<string> country(ITLPGeocoder geocoder) => geocoder.geocode().value.get.map(r => r.result.countryCode);

    [Fact]
    public void geocoderAnswersTheDebugOverrideElseTheDevicesCountry() {
      phone("DE", "at");
      // "DE" from the SIM wins over the network's "at" and is returned in lower case.
      var geocoder = new LORVARELGeocoderAndroid(); // LORVARELGeocoder.instance keeps the device of its first use
      Assert.Equal("de".some(), country(geocoder));

      // With the console shown, its "br" command overrides the country, and "reset" returns to the
      // device's country.
      DConsole.instance.show();
      DConsole.instance.run("ITLPGeocoderExts", "br");
      Assert.Equal("br".some(), country(geocoder));
      DConsole.instance.run("ITLPGeocoderExts", "reset");
      Assert.Equal("de".some(), country(geocoder));
    }

    [Fact]
    public void geocoderFallsBackFromSimToNetworkToLastKnownLocation() {
      // An empty SIM country falls back to the network's "AT", lowercased to "at".
      phone("", "AT", location: "FR");
      Assert.Equal("at".some(), country(new LORVARELGeocoderAndroid()));
      // With phone type 2 the network country is skipped and the last known location "FR" is used,
      // keeping its case; with no sources the result is None.
      phone(null, "AT", phoneType: 2, location: "FR");
      Assert.Equal("FR".some(), country(new LORVARELGeocoderAndroid()));
      phone(null, null);
      Assert.Equal(F.none<string>(), country(new LORVARELGeocoderAndroid()));
    }

    // ---- Rules

    [Fact]
    public void consentAgeDependsOnTheCountryAndTheAgeGiven() {
      // Reports whether ad targeting is restricted by age for a given country and age.
      bool byAge(string country, uint age) => DataCollectionConsent
        .ageDependant(new GeocodeResult(country).some(), new Age(age).some())
        .adTargetingDataCollectionAllowed.value == ThingRestriction.RestrictedByAge;
      // The pairs show per-country age limits: gb allows 13 and EE does not, at allows 14 and fr
      // does not, gr allows 15 and de does not, and hr allows 16; a country code in upper case is
      // accepted.
      Assert.Equal(new[] { false, true, false, true, false, true, false }, new[] {
        byAge("gb", 13), byAge("EE", 13), byAge("at", 14), byAge("fr", 14), byAge("gr", 15), byAge("de", 15), byAge("hr", 16)
      });

      // An unknown age is restricted; setting age 16 later lifts the age restriction on the same
      // object.
      var unknownAge = DataCollectionConsent.ageDependant(new GeocodeResult("it").some(), F.none<Age>());
      Assert.Equal(ThingRestriction.RestrictedByAge, unknownAge.adTargetingDataCollectionAllowed.value);
      unknownAge.setAge(new Age(16));
      Assert.NotEqual(ThingRestriction.RestrictedByAge, unknownAge.adTargetingDataCollectionAllowed.value);

      // In the US a 12-year-old cannot consent yet ad targeting stays unrestricted; setting age 13
      // enables consent.
      var child = DataCollectionConsent.ageDependant(new GeocodeResult("us").some(), new Age(12).some());
      Assert.False(child.asGlobal.get.canConsent);
      Assert.Equal(ThingRestriction.Unrestricted, child.adTargetingDataCollectionAllowed.value);
      child.setAge(new Age(13));
      Assert.True(child.asGlobal.get.canConsent);

      Assert.True(DataCollectionConsent.canConsent(new GeocodeResult("fr").some()).asGDPR.get.canConsent);
      // With no geocode result, consent is handled as GDPR.
      Assert.True(DataCollectionConsent.canConsent(F.none<GeocodeResult>()).asGDPR.isSome);
    }

    [Fact]
    public void gdprGateAcceptsTheCheckedItemsAndStartsFromTheStoredChoice() {
      // Rejecting once records an answer, so this consent no longer needs GDPR consent.
      var consent = DataCollectionConsent.canConsent(new GeocodeResult("nl").some()).asGDPR.get;
      gdprGate(b => click(b, "reject"), analytics);
      Assert.False(consent.needsGDPRConsent);

      // Accept-checked starts inactive; checking analytics and toggling ad targeting twice leaves
      // only analytics on, which accept-checked then accepts.
      gdprGate(b => {
        Assert.True(get<GameObject>(b, "acceptCheckedInactive").activeSelf);
        click(b, "analyticsCheckBox");
        click(b, "adTargetingCheckBox");
        click(b, "adTargetingCheckBox");
        Assert.True(get<GameObject>(b, "acceptCheckedActive").activeSelf);
        Assert.True(get<GameObject>(b, "adTargetingCheckBoxInactive").activeSelf);
        click(b, "acceptChecked");
      }, analytics);
      Assert.True(consent.analyticsDataCollectionAllowed.value);
      Assert.Equal(ThingRestriction.RestrictedByUser, consent.adTargetingDataCollectionAllowed.value);

      // The next gate opens with the stored choice checked; opening the privacy policy records the
      // link, and accepting keeps analytics on.
      gdprGate(b => {
        Assert.True(get<GameObject>(b, "analyticsCheckBoxActive").activeSelf);
        Assert.False(get<GameObject>(b, "adTargetingCheckBoxActive").activeSelf);
        click(b, "privacyPolicy");
        click(b, "acceptChecked");
      }, analytics);
      Assert.Equal(ConsentAndAgeGate.PRIVACY_POLICY_LINK, Application.openedURLs.Last());
      Assert.True(consent.analyticsDataCollectionAllowed.value);
      // Each gate logs GDPRConsentOpened and ConsentPassed, with GDPRConsentedToAnalytics between
      // them only when analytics was accepted.
      Assert.Equal(new[] {
        AE_Generic.Kind.GDPRConsentOpened, AE_Generic.Kind.ConsentPassed,
        AE_Generic.Kind.GDPRConsentOpened, AE_Generic.Kind.GDPRConsentedToAnalytics, AE_Generic.Kind.ConsentPassed,
        AE_Generic.Kind.GDPRConsentOpened, AE_Generic.Kind.GDPRConsentedToAnalytics, AE_Generic.Kind.ConsentPassed
      }, analytics.ofType<AE_Generic>().Select(g => g.kind));
    }

    [Fact]
    public void permissionsExplainedThroughWhatImpliesThemUnexplainedOnesAskedAtOnceSubscriptionsTheirOwnWay() {
      const string CAMERA = "android.permission.CAMERA";
      // FINE is already granted; COARSE has protection level 0x1001 and CAMERA level 1.
      device((FINE, 1), (COARSE, 0x1001), (CAMERA, 1));
      Permission.granted.Add(FINE);
      var settings = AndroidPermissionAskerSettings.loadFromResource().rightValue.get;
      var asker = AndroidPermissionAsker.instance;

      var asked = asker.askForDangerousPermissions("com.beltelor.lorvarel.example", settings);
      // The location explanation still appears, and after dismissal COARSE and CAMERA are
      // requested.
      Assert.Contains("Location: to show what is available in your country.", dialog("setMessage").Single());
      dismiss();
      Assert.Equal(new[] { COARSE, CAMERA }, pending);
      // Denying with don't-ask-again still completes the future, and CAMERA stays ungranted.
      Permission.answerAll(false, dontAskAgain: true);
      Assert.True(asked.isCompleted);
      Assert.False(asker.checkForPermission(CAMERA));

      Permission.granted.Add(COARSE);
      AndroidDevice.calls.Clear();
      // With COARSE granted, no dialog is built and only CAMERA is requested straight away.
      asked = asker.askForDangerousPermissions("com.beltelor.lorvarel.example", settings);
      Assert.Empty(dialog("setTitle"));
      Assert.Equal(new[] { CAMERA }, pending);
      Permission.answerAll(true);
      Assert.True(asked.isCompleted);
      // Once everything is granted, a further request completes at once.
      Assert.True(asker.askForDangerousPermissions("com.beltelor.lorvarel.example", settings).isCompleted);

      // The subscription request shows its own "Subscription" dialog and asks for GET_ACCOUNTS
      // after dismissal; once granted, asking again completes with nothing pending.
      var subscription = asker.askForSubscriptionPermission(settings.subscriptionsPermissionExplanation);
      Assert.Equal(new[] { "Subscription" }, dialog("setTitle"));
      dismiss();
      Assert.Equal(new[] { ACCOUNTS }, pending);
      Permission.answerAll(true);
      Assert.True(subscription.isCompleted);
      Assert.True(asker.askForSubscriptionPermission(settings.subscriptionsPermissionExplanation).isCompleted);
      Assert.Empty(pending);
    }
  }
}
