// Stands in for the Unity engine: UnityEngine.AnimationCurve, values between keys (linear here).
using System;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					float span = b.time - a.time;
					// Tangents are ignored here, though Unity's curve uses them between keys.
					return span <= 0f ? b.value : Mathf.Lerp(a.value, b.value, (time - a.time) / span);
				}
			return keys[keys.Length - 1].value;
		}
	}
}
