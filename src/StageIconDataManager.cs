using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The stage icon data of each world (icon positions, sprites and the roads between stages),
/// read from the world's StageIconDatasBehaviour prefab. LoadData (at the end of the splash)
/// forgets what was read; GetData reads a world on first use.
/// </summary>
public class StageIconDataManager
{
	// ワールドごとのステージアイコンデータのプレハブ
	private const string PATH_STAGE_ICON_DATAS = "WorldMap/StageIconDatas/World{0:D4}";

	private Dictionary<int, StageIconDatas> m_datas = new Dictionary<int, StageIconDatas>();

	/// <summary>
	/// Drops the data read so far, so each world is read again from its prefab.
	/// </summary>
	public void LoadData()
	{
		m_datas.Clear();
	}

	/// <summary>
	/// The data of the world, or null when the world has no data prefab.
	/// </summary>
	public StageIconDatas GetData( int _world_id )
	{
		StageIconDatas data;
		if( m_datas.TryGetValue( _world_id, out data ) ) return data;

		GameObject prefab = Resources.Load<GameObject>( string.Format( PATH_STAGE_ICON_DATAS, _world_id ) );
		StageIconDatasBehaviour behaviour = prefab != null ? prefab.GetComponent<StageIconDatasBehaviour>() : null;
		if( behaviour == null ) return null;

		// The behaviour gathers its children in Awake, so an instance is made and read.
		GameObject go = Object.Instantiate( prefab );
		behaviour = go.GetComponent<StageIconDatasBehaviour>();
		data = behaviour.Data;
		if( data != null ) {
			data.LoadBehaviourData( behaviour );
			m_datas[_world_id] = data;
		}
		Object.Destroy( go );
		return data;
	}
}
