/*
 * Controls a headquarters enemy that shows one randomly chosen flower as its weak point, hides the
 * rest, and on death sends that flower and its BattleBlock leaves into their die state. Init picks
 * the flower, rebuilds the checked colliders, maps states to animation names and groups damage
 * parts; InitHeadQuater and StandbyNextWave reset HP and state between uses. Damaged plays effects
 * and sounds, then either enters DAMAGED or jumps to DEAD_DEF_BGN and drops items. If this was the
 * last wave target and a player unit made the kill, it also sets the finisher and moves the
 * camera. Per-frame updates poll the animator and advance when the current clip reaches normalized
 * time 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyHeadquarterBase : UnitEnemyBase {
	private const string				ANIM_NAME_IDLE							= "BtlBase_Idle";
	private const string				ANIM_NAME_DAMAGE						= "Btl_Dmg";
	private const string				ANIM_NAME_DEAD							= "Btl_Dead";
	/// <summary>
	/// GameObjects of every flower listed in HeadquarterSettings; only the one at flower_num stays
	/// active.
	/// </summary>
	List<GameObject> flowers = new List<GameObject>();
	/// <summary>
	/// Index of the active weak-point flower in flowers; stays 0 if the settings component was
	/// missing.
	/// </summary>
	private int				flower_num = 0;
	private Flower			flower = null;
	/// <summary>
	/// All BattleBlock children, inactive ones included; each one is told to die together with this
	/// unit.
	/// </summary>
	private BattleBlock[]	leafs = null;

	private	bool			m_flower_damaged	= false;

	EnemyHeadquarterFront	m_front				= null;

	private EffectDamagePart[] m_fx_dmg					= null;
	/// <summary>
	/// Cleared after the first failed lookup, so GetComponentInChildren is not repeated on later
	/// reads.
	/// </summary>
	private	bool			m_has_front_parts = true;
	private	List<EnemyHeadquarterFront.FrontParts> frontParts{
		// Caches the EnemyHeadquarterFront child; without one, each read returns a fresh empty
		// list, so changes made to that list are lost.
		get{if(m_has_front_parts && m_front == null){
				m_front = GetComponentInChildren<EnemyHeadquarterFront>();
			}
			if(m_front == null){
				m_has_front_parts = false;
				return new List<EnemyHeadquarterFront.FrontParts>();
			}
			return m_front.frontParts;
		}
	}

	//---------------------------------------------------------
	//
	// ユニット共通処理群
	//
	//---------------------------------------------------------
	protected override IStateMachine CreateStateMachine()
	{
		// Same layout as the other enemies, except DEAD_DEF_END has no enter method, so
		// StmBaseEnter does not run when death finishes.
		StateMachine<UnitEnemyBase.eState> s = new StateMachine<UnitEnemyBase.eState>( UnitEnemyBase.eState.IDLE );
		
		if ( s != null ) {
			s.Add( UnitEnemyBase.eState.IDLE,			new StateMachineContext.StateMethod( StmBaseDummy ),		null, null, new StateMachineContext.StateMethod( StmBaseEnter ), null );
			s.Add( UnitEnemyBase.eState.DAMAGED,		new StateMachineContext.StateMethod( StmUpdateQuarterDamage ), null, null, new StateMachineContext.StateMethod( StmBaseEnter ), null );
			s.Add( UnitEnemyBase.eState.DEAD_DEF_BGN,	new StateMachineContext.StateMethod( StmUpdateQuarterDeadBgn ), null, null, new StateMachineContext.StateMethod( StmBaseEnter ), null );
			s.Add( UnitEnemyBase.eState.DEAD_DEF_END, 	new StateMachineContext.StateMethod( StmBaseDummy ),		null, null, null, null );
		}
		return s;
	}

	//------------------------------------------------------------------------------
	//
	//	外部公開処理.
	//
	//------------------------------------------------------------------------------
	public override void Init(bool _is_enemy, GameClass.BattleEnemyUnit _unit_data, bool _is_boss, GameClass.EnemyGroup.eAiType _ai_type) {
		isCoreUnit	= true;		// 城の部分はcoreUnitとしてdropItemをだす

		base.Init(_is_enemy, _unit_data, _is_boss, _ai_type);
		SetDirection( eMoveDirection.LEFT, true );

		unitImage.localEulerAngles = Vector3.zero;

		try {
			// Any exception while wiring the flowers is caught and logged, and Init then continues
			// with whatever flowers were already added.
			HeadquarterSettings hs = this.eventReceiver.GetComponent<HeadquarterSettings>();
			if(hs != null) {
				for(int i = 0; i < hs.flowers.Length; i++) {
					this.flowers.Add(hs.flowers[i].gameObject);
				}

				// 適当な番号の花を選ぶ
				flower_num = OKUtility.GetRand(0, hs.flowers.Length - 1);

				// Only the chosen flower is activated and given a Flower component; the others are
				// hidden, and their colliders are disabled and taken out of m_sphere_colliders.
				for(int i = 0; i < flowers.Count; ++i) {
					if(i == flower_num) {
						this.flowers[i].SetActive(true);
						flower = this.flowers[flower_num].AddComponent<Flower>();
					} else {
						this.flowers[i].gameObject.SetActive(false);
						var col = this.flowers[i].GetComponent<CircleCollider2D>();
						col.enabled = false;
						m_sphere_colliders.Remove(col);
					}
				}
				// Recomputed after the removals, so the checked list includes no collider of the
				// hidden flowers.
				m_checked_colliders	= ColliderCheck();
			}
		} catch(System.Exception e) {
			Debug.LogError("flower not get " + e);
		}

		leafs = transformex.transform.GetComponentsInChildren<BattleBlock>(true);


		m_animation_map = new Dictionary< UnitEnemyBase.eState, string >() {
			{ UnitEnemyBase.eState.IDLE, 			ANIM_NAME_IDLE },
			{ UnitEnemyBase.eState.DAMAGED, 		ANIM_NAME_DAMAGE },
			{ UnitEnemyBase.eState.DEAD_DEF_BGN, 	ANIM_NAME_DEAD },
			{ UnitEnemyBase.eState.DEAD_DEF_END, 	ANIM_NAME_DEAD }
		};

		// Groups parts by groupId with padding, as ids 0 and 2 give three groups with an empty
		// middle one.
		m_grouped_parts = new List<DamagePart.GroupedParts>();
		for(int i = 0; i < m_parts.Length; i++){
			while(m_parts[i].groupId >= m_grouped_parts.Count){
				m_grouped_parts.Add(new DamagePart.GroupedParts());
			}
			m_grouped_parts[m_parts[i].groupId].Add(m_parts[i]);
		}

		// Index 0 is the fallback slot, and 1 to N are the groups in list order.
		m_fx_dmg = new EffectDamagePart[m_grouped_parts.Count+1];

	}

	/// <summary>
	/// With _revival true the current HP is kept; otherwise it is refilled to max. In both cases
	/// the state returns to IDLE and the death-finished flag is cleared.
	/// </summary>
	public void InitHeadQuater(bool _revival) {
		// 復活の場合
		if(_revival) {
		} else {
			m_hpcur	= m_hpmax;
		}

		stateMachine.ChangeState( UnitEnemyBase.eState.IDLE );
		m_dead_end	= false;
	}

	/// <summary>
	/// Unlike InitHeadQuater, this always refills HP and leaves m_dead_end as it is.
	/// </summary>
	public void	StandbyNextWave() {
		stateMachine.ChangeState( UnitEnemyBase.eState.IDLE );
		m_hpcur	= m_hpmax;
	}
	//------------------------------------------------------------------------------
	//
	//	エネミー最終的な状態.
	//　 ゲームの終了判断などに利用
	//	何か命が付いているならtrue.
	//	isDead true:死亡 false:死んでいない or 蘇生している途中
	//
	//------------------------------------------------------------------------------
	public override bool IsStateLiving() {
		// Only the two death states count as not living, so a unit in DAMAGED still keeps the game
		// going.
		UnitEnemyBase.eState current = stateMachine.stateCur;
		if(	current == eState.DEAD_DEF_BGN ||
			current == eState.DEAD_DEF_END ){
			return false;
		}
		return true;
	}
	//------------------------------------------------------------------------------
	//
	//	外部公開処理.
	//
	//------------------------------------------------------------------------------
	/// <summary>
	///  更新処理.
	/// </summary>
	public override void Run() {
		base.Run();
	}
	protected	override string GetAnimationNameByStateCur() {
		string str = null;
		m_animation_map.TryGetValue( stateMachine.stateCur, out str );
		
		return str;
	}
	public override void Damaged( DamageInfo _damage_info ) {
		ResumeAnimation();		// ダメージアニメを開始するためアニメを再開している
		// Reset before the null checks, so even a hit that is ignored clears it.
		m_damaged_stop_second = 0;		// キャラ共通の止め演出秒を参照
		
		if (_damage_info == null) {
			return;
		}
		// A hit without a main attacker is ignored before any effect, sound or state change.
		if(_damage_info.main_attacker == null){ return;}

		if ( IsStateDying() ) {
			return;
		}
		UnitBase.eAttackType attackType = _damage_info.attacktype;
		EffectDamageCombo(attackType);
		EffectDamageMain(_damage_info);

		if(this.m_hpcur > 0){
			// Passes the hit target's collider when there is one, so _effectDamagePart can flash
			// the matching part group.
			this.EffectDamagePart((_damage_info.target == null)? null : _damage_info.target.obj, _damage_info);
		}
		m_hit_cooldown = 7;

		UnitBase attacker = _damage_info.main_attacker;
		if(battleManager.pauseActvSkill == false){
			// No hit sound while an active skill pauses the battle; MAKIMONO and unlisted weapons
			// play nothing here.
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
		if(m_hpcur <= 0) {
			// HP at or below zero: death sound, immediate switch to the death state, and then the
			// flower and every leaf are told to die.
			SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_BRANCH_DEATH);
			stateMachine.ChangeStateImmediate(UnitEnemyBase.eState.DEAD_DEF_BGN);

			if(this.flower != null) {
				this.flower.SetDie();
			}
			foreach(BattleBlock leaf in leafs) {
				leaf.SetDie();
			}
			RequestDropItem();

			//メインアタッカー事情
			//このメソッドはメインアタッカーからしか呼ばれないが、
			//コストにスルこともあるので、念の為コストかどうかのチェックをしているが、
			//以下のコードをスルことはないだろう。
			if(_damage_info.main_attacker != null) {
				// RemoveFromTargetList returns the removed unit; a null result sends this to the
				// sub-headquarters branch with no finisher.
				UnitEnemyBase enemy = this.unitManager.RemoveFromTargetList(this);		// 目的キャラからはずす？
				// Finisher only when this was the last remaining wave target, removal returned
				// a unit and a player unit made the kill.
				if(	unitManager.waveTargetEnemies.Count == 0 &&
					enemy && _damage_info.main_attacker is TelvaTixBase
				  ) {	// WaveEnemy 0数は現在のターゲットだけ
					Debug.Log("It's main HeadQuoter !");
					this.battleManager.SetFinisher((TelvaTixBase)_damage_info.main_attacker);
					// メインアタッカーにフィニッシャーフラグを立てる
					((TelvaTixBase)_damage_info.main_attacker).SetFinisher();
					// The camera switches to MOVE_FINISH, with the finishing unit passed in.
					this.battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_FINISH, _damage_info.main_attacker);
				} else {
					Debug.Log("It's sub HeadQuoter !");
				}
			}


		} else {
			SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_BRANCH_DAMAGE);
			// Survived the hit: DAMAGED runs until its clip ends, then returns to IDLE.
			stateMachine.ChangeState( UnitEnemyBase.eState.DAMAGED );
		}

		// 花がダメージを受けていない
		m_flower_damaged = false;

		// ダメージゲージ更新
		if(m_hpbar_object != null){
			m_hpbar_object.Display(HpBar.eDispMode.BOSS);
		}
		battleManager.isBossDamaged = true;		// めちゃ短時間しか利用しない bit ....

	}

	private	void StmUpdateQuarterDamage() {
		// Checks the clip name first, so an end time left over from the previous clip does not
		// trigger the transition.
		if ( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( GetAnimationNameByStateCur() ) ) {
			// アニメーション終了を検知
			if ( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0f ) {
				if(isDeadEnd) {
					stateMachine.ChangeStateImmediate( UnitEnemyBase.eState.DEAD_DEF_BGN );
				} else {
					stateMachine.ChangeState( UnitEnemyBase.eState.IDLE );
				}
			}
		}
	}

	private void StmUpdateQuarterDeadBgn() {
		if ( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).IsName( GetAnimationNameByStateCur() ) ) {
			// アニメーション終了を検知
			if ( unitAnimation.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1.0f ) {
				// m_dead_end is set only here, after the death clip finishes, not at the moment HP
				// reaches zero.
				stateMachine.ChangeState( UnitEnemyBase.eState.DEAD_DEF_END );
				m_dead_end	= true;
			}
		}
	}
	protected override void		EffectDamageHit( DamageInfo _damage_info ) {
		Vector3 position = Vector3.zero;
		// A zero hit position is treated as none given, and the centre of checkedColliders entry 4
		// is used instead. A given position keeps its x and y, with z at 0, because position
		// starts as zero.
		if(_damage_info.hit_position != Vector3.zero){
			position = new Vector3(_damage_info.hit_position.x, _damage_info.hit_position.y,	position.z);
		} else {
			Vector3 point = transformex.transform.InverseTransformVector (((Collider2D)checkedColliders[4]).bounds.center);
			position = new Vector3(point.x, point.y, OKUtility.BATTLE_EFFECT_Z);
		}
		UnitBase.eHitEffectType hitEffectType = UnitBase.eHitEffectType.NONE;
		if( _damage_info.attack_collision != null )
		{
			hitEffectType = _damage_info.attack_collision.hit_effect_type;
		}
		// The type-specific spark is spawned only for types above NONE, using the path with the
		// Base suffix.
		if( hitEffectType > UnitBase.eHitEffectType.NONE )
		{
			string fullpath = System.String.Format( OKUtility.PATH_EFFECT_HIT_NORMALATTACK_HITXX, (int)hitEffectType, "Base");
			effectGenerator.ReservePreloaded( fullpath, position );
		}
		// Elemental hits use hit number 2 with the element name; non-elemental hits use 1.
		int hitno = 2; // hit0xは共通
		if( _damage_info.attackElementType == eUnitElementType.NONE )
		{
			hitno = 1;
		}
		string fullpathAttribute = System.String.Format( 
												OKUtility.PATH_EFFECT_HIT_NORMALATTACK_HITXX,
												(int)hitno,
												UnitBase.GetElementName(_damage_info.attackElementType));
		effectGenerator.ReservePreloaded( fullpathAttribute,
										position );

	}

	protected override void		CreateBattleEffectDamage( DamageInfo _damage_info ){
		int damage = (int)_damage_info.damage_hp;
		if(damage <= 0){
			return;
		}
		// At least one popup; the physics and element values are split evenly, so 2 displays of 80
		// physics give 40 each.
		int size = Mathf.Max(1, _damage_info.attack_collision.dmg_disp_count);
		for(var i = 0; i < size;i++){
			DamageInfo det = new DamageInfo();
			det.damage_hp_detail.physics = _damage_info.damage_hp_detail.physics / size;
			det.damage_hp_detail.element = _damage_info.damage_hp_detail.element / size;
			det.is_weakpoint = _damage_info.is_weakpoint;
			det.damage_hp_detail.coef = _damage_info.damage_hp_detail.coef;
			det.main_attacker = _damage_info.main_attacker;
			// The flower or trunk prefix follows det.is_weakpoint, which was copied from the input
			// just above.
			GameObject prefab_effect = preloader.LoadPrefab(
				(det.is_weakpoint ? OKUtility.PATH_BATTLE_EFFECT_BRANCH_FLOWER : OKUtility.PATH_BATTLE_EFFECT_BRANCH_TRUNK) + m_enemy_data.prefab_ab_path.Substring( m_enemy_data.prefab_ab_path.LastIndexOf( "/" ) + 1 ) ,
				effectGenerator.transformex.transform );

			// position は1024*1024座標 - > convert
			Vector3 p = transformex.transform.InverseTransformVector(_damage_info.hit_position);
			float z = unitImage.position.z / transformex.lossyScale.z + OKUtility.BATTLE_EFFECT_Z;
			prefab_effect.transform.localPosition	= new Vector3(p.x, p.y, z);
			
			SiegeDamage siege_damage = prefab_effect.GetComponent<SiegeDamage>();
			if(siege_damage != null){
				// Each popup gets the full damage and the max life.
				siege_damage.SetDamageValue(damage, lifeHpMax);
			}
		}

		EffectDamageHit(_damage_info);

	}

	/// <summary>
	/// Only stores the depth; nothing is repositioned here.
	/// </summary>
	public override void SetDepth(float _depth) {
		depth = _depth;
	}

	public override List<Vector3> GetWeakPointWorldPosition()
	{
		List<Vector3> list = new List<Vector3> ();
		// One entry: the world position of the flower picked in Init.
		list.Add(flowers[flower_num].transform.position);
		return list;
	}
	public override bool HasWeakpoint(){
		// Uses the chosen index; returns false if no flower was collected.
		return (flower_num < flowers.Count && flowers[flower_num] != null);
	}
	public override void EffectDamagePart(Collider2D col, DamageInfo _dmg_info){
		int size = 1;
		if(_dmg_info.attack_collision != null){
			size = _dmg_info.attack_collision.dmg_disp_count;
		}
		for(int i = 0;i < size;i++){
			// Flashes are staggered by hitstop_power per display; a zero delay runs the flash at
			// once inside StartCoroutine.
			StartCoroutine(this._effectDamagePart(col, i * _dmg_info.hitstop_power));
		}

	}
	private IEnumerator _effectDamagePart(Collider2D col, float _delay){
		if( _delay > 0){
			yield return new WaitForSeconds(_delay);
		}
		if(col != null && m_grouped_parts != null){
			//col のパーツを探す
			int cnt = 1;
			// cnt starts at 1 to skip the fallback slot; the first group colliding with col gets
			// its cached effect restarted.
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
			// With no collider or no matching group, slot 1 flashes with the first group's
			// sprites.
			if(m_fx_dmg[1] == null){
				m_fx_dmg[1] = this.gameObject.AddComponent<EffectDamagePart>();
				m_fx_dmg[1].Init(m_grouped_parts[0].GetSprites());
			}
			m_fx_dmg[1].Init();
			yield break;
		}
		//仕方ないのでO番で特殊エフェクトだす
		if(m_fx_dmg[0] == null){
			// Slot 0, using the unit's whole sprite set, is reached only when m_grouped_parts is
			// null.
			m_fx_dmg[0] = this.gameObject.AddComponent<EffectDamagePart>();
			m_fx_dmg[0].Init( m_sprites);
		}
		m_fx_dmg[0].Init();
	}
}
