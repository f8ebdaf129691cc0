// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects.SepiaTone): a
// camera effect that tints what the camera draws sepia while it is enabled. Nothing is drawn here, so
// it only keeps its enabled state.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class SepiaTone : MonoBehaviour
	{
	}
}
