/*
 * Holds a serialized StageIconData on a scene object whose transform later supplies its positions.
 */
using UnityEngine;

/// <summary>
/// ステージマップのアイコンデータ(ビヘイビア)
/// </summary>
public class StageIconDataBehaviour : MonoBehaviour
{
	#region Field
	[SerializeField]
	private StageIconData data;
	#endregion


	#region Property
	public StageIconData Data {
		get { return data; }
	}
	#endregion
}
