using UnityEngine;

/// <summary>
/// Hands a text, a link and a picture to the device's share sheet. There is no share sheet on
/// this platform, so the request is logged.
/// </summary>
public class Sns : MonoBehaviour
{
	/// <summary>
	/// Shares _text and _url with the picture at _image_path (empty strings for none).
	/// </summary>
	public void Share( string _text, string _url, string _image_path )
	{
		Debug.Log( "Sns.Share text=[" + _text + "] url=[" + _url + "] image=[" + _image_path + "]" );
	}
}
