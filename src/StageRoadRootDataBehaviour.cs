/*
 * Wraps a serialized StageRoadRootData in a component and yields its direct child transforms in
 * order. StageRoadRootData.LoadBehaviourData turns these into road icon positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class StageRoadRootDataBehaviour : MonoBehaviour
{
	[SerializeField]
	private StageRoadRootData data;

	public StageRoadRootData Data
	{
		get
		{
			return data;
		}
	}

	public IEnumerable<Transform> GetRoadIconTransforms()
	{
		foreach (Transform t in base.transform)
		{
			yield return t;
		}
	}
}
