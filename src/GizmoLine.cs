/*
 * Draws two editor gizmo lines, each from a start point to an end point, in the chosen color, and
 * draws nothing when visible is off.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class GizmoLine : MonoBehaviour
{
	public bool visible = true;
	[HeaderAttribute("Gizmo Line1")] 
	[Space(10)]
	[SerializeField] public Vector3 start1 = new Vector3(0.0f, 0.0f, 0.0f);
	public Vector3 end1 = new Vector3(0.0f, 0.0f, 0.0f);
	[HeaderAttribute("Gizmo Line2")] 
	[Space(10)]
	[SerializeField] public Vector3 start2 = new Vector3(0.0f, 0.0f, 0.0f);
	public Vector3 end2 = new Vector3(0.0f, 0.0f, 0.0f);
	public Color color = Color.yellow;

	/*===================================================================================================*/
	private void OnDrawGizmos()
	{
		if(!visible) return;
		Gizmos.color = color;
		// The TRS matrix makes the points local to this object, so the lines move, turn and scale
		// with it.
		Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);
		Gizmos.DrawLine(start1, end1);
		Gizmos.DrawLine(start2, end2);
	}
}
