/*
 * Gathers the icon, special icon and road behaviours found under this object when Awake runs. It
 * offers id lookups over them that mirror StageIconDatas, and exposes its serialized
 * StageIconDatas through Data. StageIconDatas.LoadBehaviourData consumes the GetAll methods to
 * copy positions out of these behaviours. Lookups before Awake throw on null lists, and components
 * added after Awake are not seen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ビルド前に、このビヘイビアから各データを書き出し、StageIconDatasへ保存しておく
/// </summary>
public class StageIconDatasBehaviour : MonoBehaviour
{
	#region Field
	/// <summary>
	/// Null until Awake fills it.
	/// </summary>
	private List<StageIconDataBehaviour> iconDataList;

	private List<StageIconSpecialDataBehaviour> iconSpecialDataList;

	private List<StageRoadRootDataBehaviour> roadRootDataList;

	[SerializeField]
	private StageIconDatas data;
	#endregion


	#region Property
	public StageIconDatas Data
	{
		get { return data; }
	}
	#endregion


	#region Method
	void Awake()
	{
		iconDataList = new List<StageIconDataBehaviour>();
		// Passing true includes components on inactive objects, so hidden icons are still
		// collected. This object's own components count too.
		foreach(StageIconDataBehaviour iconDataBehaviour in this.GetComponentsInChildren<StageIconDataBehaviour>(true))
		{
			this.iconDataList.Add(iconDataBehaviour);
		}

		iconSpecialDataList = new List<StageIconSpecialDataBehaviour>();
		foreach(StageIconSpecialDataBehaviour specialIconDataBehaviour in this.GetComponentsInChildren<StageIconSpecialDataBehaviour>(true))
		{
			this.iconSpecialDataList.Add(specialIconDataBehaviour);
		}

		roadRootDataList = new List<StageRoadRootDataBehaviour>();
		foreach(StageRoadRootDataBehaviour roadDataBehaviour in this.GetComponentsInChildren<StageRoadRootDataBehaviour>(true))
		{
			this.roadRootDataList.Add(roadDataBehaviour);
		}
	}

	/// <summary>
	/// ステージIDからアイコンデータ(ビヘイビア)を取得
	/// </summary>
	/// <returns>アイコンデータ(ビヘイビア)</returns>
	/// <param name="stageId">ステージID</param>
	public StageIconDataBehaviour GetIconData(int stageId)
	{
		// First match wins. A miss returns null without logging, unlike
		// StageIconDatas.GetIconData.
		foreach(StageIconDataBehaviour iconDataBehaviour in this.iconDataList)
		{
			if(iconDataBehaviour.Data.StageId == stageId)
			{
				return iconDataBehaviour;
			}
		}
		
		return null;
	}

	/// <summary>
	/// スペシャルアイコンIDからスペシャルアイコンデータ(ビヘイビア)を取得
	/// </summary>
	/// <returns>アイコンデータ(ビヘイビア)</returns>
	/// <param name="specialIconId">スペシャルアイコンID</param>
	public StageIconSpecialDataBehaviour GetIconSpecialData(int specialIconId)
	{
		foreach(StageIconSpecialDataBehaviour iconSpecialDataBehaviour in this.iconSpecialDataList)
		{
			if(iconSpecialDataBehaviour.Data.SpecialIconId == specialIconId)
			{
				return iconSpecialDataBehaviour;
			}
		}
		
		return null;
	}

	/// <summary>
	/// 開始ステージIDから道データ(ビヘイビア)のリストを取得
	/// </summary>
	/// <returns>道データ(ビヘイビア)のリスト</returns>
	/// <param name="startStageId">開始ステージID</param>
	public List<StageRoadRootDataBehaviour> GetRoadRootData(int startStageId)
	{
		// A new list per call, empty when no road starts at startStageId.
		List<StageRoadRootDataBehaviour> roadDataBehaviourList = new List<StageRoadRootDataBehaviour>();
		foreach(StageRoadRootDataBehaviour roadDataBehaviour in this.roadRootDataList)
		{
			if(roadDataBehaviour.Data.StartStageId == startStageId)
			{
				roadDataBehaviourList.Add(roadDataBehaviour);
			}
		}
		
		return roadDataBehaviourList;
	}

	/// <summary>
	/// すべてのステージアイコンデータ(ビヘイビア)を取得できるIEnumerableを作成
	/// </summary>
	/// <returns>IEnumerable</returns>
	public IEnumerable<StageIconDataBehaviour> GetAllIconData()
	{
		// Deferred: a null list throws only when enumeration begins, not when this is called.
		foreach(StageIconDataBehaviour iconDataBehaviour in iconDataList)
		{
			yield return iconDataBehaviour;
		}
	}

	/// <summary>
	/// すべてのステージスペシャルアイコンデータ(ビヘイビア)を取得できるIEnumerableを作成
	/// </summary>
	/// <returns>IEnumerable</returns>
	public IEnumerable<StageIconSpecialDataBehaviour> GetAllIconSpecialData()
	{
		foreach(StageIconSpecialDataBehaviour iconSpecialDataBehaviour in iconSpecialDataList)
		{
			yield return iconSpecialDataBehaviour;
		}
	}

	/// <summary>
	/// すべての道データ(ビヘイビア)を取得できるIEnumerableを作成
	/// </summary>
	/// <returns>IEnumerable</returns>
	public IEnumerable<StageRoadRootDataBehaviour> GetAllRoadRootData()
	{
		foreach(StageRoadRootDataBehaviour roadDataBehaviour in roadRootDataList)
		{
			yield return roadDataBehaviour;
		}
	}
	#endregion
}
