/*
 * Turns this transform about Z toward the parent's main target each frame unless the battle
 * manager's pauseActvSkill is set. The angle from the parent's facing to the target gets a sign
 * from the vertical direction, is mapped from angleLimit onto rotation, and is eased toward.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
	public Vector2 angleLimit;
	public Vector2 rotation;

	private UnitEnemyBase m_parent;

	private UnitBase m_target;

	public void  Init(UnitEnemyBase _parent)
	{
		m_parent = _parent;
	}

	void  Update()
	{
		if (m_parent != null && !m_parent.battleManager.pauseActvSkill)
		{
			m_target = m_parent.GetMainTarget();

			if (m_target != null)
			{
				float current = transform.localEulerAngles.z;

				// Direction to the target's CENTER collider centre, flattened to the XY plane.
				Vector3 diff = ((Vector3)m_target.checkedColliders[(int)UnitBase.eCollider.CENTER].bounds.center - transform.position).normalized;
				diff.z = 0;

				float angle = Vector3.Angle(m_parent.moveDirection == UnitBase.eMoveDirection.LEFT ? Vector3.left : Vector3.right, diff);

				// Vector3.Angle is 0 to 180, so targets below get negative angles.
				if(diff.y < 0) angle = -angle;

				// Mathf.Lerp clamps, so angles past the limits pin to the rotation ends; with
				// angleLimit (-30, 30) and rotation (-20, 20), 15° gives 0.75 and then 10°.
				angle = (angle - angleLimit.x) / (angleLimit.y - angleLimit.x);
				angle = Mathf.Lerp(rotation.x, rotation.y, angle);
					
				// Each frame closes 35% of the remaining gap.
				transform.localEulerAngles = new Vector3( 0f, 0f, Mathf.LerpAngle(current, angle, 0.35f) );
			}
		}

    }
}
