/*
 * Runs a battle unit whose decisions come from a loaded AI script. InitAI loads the script bytes
 * into an AIBrain on the same GameObject and only then enables it, so that each Run ticks the
 * brain before the base unit update. Damage and animation callbacks are passed on to the brain.
 * The brain calls back through the IAIApi members to read HP percentages, search for targets,
 * move, flinch and switch state by name. Several state handlers are overridden: idle does nothing,
 * down-idle freezes its animation after one full play, and the first post-down phase waits before
 * playing a reverse sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class TelvaTixScripted : TelvaTixBase, AIBrain.IAIApi
{
    /// <summary>
    /// Passed as the second blow parameter when a down starts; public so each instance can set its
    /// own distance.
    /// </summary>
    public float downRange = 300f;
    /// <summary>
    /// Set only at the end of InitAI; until then Run skips the brain entirely.
    /// </summary>
    private bool m_ai_enabled = false;
    private AIBrain m_brain = null;
    /// <summary>
    /// Latches once the down-idle animation has played past its first loop, so later frames just
    /// keep its speed at zero.
    /// </summary>
    private bool m_idle_over = false;
    /// <summary>
    /// While false, the down-idle handler keeps the animation frozen; once true that handler does
    /// nothing.
    /// </summary>
    public bool standUpReady = false;
    /// <summary>
    /// True until the first post-down phase has waited out m_reverse_se_wait; after that, post-down
    /// falls through to the base handler.
    /// </summary>
    private bool m_is_first_downpost = true;
    /// <summary>
    /// Seconds counted down in the first post-down phase before the reverse sound plays.
    /// </summary>
    private float m_reverse_se_wait = 0.7f;
    /// <summary>
    /// When not NONE, this id replaces the random pick for ARTS voice requests.
    /// </summary>
    public VoiceSoundController.VoiceId forceArtsSounds = VoiceSoundController.VoiceId.NONE;
    /// <summary>
    /// Voice ids consumed front to back by StateTalking, one for each sound request.
    /// </summary>
    public List<int> serif = new List<int>();

    /// <summary>
    /// Destroys the HP bar object left by base initialization and clears the field so it no longer
    /// points at a destroyed object.
    /// </summary>
    public override void Init(bool _is_enemy, GameClass.BattlePlayerUnit _player_data)
    {
        base.Init(_is_enemy, _player_data);
        Object.Destroy(this.m_hpbar_object.gameObject);
        this.m_hpbar_object = null;
    }

    /// <summary>
    /// A missing script logs a warning and loads "Ai/dummy" instead. An existing AIBrain is reused
    /// rather than adding a second one. The bytes are loaded before Init, and the enabled flag is
    /// set last.
    /// </summary>
    public void InitAI(string scriptPath)
    {
        TextAsset textAsset = ResourceManager.LoadToLocal<TextAsset>(scriptPath);
        if (textAsset == null)
        {
            Debug.LogWarning("AI Script not found, loading dummy script instead.");
            textAsset = ResourceManager.LoadToLocal<TextAsset>("Ai/dummy");
        }
        this.m_brain = this.gameObject.GetComponent<AIBrain>();
        if (this.m_brain == null)
        {
            this.m_brain = this.gameObject.AddComponent<AIBrain>();
        }
        this.m_brain.LoadScript(textAsset.bytes);
        this.m_brain.Init(this, string.Empty);
        this.m_ai_enabled = true;
    }

    /// <summary>
    /// Moves only when a target exists, but never toward it: the step follows the facing. Example:
    /// speed 2 facing LEFT gives -2 * MOVE_SPEED_COEF * delta time on x, and always 0 on y.
    /// </summary>
    protected override void MoveProc(UnitBase _target)
    {
        if (_target != null)
        {
            float setX;
            if (this.moveDirection == UnitBase.eMoveDirection.LEFT)
            {
                setX = -this.moveSpeed;
            }
            else
            {
                setX = this.moveSpeed;
            }
            setX *= UnitBase.MOVE_SPEED_COEF;
            setX *= this.m_delta_time;
            RestrictMove(setX, 0f);
        }
    }

    /// <summary>
    /// The brain sees this hit's damage info before the base damage processing runs.
    /// </summary>
    public override void PostDamage()
    {
        this.m_brain.Damage(this.m_damage_info);
        base.PostDamage();
    }

    /// <summary>
    /// The brain runs first, so the base update already sees any state change the brain requested
    /// this frame.
    /// </summary>
    public override void Run()
    {
        if (this.m_ai_enabled)
        {
            this.m_brain.Run();
        }
        base.Run();
    }

    /// <summary>
    /// childIndex is ignored; every callback goes to the brain by its number alone.
    /// </summary>
    public override void OnCallback(int cb, int childIndex)
    {
        this.m_brain.Callback(cb);
    }

    /// <summary>
    /// Left empty so the unit takes no idle action of its own; movement and attacks come through
    /// the brain's API calls.
    /// </summary>
    protected override void StmHeroUpdateIdle()
    {
    }

    /// <summary>
    /// Always false, so the unit never enters the base defensive mode.
    /// </summary>
    protected override bool CheckDefensiveMode()
    {
        return false;
    }

    /// <summary>
    /// Down HP is zeroed on entry. The blow uses 1.5, downRange and 240 with the current flinch
    /// info, and depth resets to 0.
    /// </summary>
    protected override void StmHeroEnterDownStart()
    {
        StmBaseEnter();
        this.m_downhp_cur = 0f;
        SetBlowParam(1.5f, this.downRange, 240f, this.flinchInfo);
        this.depthAdjuster.ResetDepth(0f);
    }

    /// <summary>
    /// With standUpReady false: the animation plays until the DOWN_IDLE state passes normalized
    /// time 1, then its speed is set to 0 and re-set to 0 every frame after.
    /// </summary>
    protected override void StmHeroUpdateDownIdle()
    {
        if (!this.standUpReady)
        {
            if (!this.m_idle_over)
            {
                AnimatorStateInfo currentAnimatorStateInfo = this.m_anim.GetCurrentAnimatorStateInfo(0);
                if (currentAnimatorStateInfo.IsName(ANIM_NAME_DOWN_IDLE) && currentAnimatorStateInfo.normalizedTime > 1f)
                {
                    ChangeAnimationSpeed(0f, true);
                    this.m_idle_over = true;
                }
            }
            else
            {
                ChangeAnimationSpeed(0f, true);
            }
        }
    }

    /// <summary>
    /// Push direction: a boss attacker whose collider 4 lies left of this unit pushes +1 (right). A
    /// non-boss attacker pushes +1 only when it faces RIGHT. m_flinch_inverse flips the sign.
    /// </summary>
    protected override void StmHeroUpdateFlinchExe()
    {
        if (this.m_frinch_time > 0f)
        {
            float num = 1f;
            if (this.flinchInfo != null && this.flinchInfo.attacker != null)
            {
                if (this.flinchInfo.attacker.isBoss)
                {
                    num = ((this.flinchInfo.attacker.checkedColliders[4].bounds.center.x < this.transformex.position.x) ? 1f : -1f);
                }
                else
                {
                    num = ((this.flinchInfo.attacker.moveDirection != UnitBase.eMoveDirection.RIGHT) ? -1f : 1f);
                }
            }
            if (this.m_flinch_inverse)
            {
                num = -num;
            }
            this.RestrictMove(num * OKUtility.KNOCKBACK_DISTANCE_IN_ONE_SECOND * this.m_delta_time, 0f);
        }
        else
        {
            this.flinchInfo.Clear();
            this.m_flinch_inverse = false;
            this.m_rest_attack_wait_time = OKUtility.WAIT_AFTER_FLINCH;
            this.stateMachine.ChangeState(TelvaTixBase.eState.IDLE, false);
        }
        // Clamped at zero so the else branch sees exactly 0 rather than a negative time.
        this.m_frinch_time -= this.m_delta_time;
        this.m_frinch_time = Mathf.Max(0f, this.m_frinch_time);
    }

    /// <summary>
    /// The first post-down phase only waits 0.7 s and then plays the delayed reverse sound; the
    /// base post-down handling starts on the frame after that.
    /// </summary>
    protected override void StmUpdateDownPost()
    {
        if (this.m_is_first_downpost)
        {
            this.m_reverse_se_wait -= this.m_delta_time;
            if (this.m_reverse_se_wait < 0f)
            {
                this.m_is_first_downpost = false;
                GlobalObject.Instance.soundManager.PlaySEDelayed("Sounds/SE/Flashback", "SE_DownReverse", false, 1f, 0f, null);
            }
        }
        else
        {
            base.StmUpdateDownPost();
        }
    }

    /// <summary>
    /// Sound and visual are independent. Sound plays and removes the head of serif only when the
    /// queue is non-empty, so each line plays at most once.
    /// </summary>
    public override void StateTalking(bool visual = false, bool sound = false)
    {
        if (sound && this.serif.Count > 0)
        {
            SoundUtil.PlayUnitVoiceById(this.m_player_data.unit_id, this.serif[0], false);
            this.serif.RemoveAt(0);
        }
        if (visual)
        {
            this.stateMachine.ChangeState(TelvaTixBase.eState.TALKING, false);
        }
    }

    /// <summary>
    /// The group picks an id, randomly from its list where there is one. An empty attack list
    /// returns NONE before any roll. Unlisted groups stay NONE.
    /// </summary>
    public override VoiceSoundController.VoiceId PlayVoice(SoundInfo.eBattleVoiceGroup _voiceId, float play_rate = 1f)
    {
        VoiceSoundController.VoiceId voiceId = VoiceSoundController.VoiceId.NONE;
        switch (_voiceId)
        {
            case SoundInfo.eBattleVoiceGroup.START:
                voiceId = VoiceSoundController.battleStartVoiceIDList[Random.Range(0, VoiceSoundController.battleStartVoiceIDList.Count)];
                break;
            case SoundInfo.eBattleVoiceGroup.ATTACK:
                {
                    List<VoiceSoundController.VoiceId> battleAttackVoiceList = this.m_voice_sound_controller.GetBattleAttackVoiceList();
                    if (battleAttackVoiceList.Count == 0)
                    {
                        return VoiceSoundController.VoiceId.NONE;
                    }
                    voiceId = battleAttackVoiceList[Random.Range(0, battleAttackVoiceList.Count)];
                    break;
                }
            case SoundInfo.eBattleVoiceGroup.DAMAGE:
                voiceId = VoiceSoundController.battleDamageVoiceIDList[Random.Range(0, VoiceSoundController.battleDamageVoiceIDList.Count)];
                break;
            case SoundInfo.eBattleVoiceGroup.ARTS:
                {
                    if (this.forceArtsSounds != VoiceSoundController.VoiceId.NONE)
                    {
                        voiceId = this.forceArtsSounds;
                        break;
                    }
                    voiceId = VoiceSoundController.battleArtsVoiceIDList[Random.Range(0, VoiceSoundController.battleArtsVoiceIDList.Count)];
                    break;
                }
            case SoundInfo.eBattleVoiceGroup.DEAD:
                voiceId = VoiceSoundController.VoiceId.BATTLE_DEAD;
                break;
            case SoundInfo.eBattleVoiceGroup.BUFF:
                voiceId = VoiceSoundController.VoiceId.BATTLE_BUFF;
                break;
            case SoundInfo.eBattleVoiceGroup.DEBUFF:
                voiceId = VoiceSoundController.VoiceId.BATTLE_DEBUFF;
                break;
            case SoundInfo.eBattleVoiceGroup.WIN:
                voiceId = VoiceSoundController.VoiceId.BATTLE_LAST_ATTACK_WIN;
                break;
            case SoundInfo.eBattleVoiceGroup.LOSE:
                voiceId = VoiceSoundController.VoiceId.BATTLE_LAST_DEAD_LOSE;
                break;
        }
        // Chance gate: with play_rate 0.3 and a roll of 0.5, nothing plays. With the default 1, no
        // roll in [0,1] exceeds it.
        float num = Random.Range(0f, 1f);
        if (play_rate < num)
        {
            return VoiceSoundController.VoiceId.NONE;
        }
        if (voiceId != VoiceSoundController.VoiceId.NONE && this.m_voice_sound_controller != null)
        {
            this.m_voice_sound_controller.PlayVoice(voiceId, false);
            return voiceId;
        }
        return VoiceSoundController.VoiceId.NONE;
    }

    protected override void StmHeroUpdateAttackExec()
    {
        this.m_atk_controller.Run();
        if (this.m_atk_controller.IsNeedChangeAnimation())
        {
            if (this.m_atk_controller.IsNeedCheckTargetExist())
            {
                // The search radius adds collider 4's radius to the attack range, so range is
                // measured from the body's edge.
                float rangeRadius = this.m_attack_range + this.checkedColliders[4].radius;
                this.m_attack_target = SearchAttackTargetByRange(rangeRadius, true, null, false, false);
                if (!this.m_attack_target.IsValid())
                {
                    // With no target at an animation change, the attack is abandoned to MOVE_WAIT
                    // rather than IDLE.
                    this.stateMachine.ChangeState(TelvaTixBase.eState.MOVE_WAIT, false);
                    return;
                }
                AttackDirection();
            }
            UpdateAnimation();
            this.m_atk_controller.ResetChangeAnimationFlag();
        }
        if (this.m_atk_controller.IsFinishAttack())
        {
            // After an attack, the next target must lie within the cancel range of the last
            // collision used; otherwise the unit returns to IDLE.
            float rangeRadius2 = this.m_atk_controller.GetAtkCancelRange(this.m_last_normal_atk_collision_index);
            this.m_attack_target = SearchAttackTargetByRange(rangeRadius2, true, null, false, false);
            if (!this.m_attack_target.IsValid())
            {
                this.stateMachine.ChangeState(TelvaTixBase.eState.IDLE, false);
                return;
            }
            AttackDirection();
        }
    }

    /// <summary>
    /// Sets up the launch vector scaled by MOVE_SPEED_COEF and gravity, and faces RIGHT. A zero
    /// shot power goes straight to IDLE; any other power leaves the state as it was.
    /// </summary>
    public override void SetUnitInitialParam(Vector2 _shot_power, bool _need_anim = true, bool _skill_shot = false)
    {
        this.m_dead_end = false;
        this.m_shot_speed_coef = UnitBase.MOVE_SPEED_COEF;
        this.m_shot_move_vector = _shot_power * this.m_shot_speed_coef;
        this.m_shot_gravity_value = OKUtility.GRAVITY_DEFAULT * this.m_shot_gravity_coef;
        SetDirection(UnitBase.eMoveDirection.RIGHT, false);
        if (_shot_power == Vector2.zero)
        {
            this.stateMachine.ChangeState(TelvaTixBase.eState.IDLE, false);
        }
    }

    #region IAIApi Members

    public BattleManager GetBattleManager()
    {
        return battleManager;
    }

    /// <summary>
    /// Percentage of life rounded up. Example: 1 of 3 HP gives 33.33, reported as 34; 0 HP gives 0.
    /// </summary>
    public int GetHp()
    {
        return (int)Mathf.Ceil(this.lifeHp * 1f * 100f / (this.lifeHpMax * 1f));
    }

    public int GetDownHp()
    {
        return (int)Mathf.Ceil(this.downHp * 1f * 100f / (this.downHpMax * 1f));
    }

    /// <summary>
    /// Refills down HP to its maximum.
    /// </summary>
    public void ResetDownHp()
    {
        m_downhp_cur = m_downhp_max;
    }

    /// <summary>
    /// Returns the configured maximum rest time, not the time remaining.
    /// </summary>
    public float GetDownTime()
    {
        return m_down_resttime_max;
    }

    public int GetLifeHpMax()
    {
        return (int)this.lifeHpMax;
    }

    public float GetDownHpMax()
    {
        return this.m_downhp_max;
    }

    /// <summary>
    /// Checks only the stored target's validity; no distance is recomputed here.
    /// </summary>
    public bool IsTargetInRange()
    {
        if (this.m_attack_target.IsValid())
            return true;
        Debug.Log("IsTargetInRange: no target found");
        return false;
    }

    public bool IsTargetBehind()
    {
        return false;
    }

    public override UnitBase GetMainTarget()
    {
        if (this.m_attack_target.IsValid())
            return this.m_attack_target.unit;
        return null;
    }

    public int NeedBackStep()
    {
        return 0;
    }

    public UnitManager GetUnitManager()
    {
        return this.unitManager;
    }

    public float GetAttackWaitTime()
    {
        return this.m_attack_waittime;
    }

    public int GetAction()
    {
        return 0;
    }

    public int CheckSituation(int p, int p2 = 0)
    {
        return 0;
    }

    public UnitBase.eMoveDirection GetDirection()
    {
        return this.moveDirection;
    }

    public bool IsLocked()
    {
        return false;
    }

    public List<UnitBase> GetAttackTargets()
    {
        return null;
    }

    public float GetMoveSpeed()
    {
        return this.moveSpeed;
    }

    public BattleCamera GetBattleCamera()
    {
        return this.battleCamera;
    }

    /// <summary>
    /// The string must match an eState member name exactly; otherwise Enum.Parse throws
    /// ArgumentException.
    /// </summary>
    public void Trigger(string s)
    {
        this.stateMachine.ChangeState((TelvaTixBase.eState)System.Enum.Parse(typeof(TelvaTixBase.eState), s), false);
    }

    public void Flag(string s, bool b)
    {
    }

    /// <summary>
    /// First searches within the attack range. With no hit, it repeats the search with a 999999
    /// radius and the fourth flag set.
    /// </summary>
    public void SearchTarget(int i)
    {
        this.m_attack_target = SearchAttackTargetByRange(m_attack_range, true, null, false, false);
        if (m_attack_target.IsValid())
            return;

        // No targets, make search less strict
        this.m_attack_target = SearchAttackTargetByRange(999999, true, null, true, false);
    }

    /// <summary>
    /// Toggles every sphere collider together; there is no per-collider control.
    /// </summary>
    public void EnableCollision(bool on)
    {
        foreach (CircleCollider2D circleCollider2D in this.m_sphere_colliders) {
            circleCollider2D.enabled = on;
        }
    }

    public void SetFlyPosition(float f)
    {
    }

    public void SetFly(bool b, float f, int i)
    {
    }

    public void SetTarget(int i, bool b1, bool b2)
    {
    }

    /// <summary>
    /// The distance argument is ignored. The step comes from MoveProc, which does nothing when
    /// there is no target unit.
    /// </summary>
    public void Move(float f)
    {
        this.MoveProc(this.m_attack_target.unit);
    }

    public void EnablePart(int i, bool b)
    {
    }

    public void AddThrow(string s)
    {
    }

    public void AddAttack(string s)
    {
    }

    public void SetAction(int i)
    {
    }

    public void Attack()
    {
    }

    public void Death()
    {
    }

    public void SetMove(float f1, float f2, int i)
    {
    }

    public void DownEffect()
    {
    }

    public void RemoveDamageParts()
    {
    }

    public void SetAttackRange(int i1, int i2)
    {
    }

    public void SetAttackWaitTime(float f)
    {
    }

    public void SetLineIndex(int i)
    {
    }

    public void Flip()
    {
    }

    public void SetSpeed(float f1, float f2)
    {
    }

    public void FreezeTarget(int i1, int i2, bool b)
    {
    }

    public void CancelThrow()
    {
    }

    public void UpdateAttackTarget()
    {
    }

    public void AddDummy(string s)
    {
    }

    public void CancelMove()
    {
    }

    public void InitColorize(Color c)
    {
    }

    /// <summary>
    /// The last unit in enemyUnits is used as the attacker. The magnitude of i1 is thousandths of a
    /// second, and its sign sets inverse: -1500 gives 1.5 with inverse true. i2 and b are ignored.
    /// </summary>
    public void ForceFlinch(int i1, int i2, bool b)
    {
        this.ForceFlinch(this.unitManager.enemyUnits[this.unitManager.enemyUnits.Count - 1], Mathf.Abs(i1) / 1000f, i1 < 0);
    }

    public void Spawn(string s, int i1, int i2)
    {
    }

    public void SetFloat(bool b, float f, int i)
    {
    }

    public void SetRush()
    {
    }

    public void StartRush()
    {
    }

    public void RequestControl(bool on)
    {
    }

    public void InitiateBirth(int p = 0)
    {
    }

    public void StartHoming(bool p)
    {
    }

    public void SetBlock(bool on)
    {
    }

    public void AddElement(AIElement e)
    {
    }

    /// <summary>
    /// Explicit interface members forward to the unit's own alteration methods with the same
    /// arguments.
    /// </summary>
    void AIBrain.IAIApi.ApplyAlteration(int _id, UnitBase _attacker, int _value, int _spread)
    {
        ApplyAlteration(_id, _attacker, _value, _spread);
    }

    void AIBrain.IAIApi.ClearAlteration(int _id, UnitBase _attacker, int _spread)
    {
        ClearAlteration(_id, _attacker, _spread);
    }

    public System.Collections.Generic.List<GameClass.UnitAttackCollision> GetCollisions() { return null; }
    public void SetCollisionIndex(int i) {}

    #endregion

}
