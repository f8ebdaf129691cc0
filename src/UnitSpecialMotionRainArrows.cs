/*
 * Rains arrow shells over an area centred on the target position. Init finds the firing point and
 * falls back to the unit image. On the attack event a coroutine loads an arrow template. If the
 * template is a UnitShellPlayerRain, it supplies the count, angle and timing; otherwise defaults
 * are used. Arrows are then spawned in batches with a wait between each until the count runs out.
 * Each arrow starts high above a random x in the area, tilted along the fall angle, with a speed
 * that covers its path in moveSecond, and the template is destroyed at the end.
 */
using System.Collections;
using UnityEngine;
using GameClass;

public class UnitSpecialMotionRainArrows : UnitSpecialMotionBase
{
    //** definitions
    private const int DEFAULT_ARROW_COUNT = 30;
    private const float DEFAULT_SHELL_ROTATE = 270f;
    private const float DEFAULT_SHELL_MOVE_SECOND = 0.3f;
    private const float DEFAULT_RAIN_DURATION = 0.6f;

    //** fields
    private Transform m_firepot;

    //** functions
    public override void Init(TelvaTixBase _player, SpecialMotionInfo _sm_info)
    {
        base.Init(_player, _sm_info);

        m_firepot = _player.eventReceiver.transform.FindChild("Equipment_Cannon");
        if (m_firepot == null)
        {
            // This fallback keeps m_firepot non-null. Only its z is used later, for spawn depth.
            m_firepot = m_player.unitImage.transform;
            Debug.LogWarning("Warning: firepot is null.");
        }
    }

    public override void AttackProc()
    {
    }

    public override void OnEventAttack()
    {
        base.StartCoroutine(Rain());
    }

    private IEnumerator Rain()
    {
        if (m_player == null) yield break;

        string folder_name = string.Empty;
        // folder_name is empty, so the path is Eff/ plus the formatted arrow name. An attack
        // counter of zero or less uses arrow 1.
        string arrow_path = "Eff" + folder_name + "/" +
           string.Format(OKUtility.PATH_ATTACK_OBJECT_ARROW, (m_player.attackCounter > 0 ? m_player.attackCounter : 1));
		GameObject arrow_obj = ResourceManager.LoadToAB<GameObject>(m_player.GetArtsPath(), arrow_path, true);
        UnitShellBase arrow_rain = arrow_obj.GetComponent<UnitShellBase>() as UnitShellBase;
        // The template stays inactive, and each instantiated copy is activated on its own.
        arrow_obj.SetActive(false);
        
        int arrowCountTotal = DEFAULT_ARROW_COUNT;
        float stickRotate = DEFAULT_SHELL_ROTATE;
        float moveSecond = DEFAULT_SHELL_MOVE_SECOND;
        // The number of frames one arrow's flight takes, for example 0.3 s at 60 fps gives 18.
        float moveFrameCount = moveSecond * Application.targetFrameRate;
        float rainDuration = DEFAULT_RAIN_DURATION;
        if (arrow_rain is UnitShellPlayerRain)
        {
            arrowCountTotal = (arrow_rain as UnitShellPlayerRain).shellCount;
            stickRotate = (arrow_rain as UnitShellPlayerRain).stickRotate;
            moveSecond = (arrow_rain as UnitShellPlayerRain).moveSecond;
            moveFrameCount = moveSecond * Application.targetFrameRate;
            rainDuration = (arrow_rain as UnitShellPlayerRain).rainDuration;
        }

        float area_width = m_player.specialMotionMgr.GetAreaWidth();
        float lossy_scale_value = m_player.transform.lossyScale.x;
        float left_pos_x = m_target_position.x - (area_width / 2) * lossy_scale_value;
        float right_pos_x = m_target_position.x + (area_width / 2) * lossy_scale_value;

		// The batch size per frame needed to fit every arrow into the time left after one flight.
		// For example, 30 arrows at 60 fps with 0.6 - 0.3 s gives 30/18 = 1.67, rounded up to 2.
		int arrowCountOnce = Mathf.CeilToInt(arrowCountTotal / (Application.targetFrameRate * (rainDuration - moveSecond)));
        // If the rain lasts no longer than one flight, all arrows go in a single batch and the
        // flight time shrinks to the rain duration.
        if (rainDuration <= moveSecond)
        {
            arrowCountOnce = arrowCountTotal;
            moveFrameCount = rainDuration * Application.targetFrameRate;
        }

        float waitTime = 1f / Application.targetFrameRate;
        // A batch size of 0 falls back to one arrow per step, spaced evenly over rainDuration. For
        // example, 0.6 s over 30 arrows waits 0.02 s.
        if (arrowCountOnce == 0)
        {
            arrowCountOnce = 1;
            waitTime = rainDuration / arrowCountTotal;
        }
        
        while (arrowCountTotal > 0)
        {
            // The last batch is trimmed to the arrows that remain.
            if (arrowCountTotal < arrowCountOnce)
            {
                arrowCountOnce = arrowCountTotal;
            }

            for (int i = 0; i < arrowCountOnce; i++)
            {
                var copy = GameObject.Instantiate(arrow_obj) as GameObject;
                copy.SetActive(true);

                var defPos = copy.transform.localPosition;
                var defScale = copy.transform.localScale;
                var defAngle = copy.transform.localEulerAngles;

                // Reparenting under the shell manager changes the local values, so the template's
                // local position, scale and angle are restored afterwards.
                copy.transform.parent = shellManager.transformex.transform;
                copy.transform.localPosition = defPos;
                copy.transform.localScale = defScale;
                copy.transform.localEulerAngles = defAngle;

                shellManager.AddUnitShell(copy.GetComponent<UnitShellBase>());

                var sprites = copy.GetComponentsInChildren<ABDynamicSprite>();
                for (int j = 0; j < sprites.Length; j++)
                {
                    sprites[j].Link(m_player);
                }

                if (copy == null)
                {
                    Debug.Log("Do not load " + arrow_path);
                    yield break;
                }

                UnitShellPlayerBase arrow = copy.GetComponent<UnitShellPlayerBase>() as UnitShellPlayerBase;
                if (arrow == null) yield break;
                arrow.Init(m_attack_info);

                UnitBase.eMoveDirection moveDir = m_player.moveDirection;
                var target_y = OKUtility.BATTLE_FIELD_Y * lossy_scale_value;
                // A random whole-unit x between the area edges in unscaled space, then scaled back
                // to world units.
                var target_x = (float)OKUtility.GetRand((int)(left_pos_x / lossy_scale_value), (int)(right_pos_x / lossy_scale_value)) * lossy_scale_value;
                
                float append_y = OKUtility.GetRand(1000, 1500) * lossy_scale_value;
                // The spawn x is moved back along the fall angle (stickRotate - 180) so the arrow
                // lands on target_x. With 270 the angle is 90 degrees, whose tangent is huge, so
                // the arrow spawns almost straight above.
                float append_x = target_x + (append_y - target_y)/Mathf.Tan((stickRotate - 180f) * Mathf.Deg2Rad);

                Vector3 spown_pos = new Vector3(append_x , append_y, m_firepot.transform.position.z);
                Vector3 target_pos = new Vector3(target_x, target_y, 0);
                Vector3 vec = target_pos - spown_pos;
                vec.z = 0;

                float scale = 1f;
                copy.transform.position = spown_pos;
                copy.transform.localScale = new Vector3(m_player.transform.localScale.x * scale,
                                                        m_player.transform.localScale.y * scale,
                                                        m_player.transform.localScale.z);
                copy.transform.localEulerAngles = new Vector3(copy.transform.localEulerAngles.x,
                                                              copy.transform.localEulerAngles.y,
                                                              stickRotate);

                arrow.SetForceRun(true);
                arrow.SetDirection(moveDir);
                // Range is the horizontal distance in unscaled units.
                arrow.SetRange(Mathf.Abs(vec.x/lossy_scale_value));
                
                arrow.SetBaseLine(m_player.unitImage.localPosition.y);
                arrow.SetParentUnit(m_player);
                arrow.SetMoveVector(vec);

                float defVelX = vec.x / m_player.transform.lossyScale.x / moveFrameCount;
                float defVelY = vec.y / m_player.transform.lossyScale.y / moveFrameCount;
                // The per-frame speed in unscaled units needed to cover the path in moveFrameCount
                // frames, truncated to an int. For example, a 1000-unit drop over 18 frames gives
                // 55.
                int defVel = (int)Mathf.Sqrt(Mathf.Pow(defVelX, 2) + Mathf.Pow(defVelY, 2));
                arrow.SetSpeed(defVel);
                arrow.isDestroyByGround = true;
            }
            arrowCountTotal -= arrowCountOnce;

            yield return new WaitForSeconds(waitTime);
        }

        // The template is destroyed only after every batch has been spawned.
        Destroy(arrow_obj);
    }
}
