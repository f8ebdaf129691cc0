// Stands in for the Unity engine: UnityEngine.Keyframe, a point of an AnimationCurve.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}
}
