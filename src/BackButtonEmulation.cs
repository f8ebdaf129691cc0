/*
 * Makes a clicked object act as the back key by calling CallExecute from OnClick.
 */
using UnityEngine;

public class BackButtonEmulation : MonoBehaviour
{
	private void OnClick()
	{
		BackButtonDispatcher.CallExecute();
	}
}
