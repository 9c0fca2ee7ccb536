/*
 * Lists the device's Google accounts by asking Android's AccountManager, bound to the app context,
 * for accounts of type "com.google". Each Java object is wrapped as an Account, and its name is
 * read from Java on every access.
 */
using System.Collections.Immutable;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.accounts {
  public class Account : Binding {
    public Account(AndroidJavaObject java) : base(java) { }

    public string name => java.Get<string>("name");
  }

  public static class AccountManager {
    public const string GOOGLE_ACCOUNT_TYPE = "com.google";

    /// The Google accounts on the device; none off Android.
    public static ImmutableArray<Account> getGoogleAccounts() {
      if (Application.platform != RuntimePlatform.Android) return ImmutableArray<Account>.Empty;
      var manager = Droid.jc("android.accounts.AccountManager")
        .CallStatic<AndroidJavaObject>("get", AndroidActivity.appContext.java);
      var accounts = manager.Call<AndroidJavaObject[]>("getAccountsByType", GOOGLE_ACCOUNT_TYPE);
      if (accounts == null) return ImmutableArray<Account>.Empty;
      // Capacity equals the array length because MoveToImmutable requires the count to equal the
      // capacity.
      var builder = ImmutableArray.CreateBuilder<Account>(accounts.Length);
      foreach (var a in accounts) builder.Add(new Account(a));
      return builder.MoveToImmutable();
    }
  }
}
