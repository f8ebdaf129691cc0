// Stands in for the Unity engine: UnityEngine.SceneManagement.SceneManager. A scene is the set of objects
// that the builder registered with EngineHost.RegisterScene makes; loading one at the end of the frame
// destroys every object but those kept by DontDestroyOnLoad.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() { return new Scene(Engine.s_ActiveSceneHandle); }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.LoadScene(sceneName, EngineHost.s_SceneNames.IndexOf(sceneName), mode, null); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Engine.LoadScene(NameOf(sceneBuildIndex), sceneBuildIndex, mode, null); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.LoadScene(sceneName, EngineHost.s_SceneNames.IndexOf(sceneName), mode, op);
			return op;
		}
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

		static string NameOf(int buildIndex)
		{
			return buildIndex >= 0 && buildIndex < EngineHost.s_SceneNames.Count ? EngineHost.s_SceneNames[buildIndex] : "Scene" + buildIndex;
		}

		internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
			if (handler != null) handler(scene, mode);
		}
	}
}
