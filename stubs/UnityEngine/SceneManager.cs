// Stands in for UnityEngine.SceneManagement.SceneManager: scenes are builders registered by number
// (Engine.RegisterScene); a load happens at the end of the current frame.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(int sceneBuildIndex) { Engine.pendingScene = sceneBuildIndex; }
	}
}
