using UnityEngine;
using UnityEngine.SceneManagement;

public class DummySceneStarter : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Any scene holding this component immediately switches to SplashScene.
		SceneManager.LoadScene("SplashScene");
	}
}
