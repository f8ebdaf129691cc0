/*
 * Spawns battle effect prefabs described by serialized parameter entries, places them relative to
 * the owning unit's targets, and turns them on after a frame delay. Play resolves an asset path
 * with GetPath and loads through the preloader or an asset bundle. It then positions and orients
 * each object and registers it, inactive, in shared lists. Update counts the delay down, activates
 * pending objects and prunes destroyed entries. Clear, ChangeAnimationSpeed and the cut-in helpers
 * work over those same lists, so objects only take part once Play has added them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EffectController : BattleBehaviour
{
    /// <summary>
    /// Extra instructions for Play; within this class only USE_AS_SHELL changes behavior, marking
    /// the effect so it survives Clear.
    /// </summary>
    public enum EffectFlag
    {
        NONE,
        SEND_TO_CUTSCENE,
        USE_AS_SHELL,
        USE_TARGET_AS_CANNON,
        CENTER_ON_SCREEN,
    }

    /// <summary>
    /// Per-effect settings edited in the inspector; Play selects one by its index in
    /// m_effect_params.
    /// </summary>
    [Serializable]
    public class EffectControlParam
    {
        public bool m_is_generate_child;
        public bool m_is_add_element_to_path_tail;
        public bool m_always_in_front;
        public bool m_always_in_back;
        public bool m_target_position;
        public TargetType m_target_type;
        public bool m_ignore_y;
        public bool m_multi_target;
        public Transform m_target_transform;
        public PathType m_path_type;
        public string m_effect_prefab_path;
    }

    /// <summary>
    /// How GetPath treats m_effect_prefab_path: ABSOLUTE uses it unchanged, the other two prefix
    /// the unit's asset root plus Eff/, and RELATIVE_CONTROLLER also inserts this controller's
    /// GameObject name.
    /// </summary>
    public enum PathType
    {
        ABSOLUTE,
        RELATIVE_CONTROLLER,
        RELATIVE_EFF,
    }

    public enum TargetType
    {
        TargetsBottom,  // ターゲットの足元にエフェクトを生成
        TargetsCenter,  // ターゲットの重心にエフェクトを生成(ねそべり対策)
        UnitStepInPos,  // ユニットのステップイン位置にエフェクトを生成
        UnitStepOutPos, // ユニットのステップアウト位置にエフェクトを生成
    }

    [SerializeField]
    private EffectControlParam[] m_effect_params;
    /// <summary>
    /// Objects created by Play that are still waiting to be activated; Update activates each and
    /// then nulls its slot, so Contains on this list only matches pending objects.
    /// </summary>
    private List<GameObject> m_effect_object;
    /// <summary>
    /// Frames left before pending objects are activated; INVALID_VALUE means nothing is waiting.
    /// One counter is shared, so a later Play resets the wait for objects an earlier call left
    /// pending.
    /// </summary>
    private int m_active_delay_frame = OKUtility.INVALID_VALUE;
    /// <summary>
    /// Tracked effects that Clear destroys and ChangeAnimationSpeed retimes.
    /// </summary>
    private List<GameObject> m_effect_list = new List<GameObject>();
    /// <summary>
    /// Effects flagged USE_AS_SHELL; Clear skips destroying these and keeps them tracked.
    /// </summary>
    private List<GameObject> m_effects_use_as_shell = new List<GameObject>();
    /// <summary>
    /// Parent unit cached lazily by GetTargets and the step position helpers.
    /// </summary>
    private UnitBase m_unit;
    /// <summary>
    /// Cut-in records saved by AddEffectsCutSceneHide and reused by UpdateEffectsDepth.
    /// </summary>
    private List<BattleEffectGenerator.ActiveEffectInfo> m_saved_list = new List<BattleEffectGenerator.ActiveEffectInfo>();

    void Awake()
    {
        m_effect_object = new List<GameObject>();
    }

    void Update()
    {
        // Returning here also skips the null pruning below, so destroyed entries stay listed until
        // a Play call sets a delay again.
        if (m_active_delay_frame == OKUtility.INVALID_VALUE)
        {
            return;
        }
        // Decrement first, then test for zero: a delay of 0 or 1 both activate on the first Update
        // after Play, and a delay of 3 on the third.
        if (0 < m_active_delay_frame)
        {
            --m_active_delay_frame;
        }
        if (m_active_delay_frame == 0)
        {
            m_active_delay_frame = OKUtility.INVALID_VALUE;
            for (int i = 0; i < m_effect_object.Count; ++i)
            {
                if (m_effect_object[i] == null)
                {
                    continue;
                }
                m_effect_object[i].SetActive(true);
                // Nulling the slot marks the object as no longer pending; the pruning below then
                // removes the entry.
                m_effect_object[i] = null;
            }
        }

        // Destroyed Unity objects compare equal to null, so these lines drop effects destroyed
        // elsewhere from all three lists.
        m_effect_list.FindAll(e => e == null).ForEach(e => m_effect_list.Remove(e));
        m_effect_object.FindAll(e => e == null).ForEach(e => m_effect_object.Remove(e));
        m_effects_use_as_shell.FindAll(e => e == null).ForEach(e => m_effects_use_as_shell.Remove(e));
    }

    public void Clear()
    {
        // Destroys every tracked effect except shells, then rebuilds the tracked list from the
        // shell list so shells remain subject to later Clear and speed calls.
        m_effect_list.FindAll(e => m_effects_use_as_shell.IndexOf(e) < 0).ForEach(e => Destroy(e));
        m_effect_list.Clear();
        for (int i = 0; i < m_effects_use_as_shell.Count; ++i)
        {
            m_effect_list.Add(m_effects_use_as_shell[i]);
        }
    }

    public GameObject[] Play(int id, int _active_delay_frame, UnitBase.eMoveDirection _dir, EffectFlag _flag)
    {
        // An id at or past the array length, or a null entry, logs a warning naming the owning
        // EventReceiverUnit and returns null without touching the delay counter.
        if (m_effect_params.Length <= id || m_effect_params[id] == null)
        {
            Debug.LogWarning(GetComponentInParent<EventReceiverUnit>().gameObject.name + " : " + id + "番目のエフェクトの指定が間違っているっぽい taro", gameObject);
            return null;
        }
        // Child effects are parented under this controller and move with it; others go under the
        // effect generator's transform.
        Transform effect_manager_transform = m_effect_params[id].m_is_generate_child ? transformex.transform : effectGenerator.transformex.transform;
        List<GameObject> ret = new List<GameObject>();
        List<UnitBase> unit_list = GetTargets();
        // Multi-target params create one object per main target, but only with at least two
        // targets; with zero or one target a single object is made.
        int instantiate_num = 1;
        if (m_effect_params[id].m_multi_target == true)
        {
            if (unit_list != null && unit_list.Count > 1)
            {
                instantiate_num = unit_list.Count;
            }
        }
        for (int i = 0; i < instantiate_num; ++i)
        {
            GameObject obj = null;
            // A preloaded copy is preferred; if none is returned, the asset bundle is opened on
            // demand and the prefab loaded from it. Any load failure returns null for the whole
            // call.
            if (preloader != null)
            {
                obj = preloader.Instantiate(GetPath(m_effect_params[id]));
            }
            if (obj == null)
            {
                OKUtility.PathAndFile path_file = OKUtility.GetPathAndFile(GetPath(m_effect_params[id]));
                if (path_file == null)
                {
                    return null;
                }
                if (!ResourceManager.IsOpenAB(path_file.path))
                {
                    ResourceManager.OpenAB(path_file.path);
                }
                obj = ResourceManager.LoadToAB<GameObject>(path_file.path, path_file.file, true);
            }
            if (obj == null)
            {
                return null;
            }
            Transform obj_transform = obj.transform;
            // Assigning a parent keeps the world transform and so rewrites local scale and
            // rotation; saving them first and restoring them afterwards keeps the prefab's own
            // local values under the new parent.
            Vector3 local_scale = obj_transform.localScale;
            Vector3 local_euler_angles = obj_transform.localEulerAngles;
            obj_transform.transform.parent = effect_manager_transform;
            obj_transform.transform.position = transformex.position;
            obj_transform.transform.localScale = local_scale;
            obj_transform.transform.localEulerAngles = local_euler_angles;
            EffectControlParam param = m_effect_params[id];
            bool is_generate_child = param.m_is_generate_child;
            if (param.m_target_transform != null)
            {
                Transform target_transform = param.m_target_transform;
                // A child named after the target with a (dummy) suffix, when present, is used in
                // place of the target itself.
                Transform child = target_transform.FindChild(target_transform.gameObject.name + " (dummy)");
                if (child != null)
                {
                    target_transform = child;
                }
                obj_transform.position = target_transform.position;
                // Takes the target's x and y rotation but keeps the effect's own z rotation.
                float z = obj_transform.eulerAngles.z;
                Vector3 euler = target_transform.eulerAngles;
                euler.z = z;
                obj_transform.eulerAngles = euler;
                // With a Follower the effect keeps tracking the target after spawning, and it is
                // treated as a child so SetDirection will not add its 180 degree yaw turn.
                Follower follower = obj_transform.GetComponentInChildren<Follower>();
                if (follower != null)
                {
                    follower.Init(target_transform);
                    is_generate_child = true;
                }
            }
            if (param.m_target_position || param.m_multi_target == true)
            {
                // Original y, restored when m_ignore_y is set.
                float y = obj_transform.position.y;
                // Stays at the origin when no usable target exists, for example an empty target
                // list or a multi-target index past the end of the list.
                Vector3 target_position = Vector3.zero;
                if (param.m_multi_target == true)
                {
                    // Instance i is placed on target i.
                    if (unit_list != null && unit_list.Count > i)
                    {
                        if (param.m_target_type == TargetType.TargetsBottom)
                        {// ターゲットの足元にエフェクトを生成
                            target_position = unit_list[i].unitImage.position;
                        }
                        else if (param.m_target_type == TargetType.TargetsCenter)
                        {// ターゲットの重心にエフェクトを生成
                            target_position = unit_list[i].unitImage.position;
                            // Starts inverted so the first collider sets both ends. The result is
                            // the midpoint of all sphere colliders' vertical bounds: colliders
                            // spanning y 1 to 3 and 2 to 5 give 3. With no colliders the two
                            // extremes cancel and y becomes 0.
                            Vector2 y_minmax = new Vector2(float.MaxValue, float.MinValue);
                            foreach (CircleCollider2D collider in unit_list[i].sphereColliders)
                            {
                                if (collider.bounds.min.y < y_minmax[0])
                                {
                                    y_minmax[0] = collider.bounds.min.y;
                                }
                                if (y_minmax[1] < collider.bounds.max.y)
                                {
                                    y_minmax[1] = collider.bounds.max.y;
                                }

                            }
                            target_position.y = (y_minmax[0] + y_minmax[1]) * 0.5f;
                        }
                        else if (param.m_target_type == TargetType.UnitStepInPos)
                        {
                            // In multi-target mode both step types use the target's image
                            // position; the motion manager's step positions are used only for a
                            // single grouped effect.
                            target_position = unit_list[i].unitImage.position;

                        }
                        else if (param.m_target_type == TargetType.UnitStepOutPos)
                        {

                            target_position = unit_list[i].unitImage.position;
                        }
                    }
                }
                else if (param.m_target_position == true && unit_list != null && unit_list.Count > 0)
                {
                    // One effect covers the whole group: x and y are the midpoints of the targets'
                    // image position ranges, and z is the largest target z. Targets at x 2, 6 and
                    // 10 with z -1 and 3 give x 6 and z 3.
                    if (param.m_target_type == TargetType.TargetsBottom)
                    {// ターゲットの足元にエフェクトを生成

                        // UnitTargets
                        Vector2 xz_minmax = new Vector2(float.MaxValue, float.MinValue);
                        Vector2 y_minmax = new Vector2(float.MaxValue, float.MinValue);
                        float max_z = float.MinValue;
                        foreach (UnitBase unit in unit_list)
                        {
                            float x = unit.unitImage.position.x;
                            if (x < xz_minmax[0])
                            {
                                xz_minmax[0] = x;
                            }
                            if (xz_minmax[1] < x)
                            {
                                xz_minmax[1] = x;
                            }
                            float y2 = unit.unitImage.position.y;
                            if (y2 < y_minmax[0])
                            {
                                y_minmax[0] = y2;
                            }
                            if (y_minmax[1] < y2)
                            {
                                y_minmax[1] = y2;
                            }
                            target_position += unit.unitImage.position;
                            if (max_z < unit.unitImage.position.z)
                            {
                                max_z = unit.unitImage.position.z;
                            }
                        }
                        target_position.x = (xz_minmax[0] + xz_minmax[1]) * 0.5f;
                        target_position.y = (y_minmax[0] + y_minmax[1]) * 0.5f;
                        target_position.z = max_z;
                    }
                    else if (param.m_target_type == TargetType.TargetsCenter)
                    {// ターゲットの重心にエフェクトを生成(ねそべり対策)

                        // UnitTargets
                        Vector2 xz_minmax = new Vector2(float.MaxValue, float.MinValue);
                        // Same as the bottom case, except that y spans the collider bounds of
                        // every target rather than their image positions.
                        Vector2 y_minmax = new Vector2(float.MaxValue, float.MinValue);
                        float max_z = float.MinValue;
                        foreach (UnitBase unit in unit_list)
                        {
                            float x = unit.unitImage.position.x;
                            if (x < xz_minmax[0])
                            {
                                xz_minmax[0] = x;
                            }
                            if (xz_minmax[1] < x)
                            {
                                xz_minmax[1] = x;
                            }
                            foreach (CircleCollider2D collider in unit.sphereColliders)
                            {
                                if (collider.bounds.min.y < y_minmax[0])
                                {
                                    y_minmax[0] = collider.bounds.min.y;
                                }
                                if (y_minmax[1] < collider.bounds.max.y)
                                {
                                    y_minmax[1] = collider.bounds.max.y;
                                }
                            }
                            if (max_z < unit.unitImage.position.z)
                            {
                                max_z = unit.unitImage.position.z;
                            }
                        }
                        target_position.x = (xz_minmax[0] + xz_minmax[1]) * 0.5f;
                        target_position.y = (y_minmax[0] + y_minmax[1]) * 0.5f;
                        target_position.z = max_z;
                    }
                    else if (param.m_target_type == TargetType.UnitStepInPos)
                    {
                        // The position comes from the parent unit's motion manager, which must
                        // exist here; only z is taken from the targets, using the largest.
                        target_position = GetUnitStepInPos();

                        float max_z = float.MinValue;
                        foreach (UnitBase unit in unit_list)
                        {
                            if (max_z < unit.unitImage.position.z)
                            {
                                max_z = unit.unitImage.position.z;
                            }
                        }
                        target_position.z = max_z;
                    }
                    else if (param.m_target_type == TargetType.UnitStepOutPos)
                    {
                        // Mirror of the step-in case using the step-out position.
                        target_position = GetUnitStepOutPos();

                        float max_z = float.MinValue;
                        foreach (UnitBase unit in unit_list)
                        {
                            if (max_z < unit.unitImage.position.z)
                            {
                                max_z = unit.unitImage.position.z;
                            }
                        }
                        target_position.z = max_z;
                    }
                }
                // With m_ignore_y the effect keeps the y it had before retargeting: the dummy
                // target's y if a target transform was set, otherwise this controller's.
                if (param.m_ignore_y == true)
                {
                    target_position.y = y;
                }
                obj_transform.position = target_position;
            }
            // Front wins if both flags are set; back sets z to one less than the battle UI mask z.
            if (param.m_always_in_front)
            {
                Vector3 pos = obj_transform.position;
                pos.z = OKUtility.BATTLE_EFFECT_DISTANCE_Z;
                obj_transform.position = pos;
            }
            else if (param.m_always_in_back)
            {
                Vector3 pos = obj_transform.position;
                pos.z = battleUI.GetMaskZ() - 1;
                obj_transform.position = pos;
            }
            // name is this controller's GameObject name; effects from a controller named Btl_Dead
            // are never tracked, so Clear does not destroy them and ChangeAnimationSpeed does not
            // reach them.
            if (name != "Btl_Dead")
            {
                m_effect_list.Add(obj);
            }
            // Created inactive; Update turns it on after the delay.
            obj.SetActive(false);
            SetDirection(obj, _dir, is_generate_child);
            m_effect_object.Add(obj);
            ret.Add(obj);
            if (_flag == EffectFlag.USE_AS_SHELL)
            {
                m_effects_use_as_shell.Add(obj);
            }
        }
        // Negative delays become 0, because Mathf.Clamp(-3, 0, -3) returns 0; positive values pass
        // unchanged.
        m_active_delay_frame = Mathf.Clamp(_active_delay_frame, 0, _active_delay_frame);
        return ret.ToArray();
    }

	/// <summary>
	/// Applies one playback speed to every Animator and ParticleSystem under each tracked effect,
	/// including inactive children.
	/// </summary>
	public void ChangeAnimationSpeed(float _speed = 1.0f)
	{
		m_effect_list.ForEach(eff =>
		{
			if (eff == null)
			{
				return;
			}
			foreach (Animator anim in eff.GetComponentsInChildren<Animator>(true))
			{
				anim.speed = _speed;
			}
			foreach (ParticleSystem particle in eff.GetComponentsInChildren<ParticleSystem>(true))
			{
				particle.playbackSpeed = _speed;
			}
		});
	}

    /// <summary>
    /// Example: RELATIVE_CONTROLLER on a controller named Atk, for an enemy whose prefab_ab_path is
    /// Enemy/E01 and a prefab path Hit, gives Enemy/E01/Eff/Atk/Hit. Without a UnitBase parent, or
    /// for a unit of none of the three listed types, the path is returned as written.
    /// </summary>
    public string GetPath(EffectControlParam _param)
    {
        string path = _param.m_effect_prefab_path;
        UnitBase this_unit = GetComponentInParent<UnitBase>();
        if (_param.m_path_type != PathType.ABSOLUTE && this_unit != null)
        {
            string relative_path = "Eff/";
            if (_param.m_path_type == PathType.RELATIVE_CONTROLLER)
            {
                relative_path += name + "/";
            }
            if (this_unit is TelvaTixBase)
            {
                path = ((TelvaTixBase)this_unit).m_player_data.weaponPrefabABPath + "/" + relative_path + path;
            }
            else if (this_unit is Cannon)
            {
                path = "Ship/Ship01/" + "/" + relative_path + path;
            }
            else if (this_unit is UnitEnemyBase)
            {
                path = ((UnitEnemyBase)this_unit).m_enemy_data.prefab_ab_path + "/" + relative_path + path;
            }
        }
        // Appending the element name reads this_unit, so this option needs a UnitBase parent.
        if (_param.m_is_add_element_to_path_tail)
        {
            path = path + "_" + UnitBase.GetElementName(this_unit.elementType);
        }
        return path;
    }

    public EffectControlParam[] effectParams
    {
        get { return m_effect_params; }
    }

    /// <summary>
    /// Returns an empty list without a unit or motion manager; otherwise the manager's list is
    /// returned as is, and Play still guards against null.
    /// </summary>
    private List<UnitBase> GetTargets()
    {
        if (m_unit == null)
        {
            m_unit = GetComponentInParent<UnitBase>();
        }
        List<UnitBase> ret = new List<UnitBase>();
        if(m_unit != null && m_unit.specialMotionMgr != null)
        {
            ret = m_unit.specialMotionMgr.GetMainTargets();
        }
        return ret;
    }

    /// <summary>
    /// Static so other code can orient any effect object. Objects without an EffectReverser are
    /// left alone. The stored direction makes repeat calls with the same direction do nothing, so
    /// each real change flips once: a 180 degree yaw turn unless the object is a child, and the
    /// local z of every reverse target negated.
    /// </summary>
    public static void SetDirection(GameObject _target, UnitBase.eMoveDirection _dir, bool _is_child = false)
    {
        EffectReverser reverser = _target.GetComponent<EffectReverser>();
        if (reverser == null)
        {
            return;
        }
        if (_dir == reverser.m_dir)
        {
            return;
        }
        reverser.m_dir = _dir;
        if (_is_child == false)
        {
            _target.transform.localEulerAngles = new Vector3(_target.transform.localEulerAngles.x, _target.transform.localEulerAngles.y + 180.0f, _target.transform.localEulerAngles.z);
        }
        reverser.m_reverse_target.ForEach(tgt =>
        {
            if (tgt != null)
            {
                tgt.transform.localPosition = new Vector3(tgt.transform.localPosition.x, tgt.transform.localPosition.y, tgt.transform.localPosition.z * -1.0f);
            }
        });
    }

    /// <summary>
    /// Assumes a UnitBase parent with a motion manager; neither is null-checked.
    /// </summary>
    private Vector3 GetUnitStepInPos()
    {
        if (m_unit == null)
        {
            m_unit = GetComponentInParent<UnitBase>();
        }
        return m_unit.specialMotionMgr.StepInTargetWorldPos;
    }

    private Vector3 GetUnitStepOutPos()
    {
        if (m_unit == null)
        {
            m_unit = GetComponentInParent<UnitBase>();


        }
        return m_unit.specialMotionMgr.StepOutTargetWorldPos;
    }

    /// <summary>
    /// Registers every direct child of this controller with the effect generator for hiding during
    /// a cut-in, and saves the returned records for UpdateEffectsDepth. A child is flagged excluded
    /// when it is not pending in m_effect_object, which includes effects Play created that are
    /// already active.
    /// </summary>
    public void AddEffectsCutSceneHide()
    {
        m_saved_list.Clear();
        int child_count = transformex.transform.childCount;
        for (int i = 0; i < child_count; ++i)
        {
            bool is_exclude = !m_effect_object.Contains(transformex.transform.GetChild(i).gameObject);
            BattleEffectGenerator.ActiveEffectInfo addinfo = effectGenerator.AddCutSceneHide(transformex.transform.GetChild(i), false, is_exclude);
            m_saved_list.Add(addinfo);
        }
    }

    /// <summary>
    /// Only acts on records from the last AddEffectsCutSceneHide call, skipping nulls; each gets
    /// order 0 and one below the arts mask order.
    /// </summary>
    public void UpdateEffectsDepth()
    {
        int child_count = m_saved_list.Count;
        for (int i = 0; i < child_count; ++i)
        {
            if (m_saved_list[i] != null)
            {
                m_saved_list[i].SetOrderInLayer(0, OKUtility.MASK_ORDER_IN_LAYER_ARTS - 1, true);
            }
        }
    }
}
