/*
 * Describes one road between two stages: serialized start and end stage ids, special ids that
 * default to -1, and a runtime list of road icon positions. LoadBehaviourData copies the local
 * positions of a StageRoadRootDataBehaviour's child transforms into that list. It must run before
 * GetRoadIconPositions is enumerated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StageRoadRootData
{
	[SerializeField]
	private int startStageId;

	[SerializeField]
	private int endStageId;

	[SerializeField]
	private int startStageSpecialId = -1;

	[SerializeField]
	private int endStageSpecialId = -1;

	/// <summary>
	/// Not serialized, so it stays null until LoadBehaviourData fills it.
	/// </summary>
	private List<Vector3> roadIconPositions;

	public int StartStageId
	{
		get
		{
			return startStageId;
		}
	}

	public int EndStageId
	{
		get
		{
			return endStageId;
		}
	}

	public int StartStageSpecialId
	{
		get
		{
			return startStageSpecialId;
		}
	}

	public int EndStageSpecialId
	{
		get
		{
			return endStageSpecialId;
		}
	}

	/// <summary>
	/// This is a lazy iterator, so a null list only throws once the caller starts enumerating, not
	/// at this call.
	/// </summary>
	public IEnumerable<Vector3> GetRoadIconPositions()
	{
		foreach (Vector3 roadIconPosition in roadIconPositions)
		{
			yield return roadIconPosition;
		}
	}

	public void LoadBehaviourData(StageRoadRootDataBehaviour behaviour)
	{
		// Each call replaces the list, so repeated loads do not accumulate positions. Positions
		// are local to the behaviour's transform and kept in child order.
		roadIconPositions = new List<Vector3>();
		foreach (Transform roadIconTransform in behaviour.GetRoadIconTransforms())
		{
			roadIconPositions.Add(roadIconTransform.localPosition);
		}
	}
}
