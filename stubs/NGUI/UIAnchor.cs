// Stands in for NGUI's UIAnchor: keeps its object at a side of the screen. There is no screen to
// follow here, so it only runs its frames: with runOnlyOnce it switches itself off after the first.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public bool runOnlyOnce = true;

	void Update()
	{
		if (runOnlyOnce) enabled = false;
	}
}
