using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The opening effect of the world map after a stage is cleared. SetupOpenStages picks the stage
/// the ship comes from, the stages that open (the ends of the roads leaving it) and the icons of
/// the area that opens; the SetAllObjectGraphics* calls hide what the effect is to reveal. A
/// Start*Effect call then reveals the road dots one by one and then the opened icons (all icons
/// of the new area for an area opening), moving the ship to the new stage. Update drives it;
/// SkipEffect shows everything at once. IsEnd is true when no effect runs.
/// </summary>
public class WorldMapOpenEffect
{
	private const float ROAD_DOT_INTERVAL	= 0.1f;	// 道の点を一つ出す間隔
	private const float ICON_INTERVAL		= 0.3f;	// アイコンを一つ出す間隔
	private const float END_WAIT			= 0.5f;	// 最後に待つ時間

	private enum ePhase
	{
		NONE,		// 演出なし
		ROAD,		// 道の表示
		ICON,		// アイコンの表示
		END_WAIT,	// 終了待ち
	}

	private StageIconManager m_stage_icon_manager;
	private WorldMapCameraController m_camera_controller;
	private WorldMapShip m_ship;

	private StageIcon m_prev_stage_icon;
	private List<StageIcon> m_open_stage_icons = new List<StageIcon>();
	private List<StageIcon> m_area_aim_icons = new List<StageIcon>();

	private List<StageIcon> m_reveal_dots = new List<StageIcon>();
	private List<StageIcon> m_reveal_icons = new List<StageIcon>();
	private int m_reveal_index;
	private float m_timer;
	private ePhase m_phase = ePhase.NONE;

	/// <summary>
	/// 開放されるステージのアイコン
	/// </summary>
	public List<StageIcon> OpenStageIcons
	{
		get { return m_open_stage_icons; }
	}

	public void Init( StageIconManager _stage_icon_manager, int _world_id, WorldMapCameraController _camera_controller, WorldMapShip _ship, GameClass.Quest.eBattleDifficultyMode _difficulty, bool _is_version_end )
	{
		m_stage_icon_manager = _stage_icon_manager;
		m_camera_controller = _camera_controller;
		m_ship = _ship;
		m_phase = ePhase.NONE;
	}

	/// <summary>
	/// Takes the opening from the map: from the previous stage (the active one when there is
	/// none) to the stages its roads lead to, and the icons of the active stage's area.
	/// </summary>
	public void SetupOpenStages( StageIconDatas _icon_datas, WorldMap _world_map )
	{
		StageIcon prev = null;
		if( _world_map.activePrevStageData != null ) {
			prev = m_stage_icon_manager.GetSameIdStage( _world_map.activePrevStageData.id );
		}
		if( prev == null ) {
			prev = m_stage_icon_manager.activeStage;
		}

		List<StageIcon> open_stages = new List<StageIcon>();
		if( prev != null && m_stage_icon_manager.allRoadDatas != null ) {
			foreach( WorldMapEffect.RoadRootData road in m_stage_icon_manager.allRoadDatas ) {
				if( road.startStage == prev && road.endStage != null && !open_stages.Contains( road.endStage ) ) {
					open_stages.Add( road.endStage );
				}
			}
		}
		if( open_stages.Count == 0 && m_stage_icon_manager.activeStage != null ) {
			open_stages.Add( m_stage_icon_manager.activeStage );
		}

		List<StageIcon> area_aim_icons = new List<StageIcon>();
		if( _world_map.activeStageData != null ) {
			foreach( StageIcon icon in m_stage_icon_manager.GetAllStages() ) {
				if( icon.stageData != null && icon.stageData.destination_id == _world_map.activeStageData.destination_id ) {
					area_aim_icons.Add( icon );
				}
			}
		}

		SetupOpenStages( prev, open_stages, area_aim_icons );
	}

	public void SetupOpenStages( StageIcon _prev_stage_icon, List<StageIcon> _open_stages, List<StageIcon> _area_aim_icons )
	{
		m_prev_stage_icon = _prev_stage_icon;
		m_open_stage_icons = _open_stages ?? new List<StageIcon>();
		m_area_aim_icons = _area_aim_icons ?? new List<StageIcon>();
	}

	// 開放される道の点（開始アイコンから開放アイコンへの道）
	private List<StageIcon> GetRoadDots( List<StageIcon> _targets )
	{
		List<StageIcon> dots = new List<StageIcon>();
		if( m_stage_icon_manager == null || m_stage_icon_manager.allRoadDatas == null ) return dots;
		foreach( WorldMapEffect.RoadRootData road in m_stage_icon_manager.allRoadDatas ) {
			if( road.startStage != m_prev_stage_icon || !_targets.Contains( road.endStage ) ) continue;
			List<WorldMapEffect.RoadData> datas = new List<WorldMapEffect.RoadData>( road.roadDatas );
			datas.Sort( ( a, b ) => a.index - b.index );
			foreach( WorldMapEffect.RoadData data in datas ) {
				if( data.icon != null ) dots.Add( data.icon );
			}
		}
		return dots;
	}

	// 開放される全てのアイコン（エリア開放ではエリアのアイコンも）
	private List<StageIcon> GetOpenIcons( bool _is_area )
	{
		List<StageIcon> icons = new List<StageIcon>( m_open_stage_icons );
		if( _is_area ) {
			foreach( StageIcon icon in m_area_aim_icons ) {
				if( !icons.Contains( icon ) ) icons.Add( icon );
			}
		}
		return icons;
	}

	private static void SetVisible( List<StageIcon> _icons, bool _visible )
	{
		foreach( StageIcon icon in _icons ) {
			if( icon != null ) icon.SetVisible( _visible, true );
		}
	}

	/// <summary>
	/// ステージ開放前の見た目（開放ステージと道を隠す）
	/// </summary>
	public void SetAllObjectGraphicsBeforeStage()
	{
		SetVisible( GetRoadDots( m_open_stage_icons ), false );
		SetVisible( GetOpenIcons( false ), false );
	}

	/// <summary>
	/// エリア開放前の見た目（エリアのアイコンと道を隠す）
	/// </summary>
	public void SetAllObjectGraphicsBeforeArea()
	{
		SetVisible( GetRoadDots( GetOpenIcons( true ) ), false );
		SetVisible( GetOpenIcons( true ), false );
	}

	/// <summary>
	/// 演出後の見た目（全て表示）
	/// </summary>
	public void SetAllObjectGraphicsAfterEffect()
	{
		SetVisible( GetRoadDots( GetOpenIcons( true ) ), true );
		SetVisible( GetOpenIcons( true ), true );
	}

	public void StartStageOpenEffect()
	{
		Start( false, SoundInfo.eSeId.MAP_RELEASE_SYMBOL );
	}

	public void StartAreaOpenEffect()
	{
		Start( true, SoundInfo.eSeId.MAP_RELEASE_BIG_SYMBOL_01 );
	}

	/// <summary>
	/// The version's last stage was cleared: the end point opens like a stage.
	/// </summary>
	public void StartVersionEndStageOpenEffect()
	{
		Start( false, SoundInfo.eSeId.MAP_RELEASE_BIG_SYMBOL_02 );
	}

	private SoundInfo.eSeId m_icon_se = SoundInfo.eSeId.NONE;

	private void Start( bool _is_area, SoundInfo.eSeId _icon_se )
	{
		m_icon_se = _icon_se;
		m_reveal_icons = GetOpenIcons( _is_area );
		m_reveal_dots = GetRoadDots( m_reveal_icons );
		SetVisible( m_reveal_dots, false );
		SetVisible( m_reveal_icons, false );
		if( m_camera_controller != null && m_prev_stage_icon != null ) {
			m_camera_controller.StartMoveAuto( m_prev_stage_icon.transform.localPosition );
		}
		m_reveal_index = 0;
		m_timer = 0.0f;
		m_phase = ePhase.ROAD;
		if( m_reveal_dots.Count > 0 ) {
			SoundUtil.PlaySE( SoundInfo.eSeId.MAP_RELEASE_ROUTE );
		}
	}

	/// <summary>
	/// 演出をスキップ（全て表示して終了）
	/// </summary>
	public void SkipEffect()
	{
		SetVisible( m_reveal_dots, true );
		SetVisible( m_reveal_icons, true );
		m_reveal_dots.Clear();
		m_reveal_icons.Clear();
		m_phase = ePhase.NONE;
	}

	public bool IsEnd()
	{
		return m_phase == ePhase.NONE;
	}

	public void Update()
	{
		if( m_phase == ePhase.NONE ) return;
		m_timer -= Time.deltaTime;
		if( m_timer > 0.0f ) return;

		switch( m_phase )
		{
		case ePhase.ROAD:
			if( m_reveal_index < m_reveal_dots.Count ) {
				m_reveal_dots[m_reveal_index++].SetVisible( true, true );
				m_timer = ROAD_DOT_INTERVAL;
				break;
			}
			m_reveal_index = 0;
			m_phase = ePhase.ICON;
			break;
		case ePhase.ICON:
			if( m_reveal_index < m_reveal_icons.Count ) {
				StageIcon icon = m_reveal_icons[m_reveal_index++];
				icon.SetVisible( true, true );
				icon.UpdateIconVisible( true );
				SoundUtil.PlaySE( m_icon_se );
				if( m_reveal_index == 1 && m_ship != null ) {
					m_ship.RequestMoveShip( icon );
				}
				m_timer = ICON_INTERVAL;
				break;
			}
			m_timer = END_WAIT;
			m_phase = ePhase.END_WAIT;
			break;
		case ePhase.END_WAIT:
			m_reveal_dots.Clear();
			m_reveal_icons.Clear();
			m_phase = ePhase.NONE;
			break;
		}
	}
}
