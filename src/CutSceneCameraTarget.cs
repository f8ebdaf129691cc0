/*
 * Computes a world-space box around a set of transforms, each padded by a radius, for a cut-scene
 * camera to frame. With no targets, the box is the object's own position with zero size.
 */
using UnityEngine;

public class CutSceneCameraTarget : MonoBehaviour {

	[System.Serializable]
	public class CameraTarget
	{
		public Transform target;
		public float radius = 1f;
		public Vector2 offset = Vector2.zero;
	}

	[SerializeField] CameraTarget[] cameraTargets;

	Transform m_trans;
	Transform Trans{
		get{
			if(m_trans==null){
				m_trans = transform;
			}
			return m_trans;
		}
	}

	public Bounds GetTargetBounds()
	{
		var bounds = new Bounds(Trans.position, Vector3.zero);
		for(int i = 0, l = cameraTargets.Length; i < l; ++i)
		{
			var camTarget = cameraTargets[i];

			if (i == 0) {
				bounds.center = camTarget.target.position;
			}

			var lossyScale = Mathf.Max(camTarget.target.lossyScale.x, camTarget.target.lossyScale.y);
			// A radius of 1 on a transform with lossy scale 1.5 gives a cube 3 units wide around
			// the offset point.
			var targetSize = 2f * camTarget.radius * lossyScale;

			var offset = camTarget.target.TransformPoint(camTarget.offset);
			var tBounds = new Bounds(offset, Vector3.one * targetSize);
			bounds.Encapsulate(tBounds);
		}
		return bounds;
	}
}
