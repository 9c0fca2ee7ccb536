/*
 * Derives from one name the editor-side locations of a generated asset and its per-ad directory,
 * and the matching runtime Resources paths.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Filesystem;

namespace com.beltelor.LORVARELGame.FallbackAds {
  public class FallbackAdPaths {
    public readonly PathStr runtimeResourcesAssetPath;
    public readonly PathStr editorResourcesAssetPath;
    public readonly PathStr editorResourcesAdsDirectory;

    readonly PathStr runtimeResourcesAdsDirectory;

    public FallbackAdPaths(string name) {
      // Editor paths sit under the generated resources directory and carry the .asset extension;
      // runtime paths are the bare names, as Resources.Load takes them.
      editorResourcesAssetPath = BuildPaths.GENERATED_RESOURCES_DIR / PathStr.a($"{name}.asset");
      editorResourcesAdsDirectory = BuildPaths.GENERATED_RESOURCES_DIR / name;
      runtimeResourcesAdsDirectory = PathStr.a(name);
      runtimeResourcesAssetPath = runtimeResourcesAdsDirectory;
    }

    public PathStr adEditorPath(string androidSku) =>
      editorResourcesAdsDirectory / $"{androidSku}.asset";

    public PathStr adRuntimePath(string androidSku) =>
      runtimeResourcesAdsDirectory / androidSku;
  }
}
