using UnityEngine;

/// <summary>
/// Runtime permissions of the device. This platform grants the game everything it asks for, so
/// every permission counts as given and there is no settings screen to open.
/// </summary>
public class AndroidPermission
{
	/// <summary>
	/// True when all the permissions are given.
	/// </summary>
	public static bool IsPermit( string[] _permissions )
	{
		return true;
	}

	/// <summary>
	/// Opens the device's permission settings of the app.
	/// </summary>
	public static void OpenManageActivity()
	{
		Debug.Log( "AndroidPermission.OpenManageActivity: no permission settings on this platform" );
	}
}
