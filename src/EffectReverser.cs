using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Put on an effect prefab that must be mirrored for units facing left. It records the direction
/// the effect faces now (prefabs are made facing right) and the children whose local z is negated
/// when it turns (EffectController.SetDirection).
/// </summary>
public class EffectReverser : MonoBehaviour
{
	public UnitBase.eMoveDirection m_dir = UnitBase.eMoveDirection.RIGHT;
	public List<GameObject> m_reverse_target = new List<GameObject>();
}
