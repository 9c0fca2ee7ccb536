/*
 * A Unity asset that groups the three permission-dialog inputs: the explanations list, the
 * subscription-permission explanation and the implied-permission table. At runtime
 * loadFromResource reads it from Resources under RESOURCE_PATH. BUILD_PATH places the asset file
 * under the generated resources directory, so the two paths must keep the same base name.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.LORVARELGame.Android {
  [CreateAssetMenu(menuName = "Build/Android/Permission Asker Settings")]
  public class AndroidPermissionAskerSettings : ScriptableObject {
    public static readonly PathStr RESOURCE_PATH = PathStr.a($"Android Permission Asker Settings");
    /// <summary>
    /// Files on disk carry the ".asset" extension, while Resources.Load takes the path without it.
    /// That is why only this path appends the extension.
    /// </summary>
    public static readonly PathStr BUILD_PATH = BuildPaths.GENERATED_RESOURCES_DIR / PathStr.a((string) RESOURCE_PATH + ".asset");

    /// <summary>
    /// Resources.Load returns null when no asset of this type exists at the path. opt turns that
    /// into None, and toRight turns None into an error value instead of a null settings object.
    /// </summary>
    public static Either<ErrorMsg, AndroidPermissionAskerSettings> loadFromResource() => 
      opt(Resources.Load<AndroidPermissionAskerSettings>((string) RESOURCE_PATH))
       .toRight(new ErrorMsg($"Can't load {nameof(AndroidPermissionAskerSettings)} from resource '{RESOURCE_PATH}'!"));

#pragma warning disable 649 // Field is never assigned
#pragma warning disable 169 // Field is never used
    [SerializeField, NotNull] AndroidPermissionAskerExplanations _explanations;
    [SerializeField, NotNull] AndroidSubscriptionsPermissionAskerExplanation _subscriptionsPermissionExplanation;
    [SerializeField, NotNull] AndroidImpliedPermissions _impliedPermissions;
#pragma warning restore 649
#pragma warning restore 169

    public AndroidPermissionAskerExplanations explanations => _explanations;
    public AndroidSubscriptionsPermissionAskerExplanation subscriptionsPermissionExplanation => _subscriptionsPermissionExplanation;
    public AndroidImpliedPermissions impliedPermissions => _impliedPermissions;
  }
}
