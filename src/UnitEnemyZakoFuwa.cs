/*
 * Makes an enemy hover at a fixed offset above a remembered ground height, base_pos_y. It can lift
 * off or land either at once or with an eased move over a delay. When knocked down it drops 10
 * units per update to the ground height and enters DOWN_IDLE. After every normal state update it
 * climbs back 10 units per call until it reaches its hover height again. Run also cross-fades an
 * optional "Flying Layer" in the animator between "Run" and "None" according to the state.
 */
using UnityEngine;

/// <summary>
/// 浮遊する敵用クラス.
/// </summary>
public class UnitEnemyZakoFuwa : UnitEnemyZako
{
    /// <summary>初期座標y.</summary>
    private float m_basic_local_position_y;
    /// <summary>地面誤差.</summary>
    private float base_pos_y;

    /// <summary>走りアニメーション.</summary>
    private bool m_called_flying_run;

    /// <summary>
    /// Stays -1 when the animator has no "Flying Layer", which turns off the layer cross-fades in
    /// Run.
    /// </summary>
    private int m_flying_layer_index = -1;

    /// <summary>Move data init.</summary>
    public override void InitCommon(bool _is_enemy)
    {
        base.InitCommon(_is_enemy);
        m_is_flying = true;
        m_basic_local_position_y = OKUtility.FUWA_BASIC_LOCAL_POSITION_Y;
        m_flying_layer_index = unitAnimation.GetLayerIndex("Flying Layer");
    }

    /// <summary>表裏で距離感を維持.</summary>
    public override void adjLine()
    {
        base.adjLine();
        // The ground height is taken after the base class has moved the unit, so the hover is
        // measured from the adjusted line.
        base_pos_y = transformex.localPosition.y;
    }

    /// <summary>浮遊.</summary>
    public override void SetFly()
    {
        if (m_is_flying) {
            // The current height becomes the ground height, so this must be called while the unit
            // stands on the ground.
            base_pos_y = transformex.localPosition.y;
            transformex.localPosition = new Vector3(transformex.localPosition.x, base_pos_y + m_basic_local_position_y, transformex.localPosition.z);
        }
    }
    float flyTimer;
    float flyTimerMax;
    float flyFrom;
    float flyTo;
    Easing.EASING_TYPE flyEasing;

    public override void SetFly(bool on, float delay, int easing = 0)
    {
        m_is_flying = on;
        // A zero delay snaps straight to the hover or ground height; any other delay starts the
        // eased move that Run advances.
        if (delay == 0f){
            transformex.localPosition = new Vector3(transformex.localPosition.x, on ? base_pos_y + m_basic_local_position_y : base_pos_y, transformex.localPosition.z);
        } else {
            flyFrom = transformex.localPosition.y;
            // The target is an absolute y, and Run writes the eased value as an absolute y too.
            flyTo = on ? base_pos_y + m_basic_local_position_y : base_pos_y;
            flyTimerMax = delay;
            flyTimer = flyTimerMax;
            flyEasing = (Easing.EASING_TYPE)easing;
        }
    }

    /// <summary>移動.</summary>
    protected override void StmEnemyUpdateMove()
    {
        base.StmEnemyUpdateMove();
        // Every normal state update ends with StmUpdateDownPost, so a landed unit keeps climbing
        // back to its hover height.
        StmUpdateDownPost();
    }

    /// <summary>待機.</summary>
    protected override void StmEnemyUpdateIdle()
    {
        base.StmEnemyUpdateIdle();
        StmUpdateDownPost();
    }

    /// <summary>攻撃.</summary>
    protected override void StmEnemyUpdateAttackExec()
    {
        base.StmEnemyUpdateAttackExec();
        StmUpdateDownPost();
    }

    /// <summary>攻撃待機.</summary>
    protected override void StmEnemyUpdateAttackWait()
    {
        base.StmEnemyUpdateAttackWait();
        StmUpdateDownPost();
    }

    /// <summary>待機.</summary>
    protected override void StmBaseDummy()
    {
        base.StmBaseDummy();
        StmUpdateDownPost();
    }

	/// <summary>ダウン.</summary>
	protected override void StmEnemyUpdateDownBase(){
        m_is_flying = false;
		Vector3 pos = transformex.localPosition;
		// The unit drops 10 units per call. For example, starting 20 above ground, two calls reach
		// the ground and the third snaps it there and switches to DOWN_IDLE with a fresh down
		// timer.
		if(transformex.localPosition.y > base_pos_y){
			pos.y -= 10f;
		}
		if(transformex.localPosition.y <= base_pos_y){
			pos.y = base_pos_y;
            stateMachine.ChangeState(eState.DOWN_IDLE);
            m_down_resttime_cur = m_down_resttime_max;
		}
		transformex.localPosition = pos;
	}

	/// <summary>ダウン後処理.</summary>
	protected override void StmUpdateDownPost(){
        // Each call climbs 10 units and is clamped at the target, so from 25 below it takes three
        // calls: 15, then 5, then clamped.
        m_is_flying = true; 
        float destpos_y = base_pos_y + m_basic_local_position_y;
		Vector3 pos = transformex.localPosition;
        if (transformex.localPosition.y < destpos_y){
			pos.y += 10f;
		}
		if(pos.y > destpos_y){
			pos.y = destpos_y;
		}
		transformex.localPosition = pos;
	}

    /// <summary>実行001.</summary>
    public override void Run()
    {
        base.Run();
        // Progress is one minus the remaining fraction of time. For example, with a delay of 0.5,
        // after 0.1 seconds 0.4 remains and the eased value is at 0.2. Zero HP ends the move at
        // once at the target height.
        if (flyTimer > 0)
        {
            flyTimer -= m_delta_time;
            if (flyTimer <= 0)
                flyTimer = 0;
            if (lifeHp <= 0)
                flyTimer = 0;
            transformex.localPosition = new Vector3(transformex.localPosition.x, Easing.Ease(flyFrom, flyTo, 1 - (flyTimer / flyTimerMax), flyEasing), transformex.localPosition.z);
            // The eased height above base_pos_y is also kept as the hover offset, so
            // StmUpdateDownPost aims for the new height afterwards.
            m_basic_local_position_y = Easing.Ease(flyFrom, flyTo, 1 - (flyTimer / flyTimerMax), flyEasing) - base_pos_y;
        }

        if (m_flying_layer_index >= 0)
        {
            switch (stateMachine.stateCur)
            {
                case eState.MOVE_WAIT:
                case eState.MOVE_EXEC:
                case eState.ATTACK_WAIT:
                    // The flag makes each cross-fade start only once on entering or leaving these
                    // states, rather than on every frame.
                    if (!m_called_flying_run)
                    {
                        m_called_flying_run = true;
                        unitAnimation.CrossFade("Run", 0.2f, m_flying_layer_index);
                    }
                    break;
                default:
                    if (m_called_flying_run)
                    {
                        m_called_flying_run = false;
                        unitAnimation.CrossFade("None", 0.2f, m_flying_layer_index);
                    }
                    break;
            }
        }
    }
}
