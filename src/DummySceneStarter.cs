using UnityEngine;

public class DummySceneStarter : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Any scene holding this component immediately switches to SplashScene.
		UnityEngine.SceneManagement.SceneManager.LoadScene("SplashScene");
	}
}
