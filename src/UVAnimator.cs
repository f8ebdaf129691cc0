using UnityEngine;

public class UVAnimator : MonoBehaviour
{
	private Renderer r;
	private MaterialPropertyBlock block;

	int uvID;

	/// <summary>
	/// Tiling in x and y, offset in z and w; the default (1, 1, 0, 0) leaves the texture unchanged.
	/// </summary>
	public Vector4 uv = new Vector4( 1f, 1f, 0f, 0f );
	
	// Use this for initialization
	void Start ()
	{
		r = GetComponent<Renderer>();
		block = new MaterialPropertyBlock();

		uvID = Shader.PropertyToID( "_MainTex_ST" );
	}
	
	// Update is called once per frame
	void Update ()
	{
		r.GetPropertyBlock( block );
		// Clears what was read so only the tiling and offset are set on the renderer.
		block.Clear ();

		block.SetVector( uvID, uv );
		
		r.SetPropertyBlock( block );
	}
}
