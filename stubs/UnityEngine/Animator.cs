// Stands in for the Unity engine: UnityEngine.Animator. There are no clips to play: it keeps its parameters
// and the state last played on each layer, whose normalizedTime runs from 0 by speed each frame (a state
// lasts one second and doesn't loop).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		const int Layers = 4;

		readonly int[] m_State = new int[Layers];
		readonly float[] m_Time = new float[Layers];
		readonly float[] m_Weight = { 1f, 0f, 0f, 0f };
		readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
		readonly HashSet<int> m_Triggers = new HashSet<int>();
		RuntimeAnimatorController m_Controller;

		bool m_Stopped;

		public float speed { get; set; } = 1f;
		public AnimatorUpdateMode updateMode { get; set; }
		public int layerCount { get { return m_Controller != null ? Layers : 0; } }
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		public static int StringToHash(string name)
		{
			// FNV-1a; stable for a name, as Unity's hash is.
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name) h = (h ^ c) * 16777619;
				return h;
			}
		}

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
		public void Play(int hash, int layer, float normalizedTime)
		{
			m_Stopped = false;
			int l = layer < 0 ? 0 : Mathf.Min(layer, Layers - 1);
			bool same = m_State[l] == hash;
			m_State[l] = hash;
			if (!float.IsNegativeInfinity(normalizedTime)) m_Time[l] = normalizedTime;
			else if (!same) m_Time[l] = 0f;
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer, 0f); }

		// Layer names come from the controller asset, which can't be had: no layer is found.
		public int GetLayerIndex(string layerName) { return -1; }

		[System.Obsolete("Use StopPlayback instead")]
		public void Stop() { m_Stopped = true; }

		public void SetTime(double time)
		{
			for (int l = 0; l < Layers; l++) m_Time[l] = (float)time;
		}

		public bool HasState(int layerIndex, int stateID) { return m_Controller != null; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			int l = Mathf.Clamp(layerIndex, 0, Layers - 1);
			return new AnimatorStateInfo(m_State[l], m_Time[l]);
		}

		public void SetBool(string name, bool value) { m_Parameters[StringToHash(name)] = value; }
		public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
		public void SetTrigger(string name) { m_Triggers.Add(StringToHash(name)); }
		public void SetTrigger(int id) { m_Triggers.Add(id); }

		public void SetLayerWeight(int layerIndex, float weight) { if (layerIndex >= 0 && layerIndex < Layers) m_Weight[layerIndex] = weight; }

		// Moves the states on by deltaTime seconds, as the engine does each frame.
		public void Update(float deltaTime)
		{
			if (!m_Stopped)
				for (int l = 0; l < Layers; l++) m_Time[l] += deltaTime * speed;
			// Triggers last one frame: nothing consumes them here.
			m_Triggers.Clear();
		}

		internal override bool EngineTicks { get { return true; } }
		internal override void EngineUpdate(float deltaTime) { Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : deltaTime); }
	}
}
