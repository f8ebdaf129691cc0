// Stands in for NGUI's UIDrawCall: the meshes NGUI builds to draw panels. Nothing is drawn here,
// so there are no draw calls to release.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	static public void ReleaseInactive() { }
}
