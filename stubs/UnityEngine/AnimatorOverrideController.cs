// Stands in for the Unity engine: UnityEngine.AnimatorOverrideController, a controller with clips swapped
// by name; it keeps the swaps.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public AnimationClip this[string name]
		{
			get { AnimationClip c; return m_Clips.TryGetValue(name, out c) ? c : null; }
			set { m_Clips[name] = value; }
		}
	}
}
