using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The stage icon data of each world (icon places, sprites and the roads between stages). A
/// world's data is the file "WorldMap/StageIconDatas/World0001" (world id in four digits): it
/// lays out the StageIconDatasBehaviour tree the world's data is read from, icons and roads as
/// children at their places. LoadData (at the end of the splash) forgets what was read; GetData
/// reads a world on first use.
/// </summary>
public class StageIconDataManager
{
	// ワールドごとのステージアイコンデータ
	private const string PATH_STAGE_ICON_DATAS = "WorldMap/StageIconDatas/World{0:D4}";

	// データファイルの形（ビヘイビアのツリーと同じ並び）
	[System.Serializable]
	private class WorldFile
	{
		public StageIconDatas data;
		public List<IconEntry> icons = new List<IconEntry>();
		public List<SpecialIconEntry> specialIcons = new List<SpecialIconEntry>();
		public List<RoadEntry> roads = new List<RoadEntry>();
	}

	[System.Serializable]
	private class IconEntry
	{
		public StageIconData data;
		public Vector3 position;
		public Vector3 shipOffset;
	}

	[System.Serializable]
	private class SpecialIconEntry
	{
		public StageIconSpecialData data;
		public Vector3 position;
		public Vector3 shipOffset;
	}

	[System.Serializable]
	private class RoadEntry
	{
		public StageRoadRootData data;
		public List<Vector3> points = new List<Vector3>();
	}

	private Dictionary<int, StageIconDatas> m_datas = new Dictionary<int, StageIconDatas>();

	/// <summary>
	/// Drops the data read so far, so each world is read again from its file.
	/// </summary>
	public void LoadData()
	{
		m_datas.Clear();
	}

	/// <summary>
	/// The data of the world, or null when the world has no data file.
	/// </summary>
	public StageIconDatas GetData( int _world_id )
	{
		StageIconDatas data;
		if( m_datas.TryGetValue( _world_id, out data ) ) return data;

		TextAsset text = Resources.Load<TextAsset>( string.Format( PATH_STAGE_ICON_DATAS, _world_id ) );
		if( text == null ) return null;
		WorldFile file = JsonUtility.FromJson<WorldFile>( text.text );
		if( file == null || file.data == null ) return null;

		// The tree is built inactive, so the behaviour gathers its children when it wakes.
		GameObject root = new GameObject( "World" + _world_id );
		root.SetActive( false );
		StageIconDatasBehaviour behaviour = root.AddComponent<StageIconDatasBehaviour>();
		Set( behaviour, file.data );
		foreach( IconEntry icon in file.icons ) {
			Set( AddChild<StageIconDataBehaviour>( root, icon.position, icon.shipOffset ), icon.data );
		}
		foreach( SpecialIconEntry icon in file.specialIcons ) {
			Set( AddChild<StageIconSpecialDataBehaviour>( root, icon.position, icon.shipOffset ), icon.data );
		}
		foreach( RoadEntry road in file.roads ) {
			StageRoadRootDataBehaviour road_behaviour = AddChild<StageRoadRootDataBehaviour>( root, Vector3.zero, null );
			foreach( Vector3 point in road.points ) {
				GameObject dot = new GameObject( "Road" );
				dot.transform.SetParent( road_behaviour.transform, false );
				dot.transform.localPosition = point;
			}
			Set( road_behaviour, road.data );
		}
		root.SetActive( true );

		data = behaviour.Data;
		data.LoadBehaviourData( behaviour );
		m_datas[_world_id] = data;
		Object.Destroy( root );
		return data;
	}

	// ビヘイビアの data に値を入れる
	private static void Set( MonoBehaviour _behaviour, object _data )
	{
		JsonUtility.FromJsonOverwrite( "{\"data\":" + JsonUtility.ToJson( _data ) + "}", _behaviour );
	}

	// 位置つきの子（船の位置はその子）を作る
	private static T AddChild<T>( GameObject _root, Vector3 _position, Vector3? _ship_offset ) where T : MonoBehaviour
	{
		GameObject go = new GameObject( typeof(T).Name );
		go.transform.SetParent( _root.transform, false );
		go.transform.localPosition = _position;
		if( _ship_offset != null ) {
			GameObject ship = new GameObject( "Ship" );
			ship.transform.SetParent( go.transform, false );
			ship.transform.localPosition = _ship_offset.Value;
		}
		return go.AddComponent<T>();
	}
}
