/*
 * Moves an entry effect in a straight line from its start point to the scene object named
 * "FirePoint" over 0.2 seconds, calls a finish callback, then waits 0.3 seconds more before
 * spawning an end effect and destroying itself. Init must run before the first Update. It
 * reparents the effect, places it at the target (UNIT or ICON), spawns a launch effect, records
 * the start point and turns on m_is_active. Update then drives the motion using m_elapsed_time,
 * and drives the delayed teardown using m_delete_time.
 */
using UnityEngine;

public class BattleCannonEntryEffect : BattleBehaviour {
	public enum eEntryType {
		UNIT,					// ユニット
		ICON					// アイコン
	}

	public delegate void OnFinishMethod();

	public OnFinishMethod m_finish_method;
	const float		EFFECT_TIME			= 0.2f;

	private Transform m_cannon_firepoint = null;
	/// <summary>
	/// The fire point is found by name on first use and cached, so later moves of that object are
	/// still tracked but a replaced object is not.
	/// </summary>
	private Transform cannonFirepoint {
		get {
			if( m_cannon_firepoint == null ) {
				m_cannon_firepoint = GameObject.Find( "FirePoint" ).transform;
			}
			return m_cannon_firepoint;
		}
	}

	private CacheGameObject				m_battle_effects		= new CacheGameObject( "BattleEffects", FindType.WithTag );
	private CacheGameObject				m_main_camera			= new CacheGameObject( "MainCamera", FindType.WithTag );

	private float				m_elapsed_time			= 0.0f;
	public bool				m_is_active				= false;
	public bool				m_is_pause				= false;


	private Vector3				m_born_world_pos		= Vector3.zero;


	/// <summary>
	/// Countdown used only while inactive; it starts at 0, so an Update before Init would spawn the
	/// end effect and destroy the object at once.
	/// </summary>
	private float				m_delete_time			= 0.0f;

	void Update () {
		if( m_is_active == false ) {
			m_delete_time -= Time.deltaTime;
			if( m_delete_time < 0.0f ) {
				CreateEntryEndEffect();
				Destroy( gameObject );
			}
		}

		if( m_is_active == false || m_is_pause == true ) {
			return;
		}

		m_elapsed_time += Time.deltaTime;

		// Lerp clamps t to 0..1, so at 0.1 s the effect is halfway and it stays on the fire point
		// after 0.2 s; Vector2.Lerp keeps only x and y, so z becomes 0.
		Vector3		pos	= Vector2.Lerp( m_born_world_pos, cannonFirepoint.position, m_elapsed_time / EFFECT_TIME );
		transformex.position = pos;


		if( m_elapsed_time >= EFFECT_TIME ) {
			// Clearing m_is_active right after the call means the callback runs once per Init, and
			// the countdown branch above takes over on later frames.
			m_finish_method();
			m_is_active = false;
			m_delete_time = 0.3f;
		}
	}

	/// <summary>
	/// Spawns the end effect under the effect generator. It copies this effect's local position and
	/// restores the prefab's own scale and rotation, which were captured before reparenting.
	/// </summary>
	private void CreateEntryEndEffect() {
		// 終了エフェクトのプレハブをロード.
		GameObject		prefab	= preloader.Instantiate( OKUtility.PATH_CANNON_ENTRY_END_EFFECT_PREFAB );

		// 終了エフェクトの生成.
		{
			Vector3		default_scale		= prefab.transform.localScale;
			Vector3		default_angle_euler	= prefab.transform.localEulerAngles;

			// 親は設定しないと画面外に出ちゃう.
			prefab.transform.parent					= effectGenerator.transformex.transform;
			// 位置だけ合わせる.
			prefab.transform.localPosition			= transformex.localPosition;
			// パラメータを再設定する（親を設定しただけでは3Dビューの座標系になるため）.
			prefab.transform.localScale				= default_scale;
			prefab.transform.localEulerAngles		= default_angle_euler;
		}
	}

	/// <summary>
	/// Attaches the effect under the object tagged BattleEffects and positions it from _target
	/// according to type. It spawns a launch effect, then arms the motion toward the fire point;
	/// _method is called when the motion ends.
	/// </summary>
	public void Init( GameObject _target, eEntryType type, OnFinishMethod _method ) {
		// アサイン時点での localScale を保存しておく.
		// ※ローカル位置調整するたびにずれる場合があるので.
		Vector3		default_scale	= transformex.localScale;

		// エフェクトのルートはエディタ時点では、ヒエラルキーは以下となっている.
		// top
		//   FrontEffect
		//   MidEffect
		//   BackEffect
		// 実行したら以下に変更しておく.
		// top
		//   BattleEffect
		//     FrontEffect
		//     MidEffect
		//     BackEffect
		transformex.transform.parent		= m_battle_effects.Cache.transform;
		// アサイン時点での localScale を書き戻す（このままだと parent がShake持ちの場合スケールがおかしくなるため）.
		transformex.transform.localScale	= default_scale;

		switch( type ) {
		case eEntryType.UNIT:
			transformex.position	= _target.transform.position;

			// 発射エフェクトのプレハブをロード.
			{
				GameObject		prefab	= preloader.Instantiate( OKUtility.PATH_CANNON_ENTRY_BGN_EFFECT_PREFAB );

				// 発射エフェクトの生成.
				{
					Vector3		default_angle_euler	= prefab.transform.localEulerAngles;

					// 親は設定しないと画面外に出ちゃう.
					prefab.transform.parent					= _target.transform.parent;
					// ワールド座標で一度合わせたものをローカル座標で調整する.
					prefab.transform.localPosition			= transformex.position;
					// Scaleを一旦リセットしてからプレハブのScaleをセットする.
					prefab.transform.localScale				= Vector3.one;
					// Angleを再設定する（3DビューからのAngleになっているため）.
					prefab.transform.localEulerAngles		= default_angle_euler;
				}
			}
			break;
		case eEntryType.ICON:
			// The point goes from world to screen and back through the main camera, then is scaled
			// by orthographicSize and shifted by the camera's local x and y, and z is forced to 0.
			Vector3		pos	= m_main_camera.Cache.GetComponent<Camera>().WorldToScreenPoint( _target.transform.position );
			transform.position	= m_main_camera.Cache.GetComponent<Camera>().ScreenToWorldPoint( pos );
			transform.position *= m_main_camera.Cache.GetComponent<Camera>().orthographicSize;

			transformex.localPositionX	+= m_main_camera.Cache.transform.localPosition.x;
			transformex.localPositionY	+= m_main_camera.Cache.transform.localPosition.y;
			transformex.localPositionZ	= 0.0f;

			// 発射エフェクトのプレハブをロード.
			{
				GameObject		prefab	= preloader.Instantiate( OKUtility.PATH_CANNON_ENTRY_BGN_EFFECT_PREFAB );

				// 発射エフェクトの生成.
				{
					Vector3		default_angle_euler	= prefab.transform.localEulerAngles;

					// 親は設定しないと画面外に出ちゃう.
					prefab.transform.parent					= _target.transform;
					// ワールド座標で一度合わせたものをローカル座標で調整する.
					prefab.transform.localPosition			= Vector3.zero;
					// Scaleを一旦リセットしてからプレハブのScaleをセットする.
					prefab.transform.localScale				= Vector3.one;
					// Angleを再設定する（3DビューからのAngleになっているため）.
					prefab.transform.localEulerAngles		= default_angle_euler;
				}
			}
			break;
		}

		// Recorded after placement so the lerp in Update starts from the target's position, not
		// from where the object was created.
		m_born_world_pos = transformex.position;

		m_elapsed_time			= 0.0f;
		m_is_active				= true;
		m_finish_method = new OnFinishMethod(_method);
	}
}
