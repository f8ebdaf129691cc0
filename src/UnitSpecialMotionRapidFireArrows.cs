/*
 * Fires one arrow shell per attack event from the firing point toward a target found among the
 * skill's main targets. It remembers the last target so shots keep going toward it when the search
 * finds none. Init locates the firing point and clears the remembered target.
 */
using UnityEngine;
using GameClass;


public class UnitSpecialMotionRapidFireArrows : UnitSpecialMotionBase
{
    private Transform m_firepot;
	private UnitBase.AttackTarget m_last_atk_target;

    //** functions
    public override void Init(TelvaTixBase _player, SpecialMotionInfo _sm_info)
    {
        base.Init(_player, _sm_info);

		m_firepot = _player.eventReceiver.transform.FindChild("Equipment_Cannon");
		if (m_firepot == null)
		{
			m_firepot = m_player.unitImage.transform;
			Debug.LogWarning("Warning: firepot is null.");
		}

		// Cleared on each Init, so the first shot after Init needs a fresh target.
		m_last_atk_target = null;
	}

    public override void AttackProc()
    {
    }

    public override void OnEventAttack()
    {
		if (m_player == null) return;

		string folder_name = string.Empty;
        
		// The path is prefixed with the player's arts path. An attack counter of zero or less uses
		// arrow 1.
		string arrow_path = m_player.GetArtsPath() + "/Eff" + folder_name + "/" +
		    string.Format(OKUtility.PATH_ATTACK_OBJECT_ARROW, (m_player.attackCounter > 0 ? m_player.attackCounter : 1));
		
		UnitBase.AttackTarget target = m_player.SearchAttackTargetByRange(9999f, true, battleUI.skillMainTargets, false, false);
		// Gives up only when the search fails and no target is remembered.
		if (!target.IsValid() && m_last_atk_target == null) return;

		var copy = shellManager.UnitShellFactory<UnitShellBase>(arrow_path);
        if (copy == null)
        {
            Debug.Log("Do not load " + arrow_path);
            return;
        }

        var sprites = copy.GetComponentsInChildren<ABDynamicSprite>();
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].Link(m_player);
        }

        UnitShellPlayerBase arrow = copy.GetComponent<UnitShellPlayerBase>() as UnitShellPlayerBase;
        if (arrow == null) return;
        arrow.Init(m_attack_info);

        UnitBase.eMoveDirection moveDir = m_player.moveDirection;        
		if (!target.IsValid())
		{
			// Falls back to the last stored target, which is set whenever this branch is reached.
			target = m_last_atk_target;
		}
		else if (target != m_last_atk_target)
		{
			// Stores a new AttackTarget holding the unit, collider and distance, not the search
			// result object itself.
			m_last_atk_target = new UnitBase.AttackTarget();
			m_last_atk_target.SetParam(target.unit, target.collider, target.distance);
		}
		// The horizontal gap between the target unit and the player, in local units.
		float range = Mathf.Abs(target.unit.transform.localPosition.x - m_player.transform.localPosition.x);

		Vector3 vec = target.collider.bounds.center - m_firepot.position;
		vec.z = 0;

		float scale = 1f;
		copy.transform.position = m_firepot.position;
		copy.transform.localScale = new Vector3(m_player.transform.localScale.x * scale,
												m_player.transform.localScale.y * scale,
												m_player.transform.localScale.z);

		// The arrow's z rotation follows the vector from the firing point to the collider centre,
		// so a vector of (1,1) gives 45 degrees.
		Vector3 rotatingVal = target.collider.bounds.center - m_firepot.position;
		copy.transform.localEulerAngles = new Vector3( copy.transform.localEulerAngles.x,
		                                               copy.transform.localEulerAngles.y,
		                                               Mathf.Atan2( rotatingVal.y, rotatingVal.x) * Mathf.Rad2Deg);
        
		arrow.SetForceRun(true);
        arrow.SetParentUnit(m_player);
		arrow.SetDirection(moveDir);
		arrow.SetRange(range);
		// Speed is fixed at 80 whatever the distance.
		arrow.SetSpeed(80f);
		arrow.SetBaseLine(m_player.unitImage.localPosition.y);
		arrow.SetMoveVector(vec);
	}
}
