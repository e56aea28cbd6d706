// A stand-in for the game engine's API (UnityEngine.SceneManagement): scenes are the build actions the host
// registers with EngineHost.RegisterScene; loading one destroys every object and runs its action again.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// takes effect at the end of the current frame
		public static void LoadScene(int sceneBuildIndex) => EngineHost.LoadScene(sceneBuildIndex);
	}
}
