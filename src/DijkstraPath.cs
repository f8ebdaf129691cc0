/*
 * A serializable link to another DijkstraNode, with an integer cost that defaults to 1.
 */
using System;
using UnityEngine;

[ Serializable ]
public class DijkstraPath
{
	public enum ePathType : int
	{
		NODE = 0,
		OTHER_AREA,
	}

	[ SerializeField ]
	public DijkstraNode m_node;
	
	[ SerializeField ]
	public int m_cost = 1;
}
