/*
 * Indexes one world's stage icons, special icons and roads by id, after LoadBehaviourData has
 * filled three lists from a StageIconDatasBehaviour. Only worldId carries SerializeField. The
 * three lists are built at runtime by that load, and every other method iterates them, so calling
 * any of them first throws on a null list. Single-item lookups log an error and return null on a
 * miss. Road queries return new lists that may be empty. The GetAll methods lazily yield the
 * current list contents.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ステージマップのアイコンデータをまとめて管理するモデル
/// </summary>
[System.Serializable]
public class StageIconDatas
{
	#region Field
	[SerializeField]
	[Tooltip("対応するワールドID")]
	private int worldId;

	/// <summary>
	/// Built in the behaviour's discovery order; GetIconData returns the first match, so a
	/// duplicated StageId hides later entries.
	/// </summary>
	private List<StageIconData> iconDataList;

	private List<StageIconSpecialData> iconSpecialDataList;

	/// <summary>
	/// Several roads may share a start or end stage, which is why the road queries collect every
	/// match instead of the first.
	/// </summary>
	private List<StageRoadRootData> roadRootDataList;
	#endregion


	#region Property
	/// <summary>
	/// ワールドID
	/// </summary>
	public int WorldId {
		get { return worldId; }
	}
	#endregion


	#region Method
	/// <summary>
	/// ステージIDからアイコンデータを取得
	/// </summary>
	/// <returns>アイコンデータ</returns>
	/// <param name="stageId">ステージID</param>
	public StageIconData GetIconData(int stageId)
	{
		// Linear scan, so each call costs one pass over all icons.
		foreach(StageIconData iconData in iconDataList)
		{
			if(iconData.StageId == stageId)
			{
				return iconData;
			}
		}

		// A missing id is reported but not thrown; callers get null and must check before use.
		Debug.LogError("ステージアイコンデータが見つかりません. id:" + stageId);
		return null;
	}

	/// <summary>
	/// スペシャルアイコンIDからスペシャルアイコンデータを取得
	/// </summary>
	/// <returns>ステージスペシャルアイコンデータ</returns>
	/// <param name="specialIconId">スペシャルアイコンID</param>
	public StageIconSpecialData GetIconSpecialData(int specialIconId)
	{
		foreach(StageIconSpecialData data in iconSpecialDataList)
		{
			if(data.SpecialIconId == specialIconId) 
			{
				return data;
			}
		}
		
		Debug.LogError("ステージスペシャルアイコンデータが見つかりません. id:" + specialIconId);
		return null;
	}

	/// <summary>
	/// 開始ステージIDから道データのリストを取得
	/// </summary>
	/// <returns>道データのリスト</returns>
	/// <param name="startStageId">ステージID</param>
	public List<StageRoadRootData> GetRoadRootDataByStart(int startStageId)
	{
		// A fresh list per call, empty when nothing matches, so callers can change it without
		// touching roadRootDataList.
		List<StageRoadRootData> dataList = new List<StageRoadRootData>();

		foreach(StageRoadRootData data in roadRootDataList)
		{
			if(data.StartStageId == startStageId)
			{
				dataList.Add(data);
			}
		}

		return dataList;
	}

	/// <summary>
	/// 終了ステージIDから道データのリストを取得
	/// </summary>
	/// <returns>道データのリスト</returns>
	/// <param name="endStageId">ステージID</param>
	public List<StageRoadRootData> GetRoadRootDataByEnd(int endStageId)
	{
		List<StageRoadRootData> dataList = new List<StageRoadRootData>();

		foreach(StageRoadRootData data in roadRootDataList)
		{
			if(data.EndStageId == endStageId)
			{
				dataList.Add(data);
			}
		}

		return dataList;
	}

	/// <summary>
	/// 開始スペシャルステージIDから道データのリストを取得
	/// </summary>
	/// <returns>道データのリスト</returns>
	/// <param name="startSpecialStageId">開始スペシャルステージID</param>
	public List<StageRoadRootData> GetRoadRootDataByStartSpecial(int startSpecialStageId)
	{
		List<StageRoadRootData> dataList = new List<StageRoadRootData>();
		
		foreach(StageRoadRootData data in roadRootDataList)
		{
			// Matches roads whose start is a special icon, using the special id and not a stage
			// id.
			if(data.StartStageSpecialId == startSpecialStageId)
			{
				dataList.Add(data);
			}
		}
		
		return dataList;
	}

	/// <summary>
	/// すべてのステージアイコンデータを取得できるIEnumerableを作成
	/// </summary>
	/// <returns>IEnumerable</returns>
	public IEnumerable<StageIconData> GetAllIconData()
	{
		// Deferred: nothing is read until the caller starts enumerating.
		foreach(StageIconData data in iconDataList)
		{
			yield return data;
		}
	}

	/// <summary>
	/// すべてのステージスペシャルアイコンデータを取得できるIEnumerableを作成
	/// </summary>
	/// <returns>IEnumerable</returns>
	public IEnumerable<StageIconSpecialData> GetAllIconSpecialData()
	{
		foreach(StageIconSpecialData data in iconSpecialDataList)
		{
			yield return data;
		}
	}

	/// <summary>
	/// すべての道データを取得できるIEnumerableを作成
	/// </summary>
	/// <returns>IEnumerable</returns>
	public IEnumerable<StageRoadRootData> GetAllRoadRootData()
	{
		foreach(StageRoadRootData data in roadRootDataList)
		{
			yield return data;
		}
	}

	/// <summary>
	/// ビヘイビアデータを読み込む
	/// </summary>
	/// <param name="behaviour">ビヘイビア</param>
	public void LoadBehaviourData(StageIconDatasBehaviour behaviour)
	{
		// Each list is replaced, not appended to, so loading twice does not duplicate entries.
		iconDataList = new List<StageIconData>();
		// Relies on the behaviour's Awake having run; before that its lists are null and this
		// enumeration throws.
		foreach(StageIconDataBehaviour iconDataBehaviour in behaviour.GetAllIconData())
		{
			// Each data object first pulls position values from its own behaviour's transform. The
			// same instance the behaviour holds is then stored, so later changes through either
			// reference are shared.
			iconDataBehaviour.Data.LoadBehaviourData(iconDataBehaviour);
			iconDataList.Add(iconDataBehaviour.Data);
		}

		iconSpecialDataList = new List<StageIconSpecialData>();
		foreach(StageIconSpecialDataBehaviour specialIconDataBehaviour in behaviour.GetAllIconSpecialData())
		{
			specialIconDataBehaviour.Data.LoadBehaviourData(specialIconDataBehaviour);
			iconSpecialDataList.Add(specialIconDataBehaviour.Data);
		}

		roadRootDataList = new List<StageRoadRootData>();
		foreach(StageRoadRootDataBehaviour roadRootDataBehaviour in behaviour.GetAllRoadRootData())
		{
			roadRootDataBehaviour.Data.LoadBehaviourData(roadRootDataBehaviour);
			roadRootDataList.Add(roadRootDataBehaviour.Data);
		}
	}
	#endregion
}
