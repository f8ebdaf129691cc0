/*
 * Shows or hides a cargo object. SetActivate(true) resets it to full scale and plays the baggage
 * clip, while SetActivate(false) restarts a 0.3-second shrink that Update runs before deactivating
 * the object.
 */
using UnityEngine;

public class TownShipBaggage : MonoBehaviour
{
	const float ANIM_TIME = 0.3f;
	Transform m_cache_trans;
	float m_elapse;
	bool m_dist_activate;
	Animator m_animator;

	//-----------------------------------------------------
	void Awake() 
	{
		m_cache_trans = transform;

		m_animator = gameObject.GetComponentInChildren<Animator>();
	}
	//-----------------------------------------------------
	public void SetActivateImmediate(bool activate) 
	{ 
		gameObject.SetActive(activate);
	}
	//-----------------------------------------------------
	public void SetActivate(bool activate) 
	{ 
		gameObject.SetActive(true);

		m_dist_activate = activate;
		if (activate) {
			m_cache_trans.localScale = Vector3.one;
			if( TownManager.instance.isLoaded ) {
				// The arrival sound plays only after the town has loaded.
				SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_PACKAGE_REACHED);
			}
			m_animator.Play("MBuild051_G01_01D_Baggage01");
		} else {
			// Resetting the timer restarts the shrink in Update.
			m_elapse = 0;
		}
	}

	//-----------------------------------------------------
	void Update()
	{
		if (m_elapse < ANIM_TIME) {
			// Time advances by fixedDeltaTime on each Update; at 0.15 elapsed the x and y scale is
			// 0.5, and at 0.3 the object is disabled.
			m_elapse += Time.fixedDeltaTime;

			float t = Mathf.Clamp01(m_elapse / ANIM_TIME);

			Vector3 target = Vector3.one; 
			if (! m_dist_activate) {
				target.x = Mathf.Lerp(1, 0, t);
				target.y = Mathf.Lerp(1, 0, t);
				if (m_elapse >= ANIM_TIME) {
					gameObject.SetActive(false);
				}
			}
			m_cache_trans.localScale = target;
		}
	}
}
