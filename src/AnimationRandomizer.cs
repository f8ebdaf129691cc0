/*
 * Applies a clamped playback speed to an animator, falling back to the one on this object, and
 * optionally starts a named state on Awake.
 */
using UnityEngine;

public class AnimationRandomizer : MonoBehaviour {

	[SerializeField]
	private
	Animator m_animator;

	[SerializeField]
	private
	string m_animation_state_name;

	[SerializeField]
	private
	float m_speed = 1f;

	void Awake() {
		if (m_animator == null) {
			m_animator = this.GetComponent<Animator> ();
		}

		if (m_animator != null) {
			m_speed = Mathf.Clamp (m_speed, 0.01f, 10.0f);
			m_animator.speed = m_speed;

			if(m_animation_state_name.Length > 0) {
				m_animator.Play (m_animation_state_name);
			}
		}
	}
}
