// Stand-in for Unity's scene management (Scene, SceneManager): one scene is loaded at a time, and loading
// another unloads it. Objects are not tied to scenes here, so a load destroys nothing.
namespace UnityEngine.SceneManagement {
  public struct Scene {
    public readonly int handle;
    public readonly string name;

    internal Scene(int handle, string name) { this.handle = handle; this.name = name; }

    public bool isLoaded => handle != 0 && SceneManager.GetActiveScene().handle == handle;
  }

  public static class SceneManager {
    static int lastHandle = 1;
    static Scene active = new Scene(lastHandle, "Main");

    public static Scene GetActiveScene() => active;
    public static void LoadScene(string sceneName) => active = new Scene(++lastHandle, sceneName);
  }
}
