/*
 * Draws a ground shadow for a UnitBase. Initialize caches this object and its first child, which
 * holds the shadow sprite, and must come before Run. SetParent binds the unit, picks the
 * animation's Center child or the unit image as target, and sets the base scale from
 * ShadowSettings or the CENTER collider width. Run puts the shadow at the target's X on the ground
 * line, shrinks it as the unit rises and hides the child when the scale leaves (0, base]; Update
 * destroys the shadow once its parent is gone.
 */
using UnityEngine;

public class Shadow : GMonoBehaviour {
	private GameObject m_this_gameObject;
	private GameObject m_shadow_gameObject;
	private Transform m_trs_target;
	private UnitBase m_parent;
	private SpriteRenderer m_sr;
	private float m_scale_base_x = 1f;
	private float m_scale_base_y = 1f;
	private float m_add_x_offset;
	private float m_add_y_offset;
	private bool hidden;

	/*
	 * 更新
	 */
	void Update () {
        // 親オブジェクトが無いときは削除
		if(m_parent == null) {
			// Removes both the GameObject and the component once the parent unit is gone or
			// destroyed.
			Destroy(gameObject);
			Destroy(this);
			return;
		}
	}

	public void SetActive(bool active) {
		if(m_this_gameObject != null) {
			if(m_this_gameObject.activeSelf != active) {
				m_this_gameObject.SetActive(active);
			}
		}
	}

	/*
	 * 実行
	 */
	public void Run() {
        // 親オブジェクトが無いときは非表示のまま
        if(m_parent == null) {
        	// Without a parent, Run deactivates this whole object.
        	gameObject.SetActive( false );
        	return;
        }
	    // 倍率を設定
		float ratio = m_parent.transformex.lossyScale.y;

		Vector2 mpos = (Vector2)m_trs_target.position;
		// 位置情報を取得 background上 + シーンのグラウンド座標へ修正 - シーン下崖の位置も表示用に修正
	    transformex.position = new Vector3( mpos.x + m_add_x_offset, OKUtility.BATTLE_FIELD_Y * ratio + m_parent.unitImage.position.y - m_parent.transformex.position.y + m_add_y_offset, 10f * ratio );

		//y座標の位置に応じて影の大きさ変更
		ratio = (720f - (m_parent.transformex.localPosition.y - OKUtility.BATTLE_FIELD_Y + OKUtility.UNIT_Y_DISTANCE)) / 720f ;

		//影の大きさ取得
		float s = m_scale_base_x * ratio;
		float t = m_scale_base_y * ratio;

		//サイズ以下に成ったら非表示に
		if(s > m_scale_base_x || s <= 0f) {
			if(!hidden) {
				s = m_scale_base_x;
				t = m_scale_base_y;
				if(m_shadow_gameObject.activeSelf) {
					m_shadow_gameObject.SetActive(false);
				}
				hidden = true;
			}
		} else {
			if(hidden) {
				hidden = false;
				if(!m_shadow_gameObject.activeSelf) {
					m_shadow_gameObject.SetActive(true);
				}
			}
		}

		//スケール変更反映
		transformex.localScale = new Vector3(s, t, 1f);
	}

	public void Initialize() {
        m_this_gameObject = gameObject;
		m_shadow_gameObject = transformex.transform.GetChild(0).gameObject;
    }

	public void SetParent( UnitBase _unit ) {
		m_parent = _unit;
		Transform center = m_parent.unitAnimation.transform.FindChild("Center") as Transform;
		m_trs_target = center != null ? center : m_parent.unitImage;

		SpriteRenderer[] srs = transformex.transform.GetComponentsInChildren<SpriteRenderer>(true);
		// The sprite SetColor tints: the first SpriteRenderer under this object, inactive ones
		// included.
		m_sr = srs[0];
		ShadowSettings settings = m_parent.unitAnimation.transform.GetComponent( typeof(ShadowSettings) ) as ShadowSettings;
        if(settings == null) {
	        // Without ShadowSettings, width comes from the CENTER collider in this object's local
	        // space divided by 128, and height matches width.
	        m_scale_base_x = transformex.transform.InverseTransformVector( m_parent.checkedColliders[(int)UnitBase.eCollider.CENTER].bounds.max - m_parent.checkedColliders[(int)UnitBase.eCollider.CENTER].bounds.min ).x / 128;
			m_scale_base_y = m_scale_base_x;
		} else {
	        m_scale_base_x		= settings.GetXScale();
			m_scale_base_y		= settings.GetYScale();
	        m_add_x_offset		= settings.x_offset;
			m_add_y_offset		= settings.y_offset;
        }
	}

	public void SetColor(Color _color) {
		m_sr.color = _color;
	}
}
