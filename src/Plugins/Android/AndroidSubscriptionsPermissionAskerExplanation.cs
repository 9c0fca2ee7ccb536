/*
 * A Unity asset with one permission and the title, OK button text and body text of the dialog
 * about that permission. It only exposes these serialized values through read-only properties.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Android {
  [CreateAssetMenu(menuName = "Build/Android/Subscriptions Permission Asker Explanations")]
  public class AndroidSubscriptionsPermissionAskerExplanation : ScriptableObject {
#pragma warning disable 649 // Field is never assigned
#pragma warning disable 169 // Field is never used
    [SerializeField, NotNull] AndroidPermission _permission;
    [SerializeField, NotNull] string _dialogTitle;
    [SerializeField, NotNull] string _dialogOkButtonText;
    [SerializeField, NotNull, TextArea(5, 10)] string _dialogContent;
#pragma warning restore 649
#pragma warning restore 169

    public AndroidPermission permission => _permission;
    public string dialogTitle => _dialogTitle;
    public string dialogOkButtonText => _dialogOkButtonText;
    public string dialogContent => _dialogContent;
  }
}
