// Stand-in for the Unity engine: SceneManager; the named scene is built by EngineHost.SceneBuilder at the end of the frame.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>At the end of the frame: everything not DontDestroyOnLoad is destroyed and the scene is built.</summary>
		public static void LoadScene(string sceneName)
		{
			EngineHost.RequestScene(sceneName);
		}
	}
}
