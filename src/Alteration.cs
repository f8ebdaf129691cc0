/*
 * Models a timed status effect on a battle unit: a template is cloned, bound to a unit with Init,
 * ticked by Run each frame, and ended either by expiry or by Cancel. Init applies every action
 * descriptor once, which turns damage and miss parameters into fixed values from the attacker and
 * the target. Run fires periodic instant actions through the controller and, on expiry, calls
 * Clear and may chain a follow-up alteration by its post id. The effect helpers spawn and place
 * the visual effects and pass the looping effect to and from the caller.
 */
using UnityEngine;

[System.Serializable]
public class Alteration
{
    [System.Serializable]
    public class AlterationDescriptor
    {
        public ALTERATION_TYPE type;
        public ALTERATION_TIMING_TYPE timing;
        public ALTERATION_EXECUTION_TYPE execution;
        public UnitBase.eUnitElementType element;
        /// <summary>
        /// Apply reads index 0 as the amount and index 1 as a mode flag (DAMAGE) or a range percent
        /// (MISS), and it rewrites index 0 in place, so each live alteration needs its own copy.
        /// </summary>
        public int[] parameters;

        /// <summary>
        /// Copies the parameter array element by element, so the in-place rewrite in Apply on a
        /// clone leaves the template's values unchanged. A null parameters array throws here.
        /// </summary>
        public AlterationDescriptor Clone()
        {
            AlterationDescriptor desc = new AlterationDescriptor();
            desc.type = type;
            desc.timing = timing;
            desc.execution = execution;
            desc.element = element;
            desc.parameters = new int[parameters.Length];
            for (int i = 0; i < parameters.Length; ++i)
            {
                desc.parameters[i] = parameters[i];
            }
            return desc;
        }
        /// <summary>
        /// Called once per descriptor from Init, whatever its timing or execution type.
        /// </summary>
        public void Apply(UnitBase _unit, UnitBase _attacker)
        {
            //状態変更バフデバフの効果量の対応
            //適用のタイミングで、攻撃側の属性攻撃力に％をかけて、効果量（固定値）に変換しているので、効果量の増減の影響は適用のタイミングで反映される
            //（バフデバフ時点での攻撃側の効果量で決着する）
            if ((type == ALTERATION_TYPE.DAMAGE))
            {
                // Example: attackPower 200 with parameters[0] 30 gives work 60 before any element
                // correction. Any other value of parameters[1] leaves parameters[0] unchanged.
                if (parameters[1] == 1)
                {
                    float work = _attacker.attackPower * ((parameters[0] * 1.0f) / 100.0f);
                    // Only the element values from FIRE upward in the enum get the element
                    // correction.
                    if (element >= UnitBase.eUnitElementType.FIRE)
                    {
                        if (_unit is TelvaTixBase)
                        {
                            // The damage is cut only when the unit carries a shield and its own
                            // element equals this descriptor's element. cutRate then becomes 1 -
                            // atk_element_rate, so work 60 with a rate of 0.25 ends at 45. Any
                            // other weapon or element keeps cutRate at 1.
                            float cutRate = 1.0f;
                            float atk_elementRate = (_unit as TelvaTixBase).m_player_data.atk_element_rate;
                            if ((_unit as TelvaTixBase).weaponType == UnitBase.eWeapon.SHIELD)
                            {
                                //装備者の属性を防御（受ける側）
                                if (_unit.elementType == element)
                                {
                                    cutRate *= (1.0f - atk_elementRate);
                                }
                            }

                            work *= cutRate;
                        }
                        else if (_unit is UnitEnemyBase)
                        {
                            //(x2)不思議な補正がかかっているけど、3倍計算と合わせるため
                            work *= _unit.elementRegistTable[(int)element] * 2;
                        }
                    }

                    // The cast truncates toward zero and replaces the percent with the fixed
                    // amount, so 45.9 is stored as 45.
                    parameters[0] = (int)work;
                }
            }
            if ((type == ALTERATION_TYPE.ATTACK_SPEED) || (type == ALTERATION_TYPE.MOVE_SPEED))
            {
                // Speed is refreshed both here and in Clear, so the unit's speed is recomputed
                // whenever a speed alteration starts or ends.
                _unit.RefreshSpeed();
            }
            if ((type == ALTERATION_TYPE.STOP) || (type == ALTERATION_TYPE.FREEZE))
            {
                _unit.RefreshSpeed();
                // STOP and FREEZE also force the unit into its idle-stop state. Clear only
                // refreshes speed and does not leave that state itself.
                _unit.StateIdleStop();
            }
            if (type == ALTERATION_TYPE.MISS)
            {
                // Adds a share of the target's attackRange to the miss chance: base 20 with
                // attackRange 150 and parameters[1] 10 gives 20 + 15 = 35. The cast truncates the
                // whole product after the division, and the clamp keeps the result within 0 to
                // 100.
                parameters[0] = parameters[0] + (int)(_unit.attackRange * (parameters[1] * 1.0f) / 100.0f);
                parameters[0] = Mathf.Clamp(parameters[0], 0, 100);
            }
            // UpdateFace runs after every Apply, whatever the type.
            _unit.UpdateFace();
        }
        /// <summary>
        /// Undoes only the speed side effects. The DAMAGE and MISS rewrites of parameters are kept.
        /// </summary>
        public void Clear(UnitBase _unit)
        {
            if ((type == ALTERATION_TYPE.ATTACK_SPEED) || (type == ALTERATION_TYPE.MOVE_SPEED))
            {
                _unit.RefreshSpeed();
            }
            if ((type == ALTERATION_TYPE.STOP) || (type == ALTERATION_TYPE.FREEZE))
            {
                _unit.RefreshSpeed();
            }
        }
    }

    [System.Serializable]
    public struct AlterationGroup
    {
        public ALTERATION_GROUP id;
        public int priority;
    }

    public enum ALTERATION_GROUP
    {
        NONE,
        BURN,
        ICE,
        POISON,
    }

    [System.Serializable]
    public struct AlterationEffect
    {
        public ALTERATION_EFFECT_TYPE type;
        public ALTERATION_EFFECT_ANCHOR anchor;
        public string path;
        public int index;
    }

    public enum ALTERATION_OVERWRITE
    {
        IGNORE,
        ALLOW,
    }

    public enum ALTERATION_EFFECT_ANCHOR
    {
        NONE,           //設定なし
        BUFF_CHILD,     //状態変更用ワールド原点の子にする
        BUFF_FOLLOW,    //ワールド原点の子にして、ワールド原点に追従する
        FEET_CHILD,     //足元（なので＋高さはユニットによる）の子にする
        FEET_FOLLOW,    //足元の子にして、足元に追従する
        SAME_AS_CHILD,  //CSVのターゲット情報に従って、子供にする
        SAME_AS_FOLLOW, //CSVのターゲット情報に従って、子供にして、追従する
    }

    public enum ALTERATION_EFFECT_TYPE
    {
        LOCAL,
        SHARED,
    }

    public enum ALTERATION_TYPE
    {
        NONE,
        ELEMENT_RATIO,
        DAMAGE,
        ARTS_BLOCK,
        ATTACK_SPEED,
        MOVE_SPEED,
        WEAKNESS,
        STOP,
        MISS,
        DOWN_DAMAGE,
        FORCE_DOWN,
        RECOVER,
        FREEZE,
        ATTACK_RATE,
        ELEMENT_ATTACK_RATE,
        DEFENSE_RATE,
        CLEAR,
        HEAL,
        HEAL_FROM_HP,
        BUFF_ATTACK_SPEED,
        BUFF_MOVE_SPEED,
        ELEMENT_ATTACK_CUT,
        PHYSIC_ATTACK_CUT,
        DOOM,
        CRITICAL_RATE,
        ENERGY_CONVERT,
        ENERGY_DROP,
        AIR_BONUS,
        MAX,
    }

    public enum ALTERATION_CANCEL_TYPE
    {
        NONE,
        HEAL,
        WATER_DAMAGE,
        FIRE_DAMAGE,
        ARTS,
        DAMAGE,
        DOWN,
    }

    [System.Serializable]
    public struct AlterationModifier
    {
        public MODIFIER_TYPE type;
        public int param;
    }

    public enum MODIFIER_TYPE
    {
        OPTION,
        BOSS,
    }

    [System.Serializable]
    public class AlterationCancel
    {
        public ALTERATION_CANCEL_TYPE trigger;
        public int counter;
        public int post;
        private int m_counter;

        /// <summary>
        /// Counts this event first and then compares. A counter of 3 cancels on the third matching
        /// event, and a counter of 0 or 1 cancels on the first.
        /// </summary>
        public bool Check()
        {
            ++m_counter;
            return (m_counter >= counter);
        }
        public AlterationCancel Clone()
        {
            AlterationCancel cancel = new AlterationCancel();
            cancel.trigger = trigger;
            cancel.counter = counter;
            cancel.post = post;
            m_counter = 0;
            return cancel;
        }
    }

    public enum ALTERATION_TIMING_TYPE
    {
        NONE,
        START,
        END,
        ATTACK,
        PERIODIC,
    }

    public enum ALTERATION_EXECUTION_TYPE
    {
        INSTANT,
        CONTINUOUS,
        WEAKNESS,
    }

    public enum VOICE_TYPE
    {
        NONE,
        BUFF,
        DEBUFF,
    }

    public const int MAIN_PARAMETER = 0;

    public string name;
    public int id;
    /// <summary>
    /// Run counts duration and period down with Time.deltaTime, optionally scaled, so both are in
    /// game seconds. A value of 0 disables that timer.
    /// </summary>
    public float duration;
    public float period;
    public float value;
    public ALTERATION_OVERWRITE sameId;

    /// <summary>
    /// When set, Run multiplies the frame time by the unit controller's attackSpeed, so a faster
    /// attack speed also runs these timers faster.
    /// </summary>
    public bool useSpeedModifiers;
    public AlterationDescriptor[] actions;
    public AlterationCancel[] canceledBy;
    public AlterationEffect[] startEffect;
    public AlterationEffect loopEffect;
    public AlterationEffect endEffect;
    public AlterationGroup group;
    public AlterationModifier[] shortener;
    public AlterationModifier[] resistance;
    /// <summary>
    /// Id of the alteration applied through the controller when this one expires by its timer. Zero
    /// or below means none.
    /// </summary>
    public int post;

    public VOICE_TYPE voice;
    public TelvaTixBase.eFace face;

    /// <summary>
    /// Remaining time. Clear sets it to exactly 0, which is the value IsFinished tests.
    /// </summary>
    private float m_timer;
    private float m_damage_coef;
    private float m_period_timer;

    private AlterationController m_controller;
    private UnitBase m_unit;
    private UnitBase m_attacker;

    /// <summary>
    /// Looping effect object. Clear destroys it unless it was taken with GetLoopEffect first.
    /// </summary>
    private GameObject m_effect_loop;

    //==================================================
    /// <summary>
    /// 複製
    /// </summary>
    /// <returns></returns>
    public Alteration Clone()
    {
        // Builds an independent live instance. Actions and cancel entries are cloned, and the
        // modifier arrays are copied element by element as structs, but startEffect shares the
        // same array reference. Both timers start at duration and period. A null actions,
        // canceledBy, shortener or resistance array throws.
        Alteration alt = new Alteration();
        alt.name = name;
        alt.id = id;
        alt.duration = duration;
        alt.period = period;
        alt.value = value;
        alt.sameId = sameId;
        alt.useSpeedModifiers = useSpeedModifiers;
        alt.actions = new AlterationDescriptor[actions.Length];
        for (int i = 0; i < actions.Length; ++i)
        {
            alt.actions[i] = actions[i].Clone();
        }
        alt.canceledBy = new AlterationCancel[canceledBy.Length];
        for (int j = 0; j < canceledBy.Length; ++j)
        {
            alt.canceledBy[j] = canceledBy[j].Clone();
        }
        alt.startEffect = startEffect;
        alt.loopEffect = loopEffect;
        alt.endEffect = endEffect;
        alt.group = group;
        alt.shortener = new AlterationModifier[shortener.Length];
        for (int k = 0; k < shortener.Length; ++k)
        {
            alt.shortener[k] = shortener[k];
        }
        alt.resistance = new AlterationModifier[resistance.Length];
        for (int l = 0; l < resistance.Length; ++l)
        {
            alt.resistance[l] = resistance[l];
        }
        alt.post = post;
        alt.m_timer = duration;
        alt.m_period_timer = period;

        alt.voice = voice;
        alt.face = face;

        return alt;
    }

    //==================================================

    public float damageCoef
    {
        get { return m_damage_coef; }
        set { m_damage_coef = value; }
    }
    public float timeRemaining
    {
        get { return m_timer; }
    }

    //==================================================
    public void Init(AlterationController _controller, UnitBase _unit, UnitBase _attacker)
    {
        // Must run before Run, Execute, Cancel or PlayEffect, because they use the stored
        // controller and units.
        m_controller = _controller;
        m_unit = _unit;
        m_attacker = _attacker;
        for (int i = 0; i < actions.Length; ++i)
        {
            actions[i].Apply(_unit, _attacker);
        }
    }

    private static System.Action<GameObject> ako;

    public void Execute(ALTERATION_TIMING_TYPE filter)
    {
        for (int i = 0; i < actions.Length; ++i)
        {
            // Only INSTANT descriptors whose timing matches the filter are forwarded. CONTINUOUS
            // and WEAKNESS descriptors are skipped here.
            if ((actions[i].timing == filter) && (actions[i].execution == ALTERATION_EXECUTION_TYPE.INSTANT))
            {
                m_controller.ExecuteInstantAction(actions[i], m_attacker, this);
            }
        }
    }

    public void Run()
    {
        float delta = Time.deltaTime;
        if (useSpeedModifiers)
        {
            // Example: an attackSpeed of 1.5 makes a 3-second duration end after 2 seconds.
            delta *= m_unit.alterationController.attackSpeed;
        }

        // The period timer only counts while positive, so a period of 0 never fires PERIODIC
        // actions. After firing it restarts at the full period, and any overshoot past zero is
        // dropped.
        if (m_period_timer > 0.0f)
        {
            m_period_timer -= delta;
            if (m_period_timer <= 0.0f)
            {
                m_period_timer = period;
                Execute(ALTERATION_TIMING_TYPE.PERIODIC);
            }
        }
        // When the timer crosses zero, Clear sets it to 0, so this block runs only once and
        // IsFinished then reports true. The post alteration is applied after Clear, so the end
        // effect plays first. A duration of 0 never enters this branch, so it never applies post.
        if (m_timer > 0.0f)
        {
            m_timer -= delta;
            if (m_timer <= 0.0f)
            {
                Clear();
                if (post > 0)
                {
                    m_controller.Apply(post, m_attacker);
                }
            }
        }
    }

    public bool IsFinished()
    {
        return (m_timer == 0.0f);
    }

    /// <summary>
    /// Also called from Cancel. Setting the timer to 0 stops Run from counting and makes IsFinished
    /// true.
    /// </summary>
    public void Clear()
    {
        if (m_effect_loop != null)
        {
            GameObject.Destroy(m_effect_loop);
        }
        if (endEffect.path != string.Empty)
        {
            PlayEffect(endEffect);
        }
        m_timer = 0.0f;
        for (int i = 0; i < actions.Length; ++i)
        {
            actions[i].Clear(m_unit);
        }
    }

    public void Cancel(ALTERATION_CANCEL_TYPE _type)
    {
        // Every entry whose trigger matches counts the event until one of them passes Check and
        // ends the alteration. The break then stops later entries from counting it.
        for (int i = 0; i < canceledBy.Length; ++i)
        {
            if (canceledBy[i].trigger == _type)
            {
                if (canceledBy[i].Check())
                {
                    Clear();
                    if (canceledBy[i].post > 0)
                    {
                        // The cancel entry's own post chains a follow-up alteration, separate from
                        // the expiry post.
                        m_controller.Apply(canceledBy[i].post, m_attacker);
                    }
                    break;
                }
            }
        }
    }

    public void SetEffect(GameObject _fx)
    {
        m_effect_loop = _fx;
    }

    public GameObject PlayEffect(AlterationEffect _fx)
    {
        // SHARED effects are instantiated, placed and returned here. Any other type is delegated
        // to the unit's "StateChange" effect at the given index.
        if (_fx.type == ALTERATION_EFFECT_TYPE.SHARED)
        {
            string effPath = _fx.path;

            //LayMetalの"@称号3= ミラーフレーム_@Size.prefab"用
            if (effPath.Contains("@") )
            {
                // A "@" in the path is replaced by the tail of the unit's StateChange prefab path,
                // starting from its last underscore. For example, "Aura@" with "Fx/Ring_SizeL"
                // becomes "Aura_SizeL". If there is no StateChange entry, no in-range index or no
                // "_Size" in that path, the "@" stays.
                if ((m_unit.effectControllers.ContainsKey("StateChange"))
                    && (_fx.index < m_unit.effectControllers["StateChange"].effectParams.Length))
                {
                    string work = m_unit.effectControllers["StateChange"].effectParams[_fx.index].m_effect_prefab_path;

                    //個体毎に異なる部分があるやつよう
                    if (work.Contains("_Size"))
                    {
                        work = work.Substring(work.LastIndexOf(@"_")); 
                        effPath = effPath.Replace(@"@", work);
                    }
                }
            }

            GameObject fx = m_unit.preloader.Instantiate(effPath);    // _fx.path
            // index serves as a vertical offset for the BUFF and FEET anchors and as the
            // StateChange slot for the SAME_AS anchors.
            Vector3 offset = new Vector3(0.0f, _fx.index, 0.0f);

            //エフェクトアンカーの位置.
            bool flag_EffectReverser_Yes = false;   //子供になっているエフェクトの座標がマイナスの時、Effect Reverserが必要です
            // Child anchors parent the effect to the unit and use local positions. Follow anchors
            // parent it to the effect generator, copy world positions scaled by the unit's x
            // scale, and let a Follower track the anchor.
            switch (_fx.anchor)
            {
            case ALTERATION_EFFECT_ANCHOR.BUFF_CHILD:
                fx.transform.parent = m_unit.effBuffDebuff;
                fx.transform.localPosition = Vector3.zero + offset;
                flag_EffectReverser_Yes = true;
                break;
            case ALTERATION_EFFECT_ANCHOR.BUFF_FOLLOW:
                fx.transform.parent = m_unit.effectGenerator.transformex.transform;
                Vector3 posBaseBuff = m_unit.effBuffDebuff.position + offset * m_unit.transform.lossyScale.x;
                // BUFF_FOLLOW pins z to the battle effect depth, while FEET_FOLLOW keeps the
                // anchor's z.
                posBaseBuff.z = OKUtility.BATTLE_EFFECT_DISTANCE_Z;
                fx.transform.position = posBaseBuff;
                Follower followerB = fx.GetComponentInChildren<Follower>();
                if (followerB != null)
                {
                    followerB.Init(m_unit.effBuffDebuff);
                }
                break;
            case ALTERATION_EFFECT_ANCHOR.FEET_CHILD:
                fx.transform.parent = m_unit.unitImage;
                fx.transform.localPosition = Vector3.zero + offset;
                flag_EffectReverser_Yes = true;
                break;
            case ALTERATION_EFFECT_ANCHOR.FEET_FOLLOW:
                fx.transform.parent = m_unit.effectGenerator.transformex.transform;
                fx.transform.position = m_unit.unitImage.position + offset * m_unit.transform.lossyScale.x;
                Follower follower = fx.GetComponentInChildren<Follower>();
                if (follower != null)
                {
                    follower.Init(m_unit.unitImage);
                }
                break;
            case ALTERATION_EFFECT_ANCHOR.SAME_AS_CHILD:
                if (m_unit.effectControllers.ContainsKey("StateChange"))
                {
                    if (_fx.index < m_unit.effectControllers["StateChange"].effectParams.Length)
                    {
                        fx.transform.parent = m_unit.effectControllers["StateChange"].effectParams[_fx.index].m_target_transform;
                    }
                    // The local position is zeroed even when the index is out of range and the
                    // parent is left unchanged.
                    fx.transform.localPosition = Vector3.zero;
                    flag_EffectReverser_Yes = true;
                }
                break;
            case ALTERATION_EFFECT_ANCHOR.SAME_AS_FOLLOW:
                fx.transform.parent = m_unit.effectGenerator.transformex.transform;
                if (m_unit.effectControllers.ContainsKey("StateChange"))
                {
                    if (_fx.index < m_unit.effectControllers["StateChange"].effectParams.Length)
                    {
                        fx.transform.position = m_unit.effectControllers["StateChange"].effectParams[_fx.index].m_target_transform.position;

                        Follower followerS = fx.GetComponentInChildren<Follower>();
                        if (followerS != null)
                        {
                            followerS.Init(m_unit.effectControllers["StateChange"].effectParams[_fx.index].m_target_transform);
                        }
                    }
                }
                break;
            }
            // Scale and rotation are reset after parenting. With the NONE anchor the instance
            // stays wherever Instantiate placed it.
            fx.transform.localScale = Vector3.one;
            fx.transform.localEulerAngles = Vector3.zero;

            // For child anchors, an EffectReverser records the facing. When it differs from the
            // unit's moveDirection, each listed target's local z is negated and the new facing is
            // stored, so a second call with the same facing does not flip the targets back.
            if (flag_EffectReverser_Yes)
            {
                EffectReverser effRev = fx.GetComponent<EffectReverser>();

                if (effRev != null)
                {
                    if (effRev.m_dir != m_unit.moveDirection)
                    {
                        effRev.m_dir = m_unit.moveDirection;

                        effRev.m_reverse_target.ForEach(tgt =>
                        {
                            if (tgt != null)
                            {
                                tgt.transform.localPosition = new Vector3(tgt.transform.localPosition.x, tgt.transform.localPosition.y, -tgt.transform.localPosition.z);
                            }
                        });
                    }

                }
            }

            return fx;
        }
        return m_unit.PlayEffect("StateChange", _fx.index, EffectController.EffectFlag.NONE);
    }

    public void Shorten(float _val)
    {
        // Example: 0.5 halves 4 remaining seconds to 2. A timer already at 0 stays at 0.
        m_timer *= _val;
    }

    public void SetValue(float _val)
    {
        value = _val;
    }

    public void SetDuration(float _val)
    {
        // Restarts the countdown at the new value.
        duration = _val;
        m_timer = duration;
    }

    public GameObject GetLoopEffect()
    {
        // Hands the loop effect to the caller and forgets it, so a later Clear won't destroy it.
        GameObject fx = m_effect_loop;
        m_effect_loop = null;
        return fx;
    }

    public void SetLoopEffect(GameObject obj)
    {
        m_effect_loop = obj;
    }

    public void SetupCounter()
    {
        // Works only after the loop effect has been set, and links an AlterationCounter on it, if
        // present, to this alteration.
        if (m_effect_loop != null) 
        {
            AlterationCounter counter = m_effect_loop.GetComponent<AlterationCounter>();
            if (counter != null) { counter.Init(this); }
        }
    }

}
