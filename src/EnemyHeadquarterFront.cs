/*
 * Holds the front GameObjects set in the inspector and, on the first read of frontParts, wraps
 * each one in a FrontParts entry that records its local position at that moment.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyHeadquarterFront : MonoBehaviour {
	[SerializeField] private List<GameObject>					m_front_parts = new List<GameObject>();

	private List<EnemyHeadquarterFront.FrontParts>				m_front_parts_list = null;
	public	List<EnemyHeadquarterFront.FrontParts> frontParts{
		get{
			if(m_front_parts_list == null){
				m_front_parts_list = new List<EnemyHeadquarterFront.FrontParts>();
				m_front_parts.ForEach(part => {
						EnemyHeadquarterFront.FrontParts info = new EnemyHeadquarterFront.FrontParts();
						info.target = part;
						info.defalt_position = part.transform.localPosition;
					    m_front_parts_list.Add(info);
				});
			}
			return m_front_parts_list;
		}
	}

	/// <summary>
	/// Pairs a front object with the local position captured when the list was built.
	/// </summary>
	public class FrontParts{

		public GameObject		target;
		public Vector3			defalt_position;
	}
}
