/*
 * Drives an on-screen cannon aim indicator. It appears only while the battle camera reports it is
 * draggable, sits at a screen point converted to world space, mirrors by direction, and swaps
 * between an activated indicator and deactivated ones. While a tutorial controller is active,
 * vertical movement is locked and some indicators stay hidden. Visible icons pulse their alpha
 * every frame.
 */
using UnityEngine;

/// <summary>
/// 大砲コントローラ
/// </summary>
public class CannonControl : BattleBehaviour {
	public UnityEngine.GameObject InstructionObj;
	
	/// <summary>
	/// Starts true, so the first Update that finds the camera draggable turns the whole indicator
	/// on.
	/// </summary>
	bool m_hidden = true;
	

	const string PREFAB_PATH = "Ui/Tutorial/Prefab/TutorialInstruction";

	Vector3 m_scaleInverse = new Vector3(-1, 1, 1);
	public Camera m_camera;
	public Transform m_direction;
	public UISprite[] m_icons;
	public UISprite[] m_offIcons;
	bool m_on;
	public GameObject activated;
	public GameObject deactivatedRight;
	public GameObject deactivatedLeft;
	public GameObject overall;
	float alpha;

	float stopY;

	void Awake() {
		Off();
	}

	void Update() {
		
		bool isNeedActive = battleCamera.IsDraggable();
		if(m_hidden && isNeedActive){
			m_hidden = false;
			overall.SetActive(true);
		}else if(!m_hidden && !isNeedActive){
			m_hidden = true;
			overall.SetActive(false);
		}

		if(m_hidden)return;

		alpha += Time.deltaTime;
		if (m_on) {
			for (int i = 0, max = m_icons.Length; i < max; i++) {
				if (m_icons[i].gameObject.activeSelf) {
					// Alpha moves between 0.1 and 0.6. Subtracting the index offsets each icon's
					// phase, so the pulse ripples across the icons at twice the speed of the
					// off-state pulse.
					m_icons[i].alpha = 0.6f - (Mathf.Cos(alpha * 10 - i) * 0.5f + 0.5f) * 0.5f;
				}
			}
		} else {
			for (int i = 0, max = m_offIcons.Length; i < max; i++) {
				if (m_offIcons[i].gameObject.activeSelf) {
					m_offIcons[i].alpha = 0.6f - (Mathf.Cos(alpha * 5) * 0.5f + 0.5f) * 0.5f;
				}
			}
		}
	}

	public void SetPosition(Vector2 p) {

		if (BattleTutorialManager.activeTutorialController!=null) {
			// The first y seen while the tutorial runs is kept and reused, so the indicator only
			// slides horizontally. A stored y of zero counts as not yet set.
			if(stopY==0) stopY = p.y;
			p = new Vector2(p.x, stopY);
			if (InstructionObj == null) {
				InstructionObj = Load(this.deactivatedRight.transform);
				InstructionObj.transform.localRotation = Quaternion.Euler(0,0,135);
				InstructionObj.transform.localPosition = new Vector3(-100,80,0);

			} 
		}
		
		transformex.position = m_camera.ScreenToWorldPoint(p);
		for (int i = 0; i < m_icons.Length; i++) {
			m_icons[i].gameObject.SetActive(true);
		}
	}

	public void SetDirection(float s) {
		if (s < 0) {
			m_direction.localScale = m_scaleInverse;
			if (BattleTutorialManager.activeTutorialController != null && m_on) {
				activated.SetActive(false);
			}
		} else {
			m_direction.localScale = Vector3.one;
			activated.SetActive(m_on);
		}
	}

	public void On() {
		m_on = true;
	
		activated.SetActive(true);
		deactivatedRight.SetActive(false);
		deactivatedLeft.SetActive(false);

		if (BattleTutorialManager.activeTutorialController != null) {
			
			if(m_direction.localScale.x<0){
				activated.SetActive(false);
			}
		}

	}

	public void Off() {
		m_on = false;
		activated.SetActive(false);
		deactivatedRight.SetActive(true);

		// Outside the tutorial both deactivated sides show; during it only the right one does.
		if (BattleTutorialManager.activeTutorialController == null) {
			deactivatedLeft.SetActive(true);
		}
	}

	public GameObject Load(Transform _parent){
		var obj = GL3UIUtility.LoadPrefab(PREFAB_PATH, _parent, null);
		obj.SetActive(false);
		return obj;
	}
}
