using UnityEngine;
using System.Collections;

/// <summary>
/// The flower bed: grows flowers (air) over time, which the user collects by tapping.
/// The made items stand on the building as the objects "Body/Flower1" to "Body/Flower5"; one
/// is shown for each item made. Collecting plays each shown object's get animation in turn, and a
/// time cut shows them all with the appearance effect.
/// </summary>
public class TownBuildingCreateFlower : TownBuildingCreateMaterialBase
{
	private const string PATH_PREFAB_MENU	= "Ui/TownUi/Prefab/CreateFlower";	//!< PrefabPath：メニュー
	private const string OBJECT_PATH		= "Body/Flower";
	private const string ANIME_GET			= "Get";

	protected override GameClass.eProductionItemType productionItemType
	{
		get { return GameClass.eProductionItemType.PRODUCTION_TYPE_FLOWER; }
	}

	/// <summary>
	/// メニューの生成
	/// </summary>
	protected override MenuMaterialBase CreateMenu()
	{
		GameObject prefab = ResourceManager.LoadToLocal<GameObject>( PATH_PREFAB_MENU );
		if( prefab == null ) return null;
		GameObject go = OKUtility.SetupGameObject( Instantiate( prefab ), TownManager.instance.facilityUI );
		MenuMaterialBase menu = go.GetComponent<MenuMaterialBase>();
		if( menu != null ) {
			menu.SetBuilding( this );
		}
		return menu;
	}

	/// <summary>
	/// 表示資産の作成（生産物のオブジェクトを集め、建物のグレードにする）
	/// </summary>
	protected override void CreateAssetMaterial()
	{
		if( m_create_object_list.Count == 0 ) {
			for( int i = 1; i <= ATTACH_NUM; i++ ) {
				Transform trans = transform.Find( OBJECT_PATH + i );
				if( trans != null ) {
					m_create_object_list.Add( new ObjectController( trans.gameObject ) );
				}
			}
		}
		m_material_grade = Mathf.Max( buildingGrade, 1 );
		foreach( ObjectController obj in m_create_object_list ) {
			obj.SetGrade( m_material_grade );
		}
	}

	/// <summary>
	/// 生成数の分だけオブジェクトを表示
	/// </summary>
	protected override void UpdateDisplayByCreateNum()
	{
		base.UpdateDisplayByCreateNum();
		for( int i = 0; i < m_create_object_list.Count; i++ ) {
			m_create_object_list[i].SetActivate( i < m_create_ether_num );
		}
	}

	/// <summary>
	/// Collect direction: the shown objects play their get animation one after another,
	/// TAP_ANIME_WAIT apart; done once the last one has been started and the wait has passed.
	/// </summary>
	protected override bool UpdateGetDirection()
	{
		if( m_tap_material_anime_flag == false ) return true;

		m_tap_anime_wait -= Time.deltaTime;
		if( m_tap_anime_wait > 0.0f ) return false;
		m_tap_anime_wait = TAP_ANIME_WAIT;

		while( m_tap_anime_id < m_create_object_list.Count ) {
			ObjectController obj = m_create_object_list[m_tap_anime_id++];
			if( obj.IsActive() ) {
				obj.PlayAnim( ANIME_GET );
				SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_TAP_FLOWER );
				m_tap_anime_end++;
				return false;
			}
		}

		m_tap_material_anime_flag = false;
		return true;
	}

	/// <summary>
	/// 時間短縮の演出（全てのオブジェクトを順にエフェクト付きで表示）
	/// </summary>
	protected override IEnumerator TimeCrunchDirection()
	{
		m_is_time_crunch_dirc = false;
		for( int i = 0; i < m_create_object_list.Count && i < m_create_ether_num; i++ ) {
			if( m_create_object_list[i].SetActiveWithEffect() ) {
				yield return new WaitForSeconds( TAP_ANIME_WAIT );
			}
		}
		m_is_time_crunch_dirc = true;
	}
}
