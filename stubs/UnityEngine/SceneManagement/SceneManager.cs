// Stands in for the Unity engine: UnityEngine.SceneManagement.SceneManager. A scene is the set of objects
// that the builder registered with EngineHost.RegisterScene makes; loading one at the end of the frame
// destroys every object but those kept by DontDestroyOnLoad.
namespace UnityEngine.SceneManagement
{
	public class SceneManager
	{
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
	}
}
