/*
 * Opens popup prefabs under a camera object, naming each root with panelNameFormat, and closes a
 * popup by destroying the object it is given.
 */
using UnityEngine;

public class FakeScene : GMonoBehaviour {
	private GameObject popCamera;
	private string  panelNameFormat = "Panel({0}){1}";

	void Awake() {

		// Expects a Camera on this same object; that camera's GameObject becomes the parent of
		// every popup.
		popCamera = transform.GetComponent<Camera> ().gameObject;
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public GameObject OpenPopup( string popupName = null, bool _all_close = false )
	{
		if( _all_close ){ ClosePopupAll(); }

		GameObject		newRoot;
		// For popupName Foo this gives the prefab path Popup/Foo and the object name Panel(0)Foo.
		newRoot = GL3UIUtility.LoadPrefab( "Popup/" + popupName, popCamera.transform, string.Format( panelNameFormat, 0,popupName) );
		newRoot.transform.localScale		= Vector3.one;
		newRoot.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );

		return newRoot;
	}

	//ポップアップを破棄
	public void ClosePopup( GameObject _popup = null ){
		
		DestroyObject (_popup);
	}

	public void ClosePopupAll(){
	}
}
