/*
 * Drives a stationary enemy whose state machine has idle, damaged and two-step death states, and
 * looks up each state's animation name in a map built in Init. Damaged is the entry point: it
 * plays hit effects and sounds, then either moves to DAMAGED or, when life reaches zero, drains
 * player energy, removes the unit from targeting, jumps to DEAD_DEF_BGN, drops items and sets the
 * finisher. The damaged and dying updates poll the animator each frame and advance once the
 * current clip reaches normalized time 1. Part flash effects start as staggered coroutines and are
 * cached per part group in m_fx_dmg, which Init sizes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
	
public class EnemyBranchBase : UnitEnemyBase {
	/// <summary>
	/// Last CircleCollider2D child tagged WeakPoint found in Init; stays null when there is none,
	/// and HasWeakpoint reports that.
	/// </summary>
	private GameObject			m_gmo_weak			= null;

	/// <summary>
	/// Part flash effects, created on demand: slot 0 is the fallback that uses the unit's own
	/// sprites, and slot n+1 belongs to part group n, so the length is the group count plus one.
	/// </summary>
	private EffectDamagePart[]	m_fx_dmg			= null;

	//------------------------------------------------------------------------------
	//
	// ユニット共通処理群
	//
	//------------------------------------------------------------------------------
	protected	StateMachine<UnitEnemyBase.eState> stateMachine{
		// The cast holds because CreateStateMachine builds a StateMachine keyed by
		// UnitEnemyBase.eState.
		get{ return (StateMachine<UnitEnemyBase.eState>)stateUnit; }
	}
	protected override IStateMachine CreateStateMachine()
	{
		// Starts in IDLE; each Add passes an update method and an enter method, and the other
		// three slots are null.
		StateMachine<UnitEnemyBase.eState> s = new StateMachine<UnitEnemyBase.eState>( UnitEnemyBase.eState.IDLE );
		
		if ( s != null ) {
			s.Add( UnitEnemyBase.eState.IDLE,				new StateMachineContext.StateMethod( StmEnemyUpdateIdle ),				null, null, new StateMachineContext.StateMethod( StmBaseEnter ), null );
			s.Add( UnitEnemyBase.eState.DAMAGED,			new StateMachineContext.StateMethod( StmEnemyUpdateBranchDamaged ),		null, null, new StateMachineContext.StateMethod( StmBaseEnter ), null );
			// The only state whose enter hook is not plain StmBaseEnter; the hook also plays the
			// death sound and sets the ember countdown.
			s.Add( UnitEnemyBase.eState.DEAD_DEF_BGN,		new StateMachineContext.StateMethod( StmEnemyUpdateDeadDefBgn ),		null, null, new StateMachineContext.StateMethod( StmEnemyEnterDeadDefBgn ), null );
			// DEAD_DEF_END does nothing per frame, so the unit rests there once death finishes.
			s.Add( UnitEnemyBase.eState.DEAD_DEF_END, 		new StateMachineContext.StateMethod( StmBaseDummy ),					null, null, new StateMachineContext.StateMethod( StmBaseEnter ), null );
		}
		return s;
	}
	protected override void StmBaseDummy() {
	}
	protected override string GetAnimationNameByStateCur() {
		string str = null;
		// A state missing from m_animation_map yields null, because TryGetValue leaves the out
		// value at its default.
		m_animation_map.TryGetValue( stateMachine.stateCur, out str );
		
		return str;
	}

	public override void Init(bool _is_enemy, GameClass.BattleEnemyUnit _unit_data, bool _is_boss, GameClass.EnemyGroup.eAiType _ai_type) {
		base.Init(_is_enemy, _unit_data, _is_boss, _ai_type);

		// Searches inactive children too; if several colliders carry the tag, the last one visited
		// wins.
		System.Array.ForEach(eventReceiver.transformex.transform.GetComponentsInChildren<CircleCollider2D>(true), col2d => {
			if ( col2d.gameObject.tag == "WeakPoint")
			  m_gmo_weak = col2d.gameObject;
		});

		// Buckets parts by groupId, padding the list so each id is a valid index; for ids 0 and 2
		// the list gets three groups and the middle one stays empty.
		m_grouped_parts = new List<DamagePart.GroupedParts>();
		for(int i = 0; i < m_parts.Length; i++){
			while(m_parts[i].groupId >= m_grouped_parts.Count){
				m_grouped_parts.Add(new DamagePart.GroupedParts());
			}
			m_grouped_parts[m_parts[i].groupId].Add(m_parts[i]);
		}

		// The extra slot is the fallback at index 0, matching the offset of one used in
		// _effectDamagePart.
		m_fx_dmg = new EffectDamagePart[m_grouped_parts.Count+1];

		SetDirection( eMoveDirection.LEFT, true );
		unitImage.localEulerAngles	= Vector3.zero;

		m_animation_map = new Dictionary< UnitEnemyBase.eState, string >() {
			{ UnitEnemyBase.eState.IDLE, 			ANIM_NAME_BTL_IDLE },
			{ UnitEnemyBase.eState.DEAD_DEF_BGN, 	ANIM_NAME_BTL_DEAD },
			{ UnitEnemyBase.eState.DEAD_DEF_END, 	ANIM_NAME_BTL_DEAD },
			{ UnitEnemyBase.eState.DAMAGED,	 		ANIM_NAME_BTL_DAMAGE }
		};
	}

	protected override void	InitParam(GameClass.BattleEnemyUnit _unit_data, bool _is_boss, GameClass.EnemyGroup.eAiType _ai_type) {
		// Set before the base call so the flag is already in place while base.InitParam runs.
		isCoreUnit	= true;		// 枝・花はcoreUnitとしてdropItemをだす

		base.InitParam( _unit_data, _is_boss, _ai_type );
	}
	public override void	Damaged( DamageInfo _damage_info ) {
		ResumeAnimation();				// ダメージアニメを開始するためアニメを再開している
		
		if (_damage_info == null) {
			return;
		}

		if ( IsStateDying() ) {
			return;
		}
		UnitBase.eAttackType attackType = _damage_info.attacktype;
		EffectDamageCombo(attackType);
		EffectDamageMain(_damage_info);

		// The part flash is skipped once current HP is zero; the null collider makes the flash
		// fall back to the first part group.
		if(m_hpcur > 0){
			this.EffectDamagePart(null, _damage_info);
		}
		
		m_hit_cooldown = 7;
		UnitBase attacker = _damage_info.main_attacker;
		if(battleManager.pauseActvSkill == false){
			// No hit sound while an active skill pauses the battle; MAKIMONO and any weapon not
			// listed here also stay silent.
			switch(attacker.weaponType){
				case eWeapon.MAKIMONO:
					break;
				case eWeapon.BOW:
				case eWeapon.RIFLE:
				case eWeapon.PISTOL:
				case eWeapon.BALL:
					SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_HIT_LONG_RANGE);
					break;
				case eWeapon.THROW:
					SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_STICK);
					break;
			}
		}
		// ゼロイカ
		if(lifeHp > 0) {
			// Survived the hit: the DAMAGED update returns to IDLE when its clip ends.
			stateMachine.ChangeState( UnitEnemyBase.eState.DAMAGED );
			SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_BRANCH_DAMAGE);
		} else {
			// 死亡時のエネルギー減少
			for ( int i = 0; i < unitManager.playerUnits.Count; i++ ) {
				// Each player unit gets an energy drop of the enemy-base kind when this unit dies.
				unitManager.playerUnits[ i ].AbilityProc_DropEnergy( SkillManager.eEnergyDropType.ENEMY_BASE );
			}

			unitManager.RemoveFromTargetList(this);		// 目的キャラからはずす？

			// Immediate change, so the death state is in place before items drop and the finisher
			// is set later in this same call.
			stateMachine.ChangeStateImmediate(UnitEnemyBase.eState.DEAD_DEF_BGN);

			RequestDropItem();
			// An attacker that is not a player unit sets no finisher.
			battleManager.SetFinisher(_damage_info.main_attacker as TelvaTixBase);

		}

		// ダメージゲージ更新
		if(m_hpbar_object != null){
			m_hpbar_object.Display(HpBar.eDispMode.BOSS);
		}
		battleManager.isBossDamaged = true;		// めちゃ短時間しか利用しない bit ....

	}
	protected override void		CreateBattleEffectDamage( DamageInfo _damage_info ){
		int damage = (int)_damage_info.damage_hp;
		if(damage <= 0){
			return;
		}
		// At least one popup even when dmg_disp_count is zero; with 3, the physics and element
		// values are split into thirds, so 90 physics gives 30 per piece.
		int size = Mathf.Max(1, _damage_info.attack_collision.dmg_disp_count);
		for(var i = 0; i < size;i++){
			DamageInfo det = new DamageInfo();
			det.damage_hp_detail.physics = _damage_info.damage_hp_detail.physics / size;
			det.damage_hp_detail.element = _damage_info.damage_hp_detail.element / size;
			det.is_weakpoint = _damage_info.is_weakpoint;
			det.damage_hp_detail.coef = _damage_info.damage_hp_detail.coef;
			det.main_attacker = _damage_info.main_attacker;

			// The prefab path is the flower or trunk prefix chosen by is_weakpoint plus the last
			// segment of the unit's asset path; a path ending in /Tree01 appends Tree01.
			GameObject prefab_effect = preloader.LoadPrefab((_damage_info.is_weakpoint ? OKUtility.PATH_BATTLE_EFFECT_BRANCH_FLOWER : OKUtility.PATH_BATTLE_EFFECT_BRANCH_TRUNK) + m_enemy_data.prefab_ab_path.Substring( m_enemy_data.prefab_ab_path.LastIndexOf( "/" ) + 1 ) , effectGenerator.transformex.transform );

			// position は1024*1024座標 - > convert
			Vector3 p = transformex.transform.InverseTransformVector(_damage_info.hit_position);
			// Z is the image's world z divided by this unit's lossy z scale, plus BATTLE_EFFECT_Z.
			float z = unitImage.position.z / transformex.lossyScale.z + OKUtility.BATTLE_EFFECT_Z;
			prefab_effect.transform.localPosition	= new Vector3(p.x, p.y, z);

			SiegeDamage siege_damage = prefab_effect.GetComponent<SiegeDamage>();
			if(siege_damage != null){
				// Every popup receives the full damage total and the max life, not the split
				// share.
				siege_damage.SetDamageValue(damage, lifeHpMax);
			}

		}
	
		// Hit sparks are spawned once per call, after all popups.
		EffectDamageHit(_damage_info);

	}
	protected override void	StmEnemyUpdateIdle() {
	}

	protected virtual void StmEnemyUpdateBranchDamaged() {

		// Checks the clip name first, so an end time left over from the previous clip does not end
		// DAMAGED early; after the clip ends, isDeadEnd chooses between death start and IDLE.
		if ( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( GetAnimationNameByStateCur() ) ) {
			if ( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0f ) {
				if(isDeadEnd) {
					stateMachine.ChangeStateImmediate( UnitEnemyBase.eState.DEAD_DEF_BGN );
				} else {
					stateMachine.ChangeState( UnitEnemyBase.eState.IDLE );
				}
			}
		}
	}

	private void StmEnemyEnterDeadDefBgn() {
		StmBaseEnter();
		SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_DEATH_MIDDLE_BRANCH, false);
		// Frames to keep burning after the death clip ends; an effect target that has an
		// EffectController adds GetRand(half, full), so 20 becomes 20 plus GetRand(10, 20).
		m_dead_ember_frame = OKUtility.BATTLE_DEAD_EMBER_FRAME_ENEMY_ZAKO;
		Transform t = this.GetPlayEffectTarget();
		if(t){
			EffectController ec = t.GetComponent<EffectController>();
			if(ec){
				//バズーカ、ブレスはドンドンメラメラと燃やす
				m_dead_ember_frame += OKUtility.GetRand(m_dead_ember_frame / 2, m_dead_ember_frame);

			}
		}

	}
	protected override void StmEnemyUpdateDeadDefBgn() {
		if ( unitAnimation == null ) {
			return;
		}

		// Order matters: first the death clip must finish, then the ember countdown drains by one
		// per update, and only then does m_dead_end get set and the state end.
		if ( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime < 1.0f ) {
			return;
		}
		if(m_dead_ember_frame > 0){
			m_dead_ember_frame --;
			return;
		}
		if(m_dead_end == false) {
			m_dead_end = true;
		}
		stateMachine.ChangeState( UnitEnemyBase.eState.DEAD_DEF_END );
	}

	//------------------------------------------------------------------------------
	//
	// 外部公開処理.
	//
	//------------------------------------------------------------------------------
	/// <summary>
	/// 更新処理.
	/// </summary>
	public override void Run() {
		base.Run();
	}
	/// <summary>
	///エネミーとしての生存状態か.
	/// </summary>
	public override bool IsStateLiving() {
		// Only the two death states count as not living; DAMAGED still counts as alive.
		UnitEnemyBase.eState current = stateMachine.stateCur;
		if(	current == eState.DEAD_DEF_BGN ||
			current == eState.DEAD_DEF_END ){
			return false;
		}
		return true;
	}
	/// <summary>
	/// エネミーダメージ中のシェイクを行っているか
	/// </summary>
	protected	override bool IsStateDamageShake() {
		return false;
	}

	public override bool IsStateAttackExec() {
		return false;
	}

	protected	override void AttackAnimPlayEnd() {
		// Once dead, the end of an attack animation must not pull the unit back to IDLE.
		if ( IsDeadState() ) {
			return;
		}
		stateMachine.ChangeState( UnitEnemyBase.eState.IDLE );
	}

	public override List<Vector3> GetWeakPointWorldPosition()
	{
		List<Vector3> list = new List<Vector3> ();
		// Returns a single entry: the weak point collider's world position.
		list.Add(m_gmo_weak.transform.position);
		return list;
	}
	public override bool HasWeakpoint(){
		return (m_gmo_weak != null);
	}
	public override void EffectDamagePart(Collider2D col, DamageInfo _dmg_info){
		// One flash per damage display count, defaulting to one when there is no attack collision.
		int size = 1;
		if(_dmg_info.attack_collision != null){
			size = _dmg_info.attack_collision.dmg_disp_count;
		}
		for(int i = 0;i < size;i++){
			// Delays are staggered by hitstop_power: with 3 displays and 0.1, the flashes start at
			// 0, 0.1 and 0.2 seconds.
			StartCoroutine(this._effectDamagePart(col, i * _dmg_info.hitstop_power));
		}

	}
	private IEnumerator _effectDamagePart(Collider2D col, float _delay){
		// With zero delay there is no yield before the work, so the flash runs to completion
		// inside StartCoroutine.
		if( _delay > 0){
			yield return new WaitForSeconds(_delay);
		}
		if(col != null && m_grouped_parts != null){
			//col のパーツを探す
			int cnt = 1;
			// cnt starts at 1 to skip the fallback slot; the first group whose parts collide with
			// col gets its effect, which is created once and then restarted by Init() on each hit.
			foreach(var s in m_grouped_parts){
				if(s.IsColliding(col) == true){
					if(m_fx_dmg[cnt] == null){
						m_fx_dmg[cnt] = this.gameObject.AddComponent<EffectDamagePart>();
						m_fx_dmg[cnt].Init(s.GetSprites());
					}
					m_fx_dmg[cnt].Init();
					yield break;
				}
				cnt++;
			}
		}
		//指定グループがなければ一個目でかける
		if(m_grouped_parts != null){
			// With no collider or no matching group, the first group's sprites are used through
			// slot 1.
			if(m_fx_dmg[1] == null){
				m_fx_dmg[1] = this.gameObject.AddComponent<EffectDamagePart>();
				m_fx_dmg[1].Init(m_grouped_parts[0].GetSprites());
			}
			m_fx_dmg[1].Init();
			yield break;
		}
		//仕方ないのでO番で特殊エフェクトだす
		if(m_fx_dmg[0] == null){
			// Slot 0 uses the unit's whole sprite set and is reached only when m_grouped_parts is
			// null.
			m_fx_dmg[0] = this.gameObject.AddComponent<EffectDamagePart>();
			m_fx_dmg[0].Init( m_sprites);
		}
		m_fx_dmg[0].Init();
	}

	private struct CannonFirePathEffect {
		public string fire_begin;
		public string fire_cannonball;
		public CannonFirePathEffect(string _fire_begin, string _fire_cannon_ball) {
			fire_begin		= _fire_begin;
			fire_cannonball	= _fire_cannon_ball;
		}
	}
	
}
