/*
 * Break only logs the break with its game object.
 */
using UnityEngine;

public class EnemyShield : MonoBehaviour {

	public void Break() {
		Debug.Log( "Shield Break " + gameObject );
	}

	private void Awake () {
	}
	
	private void Start () {
	}
	
	private void Update () {
	}
}
