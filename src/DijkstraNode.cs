/*
 * Draws a gizmo ray from this node halfway toward each linked node, and drops links whose node is
 * missing.
 */
using System.Collections.Generic;
using UnityEngine;

public class DijkstraNode : MonoBehaviour
{
	[SerializeField]
	public List<DijkstraPath> m_paths;

	void OnDrawGizmos()
	{
		// FindAll(t => true) returns a new list, so removing entries from m_paths inside this loop
		// does not disturb the enumeration.
		this.m_paths.FindAll( t => true ).ForEach( delegate(DijkstraPath path) {
			if( path.m_node == null ){
				this.m_paths.Remove( path );
				return;
			}
			
			Vector3 direction = path.m_node.transform.position - this.transform.position;
			
			Gizmos.DrawRay( this.transform.position, direction / 2.0f );
		} );
	}
}
