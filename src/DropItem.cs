/*
 * Moves one dropped coin, chest, orb or effect item from a defeated unit through a state machine.
 * The item flies out with a random velocity, bounces once on a randomised floor line and waits. It
 * then glides via a MoveToItem to the HUD object tagged for its type, raises the drop counter and
 * destroys itself. SetTreasure, SetElemental and SetGold register the reward with the battle
 * manager at once, while the on-screen count changes only when the item arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DropItem : BattleBehaviour
{
    public enum eItemType
    {
        COIN,
        CHEST,
        ORB,
        EFFECT
    }

    private enum eState
    {
        IDLE,
        DROP,
        DROP_WAIT,
        LEAVE_WAIT,
        COLLECT,
        COLLECT_WAIT,
        COLLECT_FINISH,
        COLLECT_FINISH_WAIT,
        DELETE
    }

    private const float COLLECT_TIME = 0.7f;
    private const float LEAVE_WAIT_TIME = 0.7f;
    private const float DROP_SPEED_X = 120.0f;
    private const float DROP_SPEED_Y = 480.0f;
    private const float DROP_GRAVITY = 2000.0f;
    private const string TAG_NAME_TARGET_CHEST = "CollectChest";
    private const string TAG_NAME_TARGET_COIN = "CollectCoin";
    private const string TAG_NAME_TARGET_ORB = "CollectOrb";
    private const string TAG_NAME_TARGET_EFFECT = "CollectEffect";
    private const int MAX_BOUNCE = 1;
    private const float MAX_ROTATION = 90.0f;

    /// <summary>
    /// Created lazily, so Start builds it and Update skips any frame before it exists.
    /// </summary>
    private StateMachine<eState> m_drop_stateMachine;
    private StateMachine<eState> stateMachine {
        get {
            if(m_drop_stateMachine == null)
            {
                m_drop_stateMachine = CreateStateMachine();
            }
            return m_drop_stateMachine;
        }
    }
    private CacheGameObject m_main_camera = new CacheGameObject("MainCamera", FindType.WithTag);
    private CacheGameObject m_back_camera = new CacheGameObject("BackCamera", FindType.WithTag);
    public GameObject Effect;

    /// <summary>
    /// These ranges multiply DROP_SPEED_X and DROP_SPEED_Y. With the defaults, x ranges from −360
    /// to 360 and y from 240 to 1200 units per second.
    /// </summary>
    public Vector2 randomRangeX = new Vector2 (-3, 3);
    public Vector2 randomRangeY = new Vector2 (0.5f, 2.5f);
    /// <summary>
    /// Offset added to BATTLE_FIELD_Y to pick the floor line. With the default it lands from 0 to
    /// 50 below.
    /// </summary>
    public Vector2 randomVerticalLimit = new Vector2 (0, -50);
    public bool useRandomRotation = true;

    /// <summary>
    /// Scales DROP_GRAVITY, so a value of 2 pulls the item down twice as hard.
    /// </summary>
    public float weightModifier = 1.0f;

    private MoveToItem m_moveTo;
    private GameClass.DropItemInfo m_treasure_info;
    private GameClass.DropItemInfo m_elemental_info;
    private int m_gold;
    private Transform m_target;
    private Vector2 m_drop_speed;
    private Vector2 m_initial_drop_speed;
    private float m_effect_time;
    private float m_vertical_limit;
    private float m_rotation;
    private string m_target_tag_name;
    private float m_collect_delay;
    private bool m_use_delay;

    private Animator m_anim;
    private int m_bounce;

    private StateMachine<eState> CreateStateMachine()
    {
        StateMachine<eState> stateMachine = new StateMachine<eState>(eState.IDLE);
        stateMachine.Add(eState.IDLE, UpdateIdle);
        stateMachine.Add(eState.DROP, UpdateDrop);
        stateMachine.Add(eState.DROP_WAIT, UpdateDropWait);
        stateMachine.Add(eState.LEAVE_WAIT, UpdateLeaveWait);
        stateMachine.Add(eState.COLLECT, UpdateCollect);
        stateMachine.Add(eState.COLLECT_WAIT, UpdateCollectWait);
        stateMachine.Add(eState.COLLECT_FINISH, UpdateCollectFinish);
        stateMachine.Add(eState.COLLECT_FINISH_WAIT, UpdateCollectFinishWait);
        stateMachine.Add(eState.DELETE, UpdateDelete);
        return stateMachine;
    }

    void Start()
    {
        stateMachine.ChangeStateImmediate(eState.IDLE);
    }

    void Update()
    {
        if( m_drop_stateMachine != null )
        {
            m_drop_stateMachine.ExecUpdate ();
        }
    }

    /// <summary>
    /// EFFECT items fly to the coin counter's tag. The spawn point is the centre of the unit's
    /// CENTER collider taken into unit-local space.
    /// </summary>
    public void Init(UnitBase _unit, DropItem.eItemType _type)
    {
        switch(_type)
        {
            case eItemType.COIN:
                m_target_tag_name = DropItem.TAG_NAME_TARGET_COIN;
                break;
            case eItemType.CHEST:
                m_target_tag_name = DropItem.TAG_NAME_TARGET_CHEST;
                break;
            case eItemType.ORB:
                m_target_tag_name = DropItem.TAG_NAME_TARGET_ORB;
                break;
            case eItemType.EFFECT:
                m_target_tag_name = DropItem.TAG_NAME_TARGET_COIN;
                break;
        }

        Vector3 attackPos = _unit.transformex.transform.InverseTransformVector(_unit.checkedColliders[(int)UnitBase.eCollider.CENTER].bounds.center);
        transformex.localPositionX = attackPos.x;
        transformex.localPositionY = attackPos.y;

        // An object with the target tag must exist when Init runs.
        m_target = (GameObject.FindGameObjectWithTag(m_target_tag_name)).transform;
        m_drop_speed = new Vector2(
            DropItem.DROP_SPEED_X * Random.Range (randomRangeX.x, randomRangeX.y),
            DropItem.DROP_SPEED_Y * Random.Range (randomRangeY.x, randomRangeY.y)
        );

        m_initial_drop_speed = new Vector2(m_drop_speed.x, m_drop_speed.y);

        m_vertical_limit = OKUtility.BATTLE_FIELD_Y + Random.Range(randomVerticalLimit.x, randomVerticalLimit.y);
        m_anim = base.GetComponentInChildren<Animator>();
        if(m_anim != null)
        {
            m_anim.speed = Random.Range(0.8f, 1.1f);
        }

        if(useRandomRotation)
        {
            // Uses the integer Random.Range, so the start angle is a whole degree from −180 to
            // 179.
            this.transformex.eulerZ = Random.Range(-180, 180);
            // The spin direction follows the horizontal drift: +1 when moving right, −1 when
            // moving left.
            m_rotation = m_drop_speed.x / Mathf.Abs(m_drop_speed.x);
        }

        // Used instead of COLLECT_TIME only if the wait in LEAVE_WAIT was ever paused.
        m_collect_delay = Random.Range(0.1f, 0.7f);
    }

    public void SetTreasure(GameClass.DropItemInfo _treasure_info)
    {
        // The reward is registered immediately, before the item is collected on screen.
        battleManager.AddDropItemTreasure(_treasure_info);
        m_treasure_info = _treasure_info;
    }

    public void SetElemental(GameClass.DropItemInfo _elemental_info)
    {
        battleManager.AddDropItem(_elemental_info);
        m_elemental_info = _elemental_info;

        // Expects a Material/Sprite1 child, whose sprite name is formatted from the item id.
        UISprite l_sprElemental = (UISprite)transformex.transform.FindChild("Material/Sprite1").GetComponent<UISprite>();
        if (l_sprElemental != null) {
            l_sprElemental.spriteName = string.Format (OKUtility.BATTLE_DROP_ELEMENTAL_SPRITE_NAME, _elemental_info.item_id);
        }
    }

    public void SetGold(int _money)
    {
        battleManager.AddGold(_money);
        m_gold = _money;
    }

    void UpdateIdle()
    {
        stateMachine.ChangeState(DropItem.eState.DROP);
    }

    void UpdateDrop()
    {
        stateMachine.ChangeState(DropItem.eState.DROP_WAIT);
    }

    void UpdateDropWait()
    {
        // The flight pauses while the camera is in a cut-scene state.
        if(battleCamera.IsStateCutScene()) return;

        float delta_time = Time.deltaTime;

        transformex.localPositionX += delta_time * m_drop_speed.x;
        transformex.localPositionY += delta_time * m_drop_speed.y;

        if(useRandomRotation)
        {
            transformex.eulerZ += delta_time * DropItem.MAX_ROTATION * m_rotation;
        }

        // The first floor hit relaunches the item upward at half its initial vertical speed,
        // starting 1 above the line. The second hit (m_bounce 2 > MAX_BOUNCE) ends the fall. For
        // example, a launch at 960 bounces back at 480.
        if(transformex.localPositionY <= m_vertical_limit)
        {
            m_bounce++;
            if(m_bounce > MAX_BOUNCE)
            {
                stateMachine.ChangeState(DropItem.eState.LEAVE_WAIT);
                m_effect_time = 0.0f;
                if(useRandomRotation)
                {
                    // The item rests at a fixed 90 degrees rather than at its spin angle.
                    transformex.eulerZ = DropItem.MAX_ROTATION;
                }
            }
            else
            {
                transformex.localPositionY = m_vertical_limit + 1;
                m_drop_speed.y = m_initial_drop_speed.y / 2;
            }
        }

        // Gravity is applied after the bounce check, so a relaunch frame already loses
        // DROP_GRAVITY × weightModifier × deltaTime.
        m_drop_speed.y -= delta_time * DROP_GRAVITY * weightModifier;
    }

    void UpdateLeaveWait()
    {
        // Normally waits COLLECT_TIME (0.7 s) of battle time. Once any frame was paused, the
        // shorter random m_collect_delay (0.1–0.7 s) applies instead, and time already counted
        // still counts.
        if(m_effect_time >= (m_use_delay ? m_collect_delay : COLLECT_TIME))
        {
            m_moveTo = this.gameObject.AddComponent<MoveToItem> ();
            // The target's screen position under BackCamera is turned into a world point under
            // MainCamera, which is where the item glides to over COLLECT_TIME.
            Vector3 map_xy_on_back_cam_screen = m_back_camera.Cache.GetComponent<Camera>().WorldToScreenPoint(m_target.position);
            m_moveTo.SetMoveTo (transformex.position, m_main_camera.Cache.GetComponent<Camera>().ScreenToWorldPoint(map_xy_on_back_cam_screen), COLLECT_TIME, Easing.EASING_TYPE.IN);
            m_moveTo.enabled = true;

            if(m_anim != null)
            {
                m_anim.speed = Random.Range(0.8f, 1.1f);
            }

            stateMachine.ChangeState (DropItem.eState.COLLECT);
        }
        else
        {
            if(m_anim != null)
            {
                // Stops the animator once the fraction of its current cycle falls between 0.75 and
                // 0.95, holding it on a late frame while waiting. The speed is randomised again
                // when the glide starts.
                float time = m_anim.GetCurrentAnimatorStateInfo(0).normalizedTime % 1;
                if(0.75f < time && time < 0.95f)
                {
                    m_anim.speed = 0;
                }
            }
            // Waiting time only accumulates in the BATTLE state and outside cut scenes.
            if(battleManager.state == BattleManager.eState.BATTLE && !battleCamera.IsCutScene())
            {
                m_effect_time += Time.deltaTime;
            }
            else
            {
                m_use_delay = true;
            }
        }
    }

    void UpdateCollect()
    {
        stateMachine.ChangeState (DropItem.eState.COLLECT_WAIT);
    }

    void UpdateCollectWait()
    {
        if(useRandomRotation)
        {
            transformex.eulerZ += Time.deltaTime * DropItem.MAX_ROTATION * m_rotation;
        }
        // Only one counter is raised, checked in the order treasure, elemental item, gold. An item
        // with none of them adds nothing and spawns no effect.
        if(m_moveTo.isEnd)
        {
            stateMachine.ChangeState (DropItem.eState.COLLECT_FINISH);

            if(m_treasure_info != null)
            {
                battleUI.dropItemCounter.AddCountTreasure();

                StartCoroutine(effect());
            }
            else if(m_elemental_info != null)
            {
                // Elemental items add their get_count rather than 1.
                battleUI.dropItemCounter.AddCountItem( m_elemental_info.get_count );
                StartCoroutine(effect());
            }
            else if(m_gold > 0)
            {
                battleUI.dropItemCounter.AddCountGold(m_gold);

                StartCoroutine(effect());
            }
        }
    }

    void UpdateCollectFinish()
    {
        stateMachine.ChangeState (DropItem.eState.COLLECT_FINISH_WAIT);
    }

    void UpdateCollectFinishWait()
    {
        stateMachine.ChangeState (DropItem.eState.DELETE);
    }

    /// <summary>
    /// Destroying the whole object also ends the state machine.
    /// </summary>
    void UpdateDelete()
    {
        Destroy (this.gameObject);
    }

    /// <summary>
    /// Spawns the Effect prefab once at the item's position, and the coroutine finishes after one
    /// frame.
    /// </summary>
    IEnumerator effect()
    {
        Object.Instantiate(Effect, transformex.position, Quaternion.identity);
        Effect.transform.localScale = new Vector3(0.00000000001f, 0.00000000001f, 0.00000000001f);
        yield return null;
    }
}
