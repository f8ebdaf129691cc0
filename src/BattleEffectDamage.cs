/*
 * Sets up a floating damage number. Init sets an optional start delay and scales the point
 * displays; Update keeps the lateral tween object hidden until that delay runs out. SetDamageValue
 * fills the numbers, randomizes the end points of the lateral, vertical, depth and scale tweens,
 * and gives all of them one shared duration. It also sizes the critical background to the digit
 * count and toggles the killer marker.
 */
using UnityEngine;

public class BattleEffectDamage : GMonoBehaviour {
	const	float		DURATION_MIN		= 1.3f;
	const	float		DURATION_MAX		= 1.8f;

	const	float		LATERAL_X_MIN		= 150.0f;
	const	float		LATERAL_X_MAX		= 400.0f;

	const	float		LATERAL_Z_MIN		= 10.0f;
	const	float		LATERAL_Z_MAX		= 100.0f;

	const	float		VERTICAL_MIN		= 300.0f;
	const	float		VERTICAL_MAX		= 550.0f;

	const	float		SCALE_MODIFIER_MIN	= 1.0f;
	/// <summary>
	/// Min and max are equal, so the scale tween factor is exactly the killer-based scale and its
	/// random term has no effect.
	/// </summary>
	const	float		SCALE_MODIFIER_MAX	= 1.0f;

	const	float		KILLER_SCALE_RATE		= 0.5f;
	const	float		KILLER_SCALE_RATE_MAX	= 2.0f;

	/// <summary>
	/// Each digit pushes the background edges outward by 0.04: a 3-digit number puts the left edge
	/// at -0.268 and the right edge at 0.284.
	/// </summary>
	const	float		BG_LEFT_BASE			= -0.148f;
	const	float		BG_LEFT_INC				= 0.04f;

	const	float		BG_RIGHT_BASE			= 0.164f;
	const	float		BG_RIGHT_INC			= 0.04f;

	public TweenPosition	m_lateral;
	public TweenPosition	m_depth;
	public TweenPosition	m_vertical;
	public TweenScale		m_scaler;
	public TweenScale		m_bg;

	public GameObject		m_bg_left;
	public GameObject		m_bg_right;

	public GameObject		m_killer;

	public BattleEffectPoints	m_physics_point;
	public BattleEffectPoints	m_element_points;

	private float					m_wait_second;

	/// <summary>
	/// Travel multipliers for vertical (scalev) and lateral (scaleh) motion; they stay 1 unless
	/// Init gets a scale below 1.
	/// </summary>
	float				scalev = 1;
	float				scaleh = 1;

	/// <summary>
	/// Indexed by (int)attackElementType, so the order must match the element enum values.
	/// </summary>
	Color[]			m_element_colors	= {
		Color.white,													// TYPE_NONE
		Color.white,													// TYPE_NORMAL
		new Color( 212.0f / 255.0f, 43.0f / 255.0f, 43.0f / 255.0f ),	// TYPE_FIRE
		new Color( 44.0f / 255.0f, 122.0f / 255.0f, 218.0f / 255.0f ),	// TYPE_WATER
		new Color( 50.0f / 255.0f, 198.0f / 255.0f, 50.0f / 255.0f ),	// TYPE_EARTH
		new Color( 202.0f / 255.0f, 202.0f / 255.0f, 29.0f / 255.0f ),		// TYPE_THUNDER
		new Color( 37.0f / 255.0f, 20.0f / 255.0f, 17.0f / 255.0f )		// TYPE_DARK
	};

	/// <summary>
	/// Scaling multiplies the current localScale, so calling Init twice on one instance compounds
	/// the scale.
	/// </summary>
	public void Init( float _wait_second, int _tween_group, BattleEffectPoints.eType _type, float _scale=1f ) {
		m_wait_second = _wait_second;
		if( m_wait_second > 0f && m_lateral != null ) {
			m_lateral.gameObject.SetActive( false );
		}
		if( m_physics_point != null ) {
			m_physics_point.Init( _type	);
			m_physics_point.transform.localScale *= _scale;
		}
		if( m_element_points != null ) {
			m_element_points.Init( _type );
			m_element_points.transform.localScale *= _scale;
		}
		// A scale below 1 halves the vertical rise and scales lateral travel: with 0.6 the rise
		// becomes 150 to 275 and the lateral travel 90 to 240.
		if( _scale < 1f ) {
			scalev = 0.5f;
			scaleh = _scale;
		}
	}

	void Update() {
		if( m_lateral == null ) return;
		// The lateral object is shown again as soon as the wait reaches zero, including when it
		// was hidden with no wait pending.
		if( m_lateral.gameObject.activeSelf == false ) {
			if( m_wait_second > 0f ) {
				m_wait_second -= Time.deltaTime;
			}
			if( m_wait_second <= 0f ) {
				m_lateral.gameObject.SetActive( true );
			}
		}
	}

	public void SetDamageValue( int _value ) {
		if( m_physics_point ) {
			m_physics_point.Value = _value;
			m_physics_point.SetupValue();
		}
	}

	/// <summary>
	/// Element damage is shown only for elements above NONE with a positive element part.
	/// The displayed number is physics plus element, each truncated to int.
	/// </summary>
	public void SetDamageValue( UnitBase.DamageInfo _damage_info, float _max_hp, UnitBase.eMoveDirection _dir ) {
		if( m_physics_point ) {
			m_physics_point.Value = (int)_damage_info.damage_hp_detail.physics + (int)_damage_info.damage_hp_detail.element;
			m_physics_point.SetupValue();
		}

		if( m_element_points != null && _damage_info.attackElementType > UnitBase.eUnitElementType.NONE && _damage_info.damage_hp_detail.element > 0.0f ) {
			m_element_points.gameObject.SetActive( true );
			// 属性カラーをセット.
			m_element_points.SetColor( m_element_colors[(int)_damage_info.attackElementType] );
			m_element_points.Value = (int)_damage_info.damage_hp_detail.physics + (int)_damage_info.damage_hp_detail.element;
			m_element_points.SetupValue();
		}
		else if( m_element_points != null ) {
			// A positive element type with negative element damage matches neither branch, so the
			// object keeps its current active state.
			if( _damage_info.attackElementType <= UnitBase.eUnitElementType.NONE || _damage_info.damage_hp_detail.element == 0.0f ) {
				m_element_points.gameObject.SetActive( false );
			}
		}

		float		scale	= 1.0f;
		if( _damage_info.ability_coef > 1.0f ) {
			float		killer	= 1.0f + ( _damage_info.ability_coef - 1.0f ) * KILLER_SCALE_RATE;
			killer		= Mathf.Min( killer, KILLER_SCALE_RATE_MAX );
			// The lerp factor grows with the coefficient up to 3, where killer reaches its cap of 2.
			// Example: coef 2 gives killer 1.5 and a scale of 1 + 0.5 * 2/3 = 1.33.
			scale	= Mathf.Lerp( 1.0f, killer, Mathf.Min( _damage_info.ability_coef, 3.0f ) / 3.0f );
		}

		// Depth targets are measured from the negated local y, ending 10 to 100 units below it.
		float		ypos	= -transformex.localPosition.y;

		// ----------------------------------------------------------------
		// 横方向.

		float		dir	= 0.0f;
		if( null != _damage_info.main_attacker ) {
			// An attacker moving RIGHT sends the number to negative x; _dir is used only when
			// there is no main attacker.
			dir = ( _damage_info.main_attacker.moveDirection == UnitBase.eMoveDirection.RIGHT ) ? -1.0f : 1.0f;
		}
		else {
			dir = ( _dir == UnitBase.eMoveDirection.RIGHT ) ? -1.0f : 1.0f;
		}
		// rnd.y drives both rise height and duration, so higher arcs last longer; rnd.z drives
		// both depth and scale.
		Vector3		rnd		= new Vector3( UnityEngine.Random.Range( 0.0f, 1.0f ), UnityEngine.Random.Range( 0.0f, 1.0f ), UnityEngine.Random.Range( 0.0f, 1.0f ) );
		m_vertical.to.y	= Mathf.Lerp( VERTICAL_MIN, VERTICAL_MAX, rnd.y ) * scalev;
		m_lateral.to.x	= dir * Mathf.Lerp( LATERAL_X_MIN, LATERAL_X_MAX, rnd.x ) * scaleh;
		m_depth.to.y	= Mathf.Lerp( ypos -LATERAL_Z_MIN, ypos - LATERAL_Z_MAX, rnd.z );

		float		duration	= Mathf.Lerp( DURATION_MIN, DURATION_MAX, rnd.y );
		// Multiplies the existing target, so repeated calls on one instance keep growing it.
		m_scaler.to				*= Mathf.Lerp( SCALE_MODIFIER_MIN * scale, SCALE_MODIFIER_MAX * scale, rnd.z );

		// 全部タイミングは同じ.
		m_vertical.duration	= duration;
		m_depth.duration	= duration;
		m_lateral.duration	= duration;
		m_scaler.duration	= duration;

		if( m_bg != null ) {
			m_bg.duration		= duration;
			// クリティカルかどうか.
			m_bg.gameObject.SetActive( _damage_info.is_crytical );

			// クリティカルは数値によって、背景画像のサイズを変える.
			int		length_old	= ( "" + ( (int)_damage_info.damage_hp_detail.physics + (int)_damage_info.damage_hp_detail.element ) ).Length;
			Vector3		pos_l		= m_bg_left.transform.localPosition;
			pos_l.x				= BG_LEFT_BASE - ( length_old * BG_LEFT_INC );
			m_bg_left.transform.localPosition = pos_l;

			Vector3		pos_r		= m_bg_right.transform.localPosition;
			pos_r.x				= BG_RIGHT_BASE + ( length_old * BG_RIGHT_INC );
			m_bg_right.transform.localPosition = pos_r;
		}

		if( m_killer != null ) {
			m_killer.SetActive( _damage_info.is_killer );
		}
	}

	public void DestroySelf() {
		Destroy( gameObject );
	}
}
