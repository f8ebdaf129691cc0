/*
 * Holds AI script assets and named integer parameters; script is the first asset, or null when the
 * array is empty.
 */
using UnityEngine;

public class AILoader : MonoBehaviour {
	public TextAsset[] scripts;
	
	[System.Serializable]
	public class AIExternalParam {
		public string name;
		public int value;
	}
	public AIExternalParam[] externalParams;

	public TextAsset script { get{ if(scripts.Length>0){ return scripts[0]; }return null; } }
}
