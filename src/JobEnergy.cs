/*
 * Drives one battle energy icon that a JobEnergyPool places and moves along a row. Init picks the
 * job's sprites and, for a skill-granted energy, flies the icon in from the user's unit button.
 * Each frame, Update moves the icon to its slot by sliding or easing toward the slot. A finished
 * move marks it ENABLE and tells the pool to recount usable energy. Dark and white masks reflect
 * whether arts can be used, and Convert swaps the job type behind a temporary effect whose end
 * Update detects.
 */
using System.Collections.Generic;
using UnityEngine;

public class JobEnergy : GMonoBehaviour {
	private static string[] energy_icon_names;

	private JobEnergyPool m_job_energy_pool;
	private GameClass.WeaponParams.eJobType m_job_type;
	/// <summary>
	/// Starts DISABLE; only a finished slide or dynamic move sets ENABLE, and ReserveDestroy sets
	/// DESTROY, after which new moves are ignored.
	/// </summary>
	private eState m_state = eState.DISABLE;
	private eMoveState m_move_state = eMoveState.IDLE;
	private UISprite m_energy_sprite;
	private float m_angle = 0f;
	private bool m_is_enable_chage_to_anima = false;
	private float m_elapsed_time = 0f;
	/// <summary>
	/// Slot index in the pool's row; the local target x is index * ENERGY_DISTANCE_X.
	/// </summary>
	private int m_move_target_index;
	/// <summary>
	/// Where the current move began; DynamicMove overwrites it every frame.
	/// </summary>
	private Vector3 m_start_pos;
	private bool m_is_appeal = false;

	private readonly float SKILL_MOVE_WAIT = 0.6f;
	private readonly float SKILL_MOVE_TIME = 0.3f;
	private readonly float SLIDE_MOVE_EFFECT_TIME = 0.2f;
	private readonly float DYNAMIC_MOVE_EFFECT_TIME = 0.6f;
	private readonly float ENERGY_DISTANCE_X = 42;
	private Transform m_trs_skill_move_from = null;
	private float m_skill_move_wait_timer = 0f;
	private float m_skill_move_timer = 0f;
	private Animator m_skill_move_anim = null;
	/// <summary>
	/// Holds the "Energy" and "Skill" children that the fly-in moves in world space; Init clears
	/// it, so calling Init again does not add duplicates.
	/// </summary>
	private List<Transform> m_skill_move_transform_list = new List<Transform>();
	private bool m_is_lock_skill_icon_move = false;

	private bool m_is_skill_icon = false;

	private UISprite m_dark_mask;
	private UISprite m_light_mask;
	private bool m_useful;
	private TweenAlpha m_ta;
	private enum eArtsUse{
		YES = 0,
		NO,
	}
	private eArtsUse arts_use = eArtsUse.NO;

	/// <summary>
	/// Plays the job-change animation on a separate object: the "Before" sprite shows the old job
	/// and the "After" sprites show the new one, and any missing child is skipped.
	/// </summary>
	private class ConvertEffect{
		private GameObject root;
		private Animator anim;

		public ConvertEffect( GameObject _root, GameClass.WeaponParams.eJobType _from, GameClass.WeaponParams.eJobType _to ){
			root = _root;
			anim = root.GetComponent<Animator>();

			Transform t = root.transform.Find( "Before/Sprite" );
			if( t ){
				UISprite us = t.GetComponent<UISprite>();
				if( us )
					us.spriteName = "Icon_01_Battle" + ENERGY_ICON_NAMES[(int)_from];
			}
			t = root.transform.Find( "After/Sprite" );
			if( t ){
				UISprite us = t.GetComponent<UISprite>();
				if( us )
					us.spriteName = "Icon_01_Battle" + ENERGY_ICON_NAMES[(int)_to];
			}
			t = root.transform.Find( "After/SpriteWhite" );
			if( t ){
				UISprite us = t.GetComponent<UISprite>();
				if( us )
					us.spriteName = "Icon_04_Battle" + ENERGY_ICON_NAMES[(int)_to];
			}
		}

		public void Play(){
			anim.Play( "Change" );
		}

		/// <summary>
		/// With no Animator it reports finished at once, so Update destroys the effect on the next
		/// frame.
		/// </summary>
		public bool IsFinish(){
			if( anim != null )
				return anim.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1f;
			return true;
		}

		public void Destroy(){
			Object.Destroy( root );
		}
	}
	private ConvertEffect m_convert_effect;
	private bool m_energy_sprite_pre_active;
	private bool m_dark_mask_pre_active;
	private bool m_light_mask_pre_active;

	private bool m_arts_on;
	private bool m_arts_active;
	/// <summary>
	/// Built on first access with six slots, indexed by (int)eJobType; slot 0 is left null and an
	/// index above 5 throws.
	/// </summary>
	public static string[] ENERGY_ICON_NAMES{ get{
			if( energy_icon_names == null ){
				energy_icon_names = new string[6];
				energy_icon_names[1]= "Aerial";
				energy_icon_names[2]="Attacker";
				energy_icon_names[3]="Defender";
				energy_icon_names[4]="Caster";
				energy_icon_names[5]="Shooter";
			}
			return energy_icon_names;
		}}
	public GameClass.WeaponParams.eJobType jobType { get { return m_job_type; } }
	public bool isEnableChangeToAnima { get { return m_is_enable_chage_to_anima; } }

	/// Update
	private void Update() {
		Move();
		if( m_convert_effect != null )
			if( m_convert_effect.IsFinish() )
				FinishConvertImmediate();
	}

	/// <summary>
	/// Returns NaN when the white mask is missing or inactive, or when reading the tween throws;
	/// callers should check with float.IsNaN before passing the value to SetTA.
	/// </summary>
	public float GetTA(){
		float value = float.NaN;
		try{
			if( m_light_mask != null && m_light_mask.isActiveAndEnabled )
				value = m_ta.tweenFactor;
		}
		catch( System.Exception e ){
			Debug.Log( "TweenAlpha lost?\n"+e );
		}
		return value;
	}

	public void SetTA( float _value ){
		m_ta.tweenFactor = _value;
	}

	/// <summary>
	/// 初期設定用メソッド
	/// </summary>
	public void Init(JobEnergyPool _job_energy_pool, GameClass.WeaponParams.eJobType _job_type, bool _use = true, int _skill_id = 0, UnitBase _skill_user = null) {
		m_skill_move_transform_list.Clear();
		m_job_energy_pool = _job_energy_pool;
		m_job_type = _job_type;

		m_state = eState.DISABLE;
		m_move_state = eMoveState.IDLE;
		if( _skill_id <= 0 ){
			m_energy_sprite = transformex.transform.FindChild ( "Sprite" ).GetComponent<UISprite>();
			m_energy_sprite.spriteName = "Icon_01_Battle"+ENERGY_ICON_NAMES[(int)_job_type];
			GetComponent<TweenScale>().enabled = true;
			
			m_dark_mask = transformex.transform.FindChild( "SpriteBlack" ).GetComponent<UISprite>();
			m_dark_mask.spriteName = "Icon_01_Battle"+ENERGY_ICON_NAMES[(int)m_job_type];
			
			m_light_mask = transformex.transform.FindChild( "SpriteWhite" ).GetComponent<UISprite>();
			m_light_mask.spriteName = "Icon_03_Battle"+ENERGY_ICON_NAMES[(int)m_job_type];
			m_ta = m_light_mask.GetComponent<TweenAlpha>();
			
		}
		else
		{
			m_is_skill_icon = true;
			m_skill_move_anim = GetComponent<Animator>();
		
			Transform skill_icon = transformex.transform.Find( "Energy" );
			if(skill_icon)
			{
				m_skill_move_transform_list.Add(skill_icon);
				m_energy_sprite = skill_icon.Find ( "Sprite" ).GetComponent<UISprite>();
				m_energy_sprite.spriteName = "Icon_01_Battle"+ENERGY_ICON_NAMES[(int)_job_type];
				
				m_dark_mask = skill_icon.Find( "SpriteBlack" ).GetComponent<UISprite>();
				m_dark_mask.spriteName = "Icon_01_Battle"+ENERGY_ICON_NAMES[(int)m_job_type];
				
				m_light_mask = skill_icon.Find( "SpriteWhite" ).GetComponent<UISprite>();
				m_light_mask.spriteName = "Icon_03_Battle"+ENERGY_ICON_NAMES[(int)m_job_type];
				m_ta = m_light_mask.GetComponent<TweenAlpha>();
			}
			
			Transform skill_move = transformex.transform.Find( "Skill" );
			m_skill_move_transform_list.Add(skill_move);
			
			Transform skill_sprite = skill_move.Find("Sprite");
			UISprite sp_icon = skill_sprite.GetComponent<UISprite>();
			if( sp_icon ){
				var win_ab = ServerCache.GetAbilitySkill(_skill_id);
				// Two-digit atlas id, e.g. 3 gives "IconKizunaSkill_03"; a skill id of 123 gives
				// sprite "KizunaIcon_00123".
				var spriteName = "IconKizunaSkill_" + win_ab.icon_atlas_id.ToString("D2"); //スプライトアトラス
				sp_icon.atlas = ResourceManager.LoadToAB<UIAtlas>("IconSkill/NAtlas/KizunaSkill", spriteName, true);
				sp_icon.spriteName = "KizunaIcon_" + _skill_id.ToString("D5");        //スプライトネーム
			}
			m_trs_skill_move_from = _skill_user.battleUI.FindUnitButton(_skill_user).transform;	
		}

		m_is_appeal = false;
		// Runs last, after the dark mask has been found, so its visibility can be set.
		SetAtrsUse( _use );
	}

	/// <summary>
	/// The dark mask is shown only when arts use is not allowed; the null check covers a skill icon
	/// whose "Energy" child was not found.
	/// </summary>
	public void SetAtrsUse( bool _use ){
		arts_use = _use ? eArtsUse.YES : eArtsUse.NO;
		if( m_dark_mask != null && m_dark_mask.gameObject != null )
			m_dark_mask.gameObject.SetActive( !_use );
	}

	/// <summary>
	/// Ending any running effect first restores its saved visibility before new flags are saved.
	/// The three sprites are hidden while the effect plays, and FinishConvertImmediate puts back
	/// their visibility from before the conversion.
	/// </summary>
	public void Convert( GameClass.WeaponParams.eJobType _job_type, GameObject eff ){
		FinishConvertImmediate();
		m_convert_effect = new ConvertEffect( eff, m_job_type, _job_type );
		m_convert_effect.Play();
		m_job_type = _job_type;
		m_energy_sprite.spriteName = "Icon_01_Battle"+ENERGY_ICON_NAMES[(int)_job_type];
		m_dark_mask.spriteName = "Icon_01_Battle"+ENERGY_ICON_NAMES[(int)m_job_type];
		m_light_mask.spriteName = "Icon_03_Battle"+ENERGY_ICON_NAMES[(int)m_job_type];
		m_energy_sprite_pre_active = m_energy_sprite.gameObject.activeSelf;
		m_dark_mask_pre_active = m_dark_mask.gameObject.activeSelf;
		m_light_mask_pre_active = m_light_mask.gameObject.activeSelf;
		m_energy_sprite.gameObject.SetActive( false );
		m_dark_mask.gameObject.SetActive( false );
		m_light_mask.gameObject.SetActive( false );
	}

	/// <summary>
	/// Called by Update once the effect's animation reaches the end, or directly to cut it short;
	/// it does nothing when no effect is running. It then asks the pool to recount usable energy
	/// under the new job type.
	/// </summary>
	public void FinishConvertImmediate(){
		if( m_convert_effect != null ){
			m_convert_effect.Destroy();
			m_convert_effect = null;
			m_energy_sprite.gameObject.SetActive( m_energy_sprite_pre_active );
			m_dark_mask.gameObject.SetActive( m_dark_mask_pre_active );
			m_light_mask.gameObject.SetActive( m_light_mask_pre_active );
			m_job_energy_pool.UpdateArtsUsableEnergy();
		}
	}

	/// <summary>
	/// Dark mask rule: in arts mode it hides only when this energy is active; outside arts mode it
	/// hides only when arts use is allowed. Exceptions, such as a destroyed mask, are logged
	/// instead of thrown.
	/// </summary>
	public void ArtsMode( bool _on, bool _active = false ){
		m_arts_on = _on;
		m_arts_active = _active;
		
		try{
			if( _on ){
				if( _active ){
					// 奥義モードかつ、この奥義発動可能なとき => ダークマスクをオフ
					m_dark_mask.gameObject.SetActive( false );
				}else{
					// 奥義モードだが、この奥義発動不可能なとき => ダークマスクをオン
					m_dark_mask.gameObject.SetActive( true );
				}
			}else if( arts_use == eArtsUse.YES ){
				// 奥義モードじゃないかつ、この奥義が使用可能なとき => ダークマスクをオフ
				m_dark_mask.gameObject.SetActive( false );
			}else{
				// その他 => オン
				m_dark_mask.gameObject.SetActive( true );
			}
		}catch( System.Exception e ){
			Debug.Log( "Lost Energy\n"+e );
		}
	}

	public void SetUseful( bool _useful ){
		m_useful = _useful;
	}

	/// <summary>
	/// White mask rule: in arts mode it shows when active; outside arts mode it shows when
	/// SetUseful marked the energy convertible. Active state is only changed when it differs.
	/// </summary>
	public void ChangeWhiteMark(){
		try{
			if( m_light_mask == null )
				return;
			if( m_arts_on ){
				if( m_arts_active ){
					// 奥義モードかつ、この奥義発動可能なとき => ホワイトマスクオン
					if( ! m_light_mask.gameObject.activeSelf )
						m_light_mask.gameObject.SetActive( true );
				}else{
					// 奥義モードだが、この奥義発動不可能なとき => ホワイトマスクオフ;
					if( m_light_mask.gameObject.activeSelf )
						m_light_mask.gameObject.SetActive( false );
				}
			}else if( m_useful ){
				// 奥義モードじゃないかつ、エナジー変換可能な組み合わせなら => ホワイトマスクオン
				if( ! m_light_mask.gameObject.activeSelf )
					m_light_mask.gameObject.SetActive( true );
			}else{
				// その他 => ホワイトマスクオフ
				if( m_light_mask.gameObject.activeSelf )
					m_light_mask.gameObject.SetActive( false );
			}
		} catch( System.Exception e ){
			Debug.Log( "Lost Energy\n"+e );
		}
	}

	private enum eMoveState {
		IDLE,
		SLIDE,
		DYNAMIC,
	}

	private enum eState {
		DISABLE,

		ENABLE,

		DESTROY,
	}

	public void StartSlideMove( int _target_index ) {
		if(m_state == eState.DESTROY)
		{
			return;
		}
		
		m_move_state = eMoveState.SLIDE;
		m_move_target_index = _target_index;
		m_elapsed_time = 0.0f;
		m_start_pos = transformex.localPosition;
	}

	/// <summary>
	/// Restarts the first TweenScale found, inactive ones included, from its current end scale back
	/// to one, then eases the icon to its slot.
	/// </summary>
	public void StartDynamicMove( int _target_index ) {
		if(m_state == eState.DESTROY)
		{
			return;
		}
		
		TweenScale[] tween_scales = transformex.transform.GetComponentsInChildren<TweenScale>(true);
		if (tween_scales != null && tween_scales.Length > 0) {
			tween_scales[0].from = tween_scales[0].to;
			tween_scales[0].to = Vector3.one;
			tween_scales[0].PlayForward();
		}
		
		m_move_state = eMoveState.DYNAMIC;
		m_move_target_index = _target_index;
		m_elapsed_time = 0.0f;
		m_start_pos = transformex.localPosition;
	}

	/// <summary>
	/// Marks DESTROY at once, so IsEnable turns false and WillDestroy turns true before the object
	/// is removed 0.1 seconds later.
	/// </summary>
	public void ReserveDestroy()
	{
		m_state = eState.DESTROY;
		Destroy(this.gameObject,0.1f);
	}

	/// <summary>
	/// Destruction is reserved before loading, so the icon goes away even if the path or prefab is
	/// missing. When loaded, the effect starts at the icon's world position and arcs to the target.
	/// It removes itself at the end and calls the pool's OnArrivalChangeEffect.
	/// </summary>
	public void ChangeToMana( Vector3 _move_target_world_pos ){
		ReserveDestroy();
		
		OKUtility.PathAndFile patf = OKUtility.GetPathAndFile("Eff/Eff_Btl/Eff_Btl_ArtsEnergy01");
		if( patf == null ){
			return;
		}
		if( !ResourceManager.IsOpenAB(patf.path) ) {
			ResourceManager.OpenAB(patf.path);
		}
		GameObject prefab = ResourceManager.LoadToAB<GameObject>(patf.path, patf.file, true);
		if( prefab == null )
			return;
		// The prefab's local scale is saved before re-parenting and restored afterwards.
		Vector3 scale = prefab.transform.localScale;
		prefab.transform.parent = m_job_energy_pool.transform;
		prefab.transform.position = transformex.position;
		prefab.transform.localScale = scale;
		MoveArch arch = prefab.AddComponent<MoveArch>();
		arch.SetNeedParams( 0.3f, 0, 0.5f );
		arch.SetArchSize( 0f, 100f );
		arch.isOnFinishDestroy = true; // 終わったら勝手に消えるのを有効化
		arch.SetPosition( transformex.position, _move_target_world_pos ); // 始点と終点をセット
		arch.SetOnFinishCallback( m_job_energy_pool.OnArrivalChangeEffect ); // 終わるときに呼ぶメソッドを登録
	}

	public bool IsEnable() {
		return (m_state == eState.ENABLE);
	}

	public bool WillDestroy() {
		return (m_state == eState.DESTROY);
	}

	/// <summary>
	/// Only acts on a change: appeal shows the white mask in place of the energy sprite, and
	/// clearing it swaps them back.
	/// </summary>
	public void SetAppeal(bool _is_appeal)
	{
		if(m_is_appeal != _is_appeal){
			m_is_appeal = _is_appeal;
			if(m_is_appeal)
			{
				m_light_mask.gameObject.SetActive(true);
				m_energy_sprite.gameObject.SetActive(false);
			}
			else
			{
				m_light_mask.gameObject.SetActive(false);
				m_energy_sprite.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Only affects skill icons, and only until the fly-in finishes: the animator's speed is set to
	/// zero and Move stops advancing the fly-in timers.
	/// </summary>
	public void LockSkillIconMove(bool is_lock)
	{
		if(!m_is_skill_icon) return;
		
		m_is_lock_skill_icon_move = is_lock;
		if(m_skill_move_anim != null)
		{
			m_skill_move_anim.speed = is_lock ? 0f : 1f;
		}
	}

	private void Move() {
		switch(m_move_state) {
			case eMoveState.IDLE:
				break;
			case eMoveState.SLIDE:
				SlideMove();
				break;
			case eMoveState.DYNAMIC:
				DynamicMove();
				break;
		}
		
		// The animator is disabled once state 0 passes the end of one play-through, so it stops
		// driving the object after that.
		if(m_skill_move_anim != null && m_skill_move_anim.enabled)
		{
			if(m_skill_move_anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f)
			{
				m_skill_move_anim.enabled = false;
			}
		}
		
		// After the fly-in ends, m_is_skill_icon is false, so this frame-by-frame work stops.
		if(!m_is_skill_icon || m_is_lock_skill_icon_move) return;
		
		if(m_trs_skill_move_from != null) {
			Vector3 from = m_trs_skill_move_from.position;
			// For the first 0.6 seconds the moved children are pinned to the unit button. They
			// then travel linearly to this icon over 0.3 seconds; for example, 0.15 seconds into
			// the travel, ratio 0.5 puts them halfway.
			if(m_skill_move_wait_timer < SKILL_MOVE_WAIT) {
				m_skill_move_wait_timer += Time.deltaTime;
				foreach(Transform move in m_skill_move_transform_list)
				{
					move.position = from;
				}
			}
			else
			{
				m_skill_move_timer += Time.deltaTime;
				// The timer is clamped to SKILL_MOVE_TIME so the last frame lands exactly on the
				// icon, and the source is then cleared.
				if(m_skill_move_timer > SKILL_MOVE_TIME) {
					m_is_skill_icon = false;
					m_skill_move_timer = SKILL_MOVE_TIME;
					m_trs_skill_move_from = null;
				}
				float ratio = m_skill_move_timer / SKILL_MOVE_TIME;
				Vector3 to = transformex.position;
				foreach(Transform move in m_skill_move_transform_list)
				{
					move.position = Vector3.Lerp(from,to,ratio);
				}
			}
		}
	}

	private void SlideMove() {
		// Linear 0.2 second move; for example, index 3 targets local x 126. The Lerp clamps the
		// ratio, so the final frame lands on the target.
		Vector3 target_pos = new Vector3(m_move_target_index*ENERGY_DISTANCE_X, 0f, 0f);
		m_elapsed_time += Time.deltaTime;
		Vector3 now_pos = Vector2.Lerp(m_start_pos, target_pos, m_elapsed_time / SLIDE_MOVE_EFFECT_TIME);
		transformex.localPosition = now_pos;

		if(m_elapsed_time >= SLIDE_MOVE_EFFECT_TIME) {
			m_state = eState.ENABLE;
			m_move_state = eMoveState.IDLE;
			m_is_enable_chage_to_anima = true;
			// Only this point and DynamicMove's finish make an icon ENABLE.
			m_job_energy_pool.UpdateArtsUsableEnergy();
		}
	}

	private void DynamicMove() {
		Vector3 target_pos = new Vector3(m_move_target_index*ENERGY_DISTANCE_X, 0f, 0f);
		m_elapsed_time += Time.deltaTime;
		// Because m_start_pos is replaced by the new position each frame, each frame covers
		// elapsed/0.6 of the remaining distance. The move therefore decelerates and reaches the
		// target once 0.6 seconds have passed.
		Vector3 now_pos = Vector3.Lerp(m_start_pos, target_pos, m_elapsed_time / DYNAMIC_MOVE_EFFECT_TIME);
		transformex.localPosition = now_pos;
		m_start_pos = now_pos;

		if(m_elapsed_time >= DYNAMIC_MOVE_EFFECT_TIME) {
			m_state = eState.ENABLE;
			m_move_state = eMoveState.IDLE;
			m_is_enable_chage_to_anima = true;
			m_job_energy_pool.UpdateArtsUsableEnergy();
		}
	}

	/// <summary>
	/// Pulse runs only for an enabled icon in appeal. It adds 10 degrees per call and wraps at 360,
	/// giving a scale of sin/5 + 1, between 0.8 and 1.2; for example, 90 degrees gives 1.2.
	/// </summary>
	private void StepAppeal() {
		if(!m_is_appeal) {
			return;
		}
		if(m_state != eState.ENABLE) {
			return;
		}

		m_angle += 10;
		if(m_angle >= 360) {
			m_angle = 0;
		}
		float ratio = Mathf.Sin(m_angle * Mathf.PI/180.0f)/5 + 1.0f;
		m_energy_sprite.transform.localScale = new Vector3(ratio,ratio,1);
	}
}
