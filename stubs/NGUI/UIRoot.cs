// Stands in for NGUI's UIRoot: the top of a user-interface tree, with its virtual screen height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualWidth = 1280;
	public int manualHeight = 720;
}
