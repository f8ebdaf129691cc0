/*
 * Builds and runs the town field: it loads the background, areas and buildings from the Town asset
 * bundle, then drives a small state machine that plays area grade-up, new-area and town-quest
 * effects one at a time before settling into a stand-by state that handles taps on town objects.
 * Awake registers the states and publishes the singleton, Init enters LOAD, and Run advances the
 * machine by calling ExecUpdate, so it must be called repeatedly. Areas, buildings and billboards
 * are kept in lists that GetBuilding, GetTownArea and the name-based billboard lookups search, and
 * a building is only created once its area exists. The static TownUtility flags canTouch and
 * canMoveCamera are cleared while an effect plays and set again when the effect chain ends in
 * STAND_BY.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 町のフィールド基底
/// </summary>
public class TownFieldManager : GMonoBehaviour
{
	
	/// <summary> インスタンス </summary>
	private static TownFieldManager s_instance = null;

	/// <summary> インスタンス </summary>
	public static TownFieldManager instance
	{
		// Null until Awake has run on an instance; Awake overwrites it, so the most recently
		// awakened manager is the one returned.
		get{ return s_instance; }
	}
	
	/// <summary>
	/// Name of the child transform that Awake looks up; Transform.Find returns null if no such
	/// child exists, and that parent receives every area object and is the fallback parent for
	/// extra assets.
	/// </summary>
	private const string ATTACH_AREA = "Area";
	private const string NAME_AREA_DATA = "MBg";
	private const string NAME_BUILDING_DATA = "MBuild";
	private const string PATH_PREFAB_MEDAL_OBJECT_COMFRIM = "Ui/TownUi/Prefab/TownObjectKey";
	private const float MEDAL_OBJECT_COMFIRM_HEIGHT_MAX = 2.25f;
	private const float MEDAL_OBJECT_COMFIRM_AJUST = 65f;
	private const float MEDAL_OBJECT_ALPHA_DEFAULT = 1f;
	private const float MEDAL_OBJECT_ALPHA_COMFIRM = 0.746f;
	private const float DRAG_THRESHHOLD = 50f;
	private Transform m_area_attach_parent;
	/// <summary> ステートマシン </summary>
	private StateMachine<eState> m_sm;
	/// <summary> エリア基底リスト </summary>
	private List<TownAreaBase> m_town_area_list = new List<TownAreaBase>();
	/// <summary> 建物リスト </summary>
	private List<TownBuildingBase> m_buildings = new List<TownBuildingBase>();
	/// <summary> 看板リスト </summary>
	private List<TownBillBoard> m_bill_boards = new List<TownBillBoard>();
	/// <summary> キャッシュトランスフォーム </summary>
	private Transform m_cache_trans;
	/// <summary> エリアコントローラー </summary>
	private AreaController m_area_controller;
	
	/// <summary> エリアを出現させる演出 </summary>
	private AddTownArea m_add_town_area;
	/// <summary> エリアを出現させた数 </summary>
	private int m_add_area_count = 0;
	/// <summary> タッチコントローラー </summary>
	private TouchController m_tc;
	/// <summary> ロード完了フラグ </summary>
	private bool m_is_loaded = false;
	/// <summary> タッチ開始位置 </summary>
	private Vector3 m_touch_start_pos = Vector3.zero;
	/// <summary> 追加ロード対象の情報配列 </summary>
	private readonly AdditionalLoadInfo[] ADDITIONAL_LOAD_ASSET_INFOS = new AdditionalLoadInfo[]
	{
		new AdditionalLoadInfo(3, 51, "ship10", typeof(TownShipController)),
		new AdditionalLoadInfo(3, 51, "Baggage01", typeof(TownShipBaggage)),
	};

	/// <summary>
	/// AdditionalLoadInfo構造体
	/// </summary>
	private struct AdditionalLoadInfo
	{
		/// <summary> Area ID </summary>
		private int m_area_id;
		/// <summary> Building ID </summary>
		private int m_building_id;
		/// <summary> 接尾辞 </summary>
		private string m_surfix;
		/// <summary> コンポーネント型 </summary>
		private System.Type m_component_type;

		public AdditionalLoadInfo(int _areaId, int _bldId, string _surfix, System.Type _componentType)
		{
			m_area_id = _areaId;
			m_building_id = _bldId;
			m_surfix = _surfix;
			m_component_type = _componentType;
		}

		/// <summary> Getter >> m_area_id </summary>
		public int areaId
		{
			get { return m_area_id; }
		}

		/// <summary> Getter >> m_building_id </summary>
		public int buildingId
		{
			get { return m_building_id; }
		}

		/// <summary> Getter >> m_surfix </summary>
		public string surfix
		{
			get { return m_surfix; }
		}

		/// <summary> Getter >> m_component_type </summary>
		public System.Type componentType
		{
			get { return m_component_type; }
		}

		/// <summary> ロードアセット名を作成する </summary>
		public string loadAssetName
		{
			get
			{
				const string prefix = "MBuild";
				// For building 51 with suffix "ship10" this gives "MBuild051_G01_01D_ship10"; D3
				// pads the id to three digits, and a null or empty suffix leaves just
				// "MBuild051_G01_01D", the same name MakeBuilding loads for the main building.
				string buildingName = prefix + m_building_id.ToString("D3") + "_G01_01D";
				if (!string.IsNullOrEmpty(m_surfix))
				{
					buildingName += "_" + m_surfix;
				}
				return buildingName;
			}
		}
	}

	/// <summary>
	/// eState
	/// </summary>
	public enum eState
	{
		/// <summary>
		/// LOAD waits for the Load coroutine, STAND_BY handles touch and the area controller, and
		/// the other three each wait for one effect component before CheckAddAction picks the next
		/// effect.
		/// </summary>
		LOAD,
		STAND_BY,
		GRADEUP_AREA,
		ADD_QUEST,
		ADD_AREA,
	}

	/// <summary>
	/// ビルボードリストの取得
	/// </summary>
	public List<TownBillBoard> billBoards
	{
		get { return this.m_bill_boards; }
	}

	/// <summary>
	/// 建物リストの取得
	/// </summary>
	public List<TownBuildingBase> townBuildings
	{
		get { return this.m_buildings; }
	}

	/// <summary>
	/// 待機状態取得
	/// </summary>
	public bool IsStandBy
	{
		// Throws if called before Awake has created the state machine.
		get { return m_sm.stateCur == eState.STAND_BY; }
	}

	/// <summary>
	/// ストアしたワールド座標をローカルに変換
	/// </summary>
	public Vector3 ConvWorldToLocal(Vector3 _world)
	{
		// Uses the transform cached in Awake, so the result is in this town field's local space.
		return m_cache_trans.InverseTransformPoint(_world);
	}

	/// <summary>
	/// ロード完了フラグ取得
	/// </summary>
	public bool isLoaded
	{
		get { return m_is_loaded; }
	}

	/// <summary>
	/// エリアコントローラー取得
	/// </summary>
	public AreaController areaController
	{
		get { return m_area_controller; }
	}

	/// <summary>
	/// 追加ロードしたアセットのゲームオブジェクトを返す
	/// </summary>
	public GameObject GetAdditionalObject(string key)
	{
		// Keys are the suffixes of the extra assets, such as "ship10"; entries exist only after
		// MakeAdditionalBuilding has loaded them, and any other key yields null.
		if (m_additional_load_dict.ContainsKey(key))
		{
			return m_additional_load_dict[key];
		}

		return null;
	}
	/// <summary> 追加ロードしたアセットの格納Dictionary </summary>
	private Dictionary<string, GameObject> m_additional_load_dict = new Dictionary<string, GameObject>();


	// MonoBehaviour=============================================================
	/// <summary>
	/// Awake
	/// </summary>
	void Awake()
	{
		// ステートマシン
		m_sm = new StateMachine<eState>(eState.LOAD);
		// LOAD and STAND_BY also register a second method (StmLoadEnter, StmStandByEnter) in the
		// last slot; the three effect states register one method each, which Run reaches through
		// ExecUpdate.
		m_sm.Add(eState.LOAD, StmLoadUpdate, null, null, StmLoadEnter);
		m_sm.Add(eState.STAND_BY, StmStandByUpdate, null, null, StmStandByEnter);
		m_sm.Add(eState.GRADEUP_AREA, StmBaseGradeUpArea);
		m_sm.Add(eState.ADD_QUEST, StmBaseAddQuest);
		m_sm.Add(eState.ADD_AREA, StmBaseAddArea);

		s_instance = this;

		// キャッシュ
		m_cache_trans = transform;
		
		m_area_attach_parent = m_cache_trans.Find( ATTACH_AREA );
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	public void Init()
	{
		// The UI stays hidden through loading and any effects; StmStandByEnter turns it back on
		// once STAND_BY is reached.
		TownManager.instance.SetActiveUI( false );
		m_sm.ChangeState(eState.LOAD);
	}

	/// <summary>
	/// 実行
	/// </summary>
	public void Run()
	{
		// Nothing advances unless the owner keeps calling this; each call runs the current state's
		// registered method.
		m_sm.ExecUpdate();
	}
	
	/// <summary> 
	/// 建物の強化・装備で使用する。 
	/// 強化が実行されたらそのまま建物状態に反映したいので 
	/// アクセス用メソッド追加
	/// </summary>
	public void UpdateBuilding( int _building_id )
	{
		// Both the user record and the static record must exist; if either lookup returns null
		// nothing is updated, and a missing scene building only produces GetBuilding's warning.
		GameClass.UserTownBuilding user_building = TownUtility.GetUserBuilding( _building_id );
		if( user_building == null ){
			return;
		}
		
		GameClass.TownBuilding building = TownUtility.GetStaticBuilding( _building_id );
		if( building == null ){
			return;
		}
		
		TownBuildingBase building_go = GetBuilding( _building_id );
		if( building_go != null ){
			building_go.UpdateParam( user_building, building );

			building_go.SendEventLevelup();
		}
	}

	/// <summary>
	/// 建物のアップデート
	/// </summary>
	public void UpdateBuildings()
	{
		// Walks every user building in the server cache and refreshes the matching scene building;
		// entries without static data are logged and skipped (the return only leaves that lambda
		// call), and entries without a scene object are ignored.
		GlobalObject.Instance.serverTownUserChache.user_town_buildings.ForEach( (user_building) => {
			GameClass.TownBuilding building = TownUtility.GetStaticBuilding( user_building.building_id );
			if (building == null) {
				Debug.LogError( "存在しない建物を参照している" );
				return;
			}
			// ユーザー建物情報からビルデータを逆引きし
			TownBuildingBase building_static = this.m_buildings.Find( (building_map) => {
				return building_map.buildingId == user_building.building_id;
			});
			
			if (building_static != null) {
				building_static.UpdateParam( user_building, building );
				building_static.SendEventLevelup();
			}
		});
	}

	/// <summary>
	/// 建物の取得
	/// </summary>
	public TownBuildingBase GetBuilding( int _building_id )
	{
		// Linear search of m_buildings by id; a miss logs a warning, which also happens the first
		// time MakeBuilding checks for a building it is about to create.
		TownBuildingBase building = m_buildings.Find(
			(b) => { return b.buildingId == _building_id; }
		);
		if (building == null)
		{
			Debug.LogWarning("指定した建物IDの建物を取得できない : " + _building_id);
			return null;
		}
		return building;
	}
	/// <summary>
	/// 建物建設演出中にサーバが管理する建物生成イベントを発火させた時
	/// </summary>
	public void OrderTownQuestClearCreateBuilding( int _building_id )
	{
		GameClass.TownBuilding static_building = TownUtility.GetStaticBuilding( _building_id );
		// MakeBuilding either rebuilds the existing object or creates a new one, so the sparkle
		// effect plays in both cases; it returns null when there is no user record (except for id
		// 52) or the area, asset or component is missing.
		TownBuildingBase building = MakeBuilding( static_building );
		
		if (building != null)
		{
			PlayBuildingEffect(building.gameObject);
		}
	}
	
	/// <summary>
	/// 建物建設演出中に、グレード変更を行ったとき
	/// </summary>
	public void OrderTownQuestChangeGradeBuilding( int _building_id )
	{
		// Calls Setup with true on the existing scene building; SetGradeMarketBuilding uses the
		// same method with false.
		GetBuilding(_building_id).Setup(true);
	}

	/// <summary>
	/// エリア、建物の追加・強化のチェック
	/// 演出段階で同時にしないよう直列化
	/// </summary>
	public bool CheckAddAction()
	{
		// 強化可能エリアがあれば演出する
		if ( CheckAreaGradeup()) return true;

		// 追加可能エリアがあるか
		if ( CheckAddArea() ) return true;

		// 演出がある建物があるか
		if ( CheckAddTownQuest() ) return true;

		// Reached only when none of the three checks found work. They run in a fixed order and the
		// first that succeeds switches the state, so at most one effect starts per call, grade-ups
		// before new areas and new areas before town quests; each effect state calls this again
		// when its effect ends, chaining effects until false leads to STAND_BY.
		return false;
	}

	/// <summary>
	/// エリア強化演出を行うかの確認処理
	/// </summary>
	private bool CheckAreaGradeup()
	{
		// Picks the first area whose grade differs from the user data; the user area is looked up
		// again below for the chosen one.
		TownAreaBase area = m_town_area_list.Find( (town_area) => {
			return TownUtility.GetUserArea(town_area.id).grade != town_area.grade;
		});
		// グレードが違うエリアが無かった
		if ( area == null ) return false;
		
		GameClass.UserTownArea user_area = TownUtility.GetUserArea(area.id);

		// Touch and camera movement stay off until an effect state finds no further effect and
		// switches to STAND_BY.
		TownUtility.canTouch = false;
		TownUtility.canMoveCamera = false;

		area.SetUserTownAreaData( user_area );

		GradeupArea gradeup = gameObject.GetComponent<GradeupArea>();
		// The GradeupArea component is reused if already attached, so successive grade-ups share
		// one instance that Setup re-targets.
		if ( gradeup == null ) gradeup = gameObject.AddComponent<GradeupArea>();

		gradeup.Setup( area );
		m_sm.ChangeState( eState.GRADEUP_AREA );
		return true;
	}

	/// <summary>
	/// 追加可能エリアがあるかの確認
	/// </summary>
	private bool CheckAddArea()
	{
		// new状態のエリアを探す
		GameClass.UserTownArea new_am_area = GlobalObject.Instance.serverTownUserChache.user_town_areas.Find(
			(user_area) => {
				return user_area.is_new;
			});
		
		if ( new_am_area == null ){
			// 演出中のものがあれば終了させる
			if( m_add_town_area != null ){
				// With no new area left, an effect still attached is told to finish and the
				// machine is put in ADD_AREA, where StmBaseAddArea destroys it once isEnd is true;
				// false is returned anyway, so CheckAddAction goes on to the town-quest check.
				m_add_town_area.Finish();
				m_sm.ChangeState( eState.ADD_AREA );
			}
			return false;
		}
		
		new_am_area.is_new = false; //同じ演出をしない

		TownUtility.canTouch = false;
		TownUtility.canMoveCamera = false;

		if (m_add_town_area != null)
		{
			// An earlier effect is released and destroyed before a new component is added, so at
			// most one AddTownArea is referenced at a time.
			DeleteAddTownArea();
		}

		m_add_town_area = gameObject.AddComponent<AddTownArea>();
		// The count passed is the number of area effects started so far by this manager: 0 for the
		// first, 1 for the second, and so on.
		m_add_town_area.Setup( new_am_area.area_id, m_add_area_count );
		m_add_area_count++;
				
		m_sm.ChangeState( eState.ADD_AREA );
		return true;
	}

	/// <summary>
	/// あたらしくエリアを追加する演出を破棄
	/// </summary>
	private void DeleteAddTownArea()
	{
		// Destroy only takes effect at the end of the frame, so clearing the field below is what
		// makes the effect count as gone immediately.
		m_add_town_area.Release();
		Destroy(m_add_town_area);
		m_add_town_area = null;
	}

	/// <summary>
	/// 街クエストを完遂したかを確認して、
	/// 演出をおこなうかを確認
	/// </summary>
	private bool CheckAddTownQuest()
	{
		// 建物の演出リストがあるか
		if ( TownUtility.addTownQuest.Count > 0 )
		{
			// Runs while TownUtility.addTownQuest has entries; AddTownQuestAction is reused if
			// present, Init restarts it, and ADD_QUEST then polls its addTownQuestActionFlag.
			TownUtility.canTouch = false;
			TownUtility.canMoveCamera = false;

			// 演出コンポーネントを取得する
			AddTownQuestAction action = gameObject.GetComponent<AddTownQuestAction>();
			if(action == null )
				action = gameObject.AddComponent<AddTownQuestAction>();

			action.Init();

			m_sm.ChangeState( eState.ADD_QUEST );
			return true;
		}
		return false;
	}
	
	// ステートマシン============================================
	/// <summary>
	/// ロードの処理
	/// </summary>
	IEnumerator Load()
	{
		// m_is_loaded gates StmLoadUpdate; resetting it keeps the machine in LOAD until
		// background, areas and buildings have all been created.
		m_is_loaded = false;
		
		// 背景オブジェクトクリエイト
		CreateBackground();
		// Areas are created before buildings because MakeBuilding parents each building under its
		// area and skips buildings whose area is absent.
		yield return null;

		// エリアクリエイト
		yield return CreateAreas();

		// 建物クリエイト
		yield return CreateBuildings();
		
		m_is_loaded = true;
	}
	
    /// <summary>
    /// 背景生成
    /// </summary>
    private void CreateBackground()
    {
        // The bundle is opened and closed around this single load; CreateAreas and CreateBuildings
        // open it again for their own loops.
        TownUtility.OpenAssetBundle("Town");
        GameObject temp = TownUtility.LoadAssetBundle("Town", "MBg/BackGround");
        if (temp != null)
        {
            Transform atchTrans = temp.transform;
            atchTrans.SetParent(m_cache_trans, false);
			atchTrans.localPosition = Vector3.zero;
        }
        TownUtility.CloseAssetBundle("Town");
    }

	/// <summary>
	/// エリアクリエイト
	/// </summary>
	private IEnumerator CreateAreas()
	{
		// Both limits start at 0, so the camera range always includes x = 0: areas at -20, 0 and
		// 30 give min -20 and max 30, while areas at 10 and 40 give min 0 and max 40.
		float default_pos_x = 0f;				// 初期カメラ位置
		float move_camera_pos_x_min = 0f;		// エリア情報から移動できるゾーンの左限位置
		float move_camera_pos_x_max = 0f;		// エリア情報から移動できるゾーンの右限位置
		
        if (GlobalObject.Instance.serverTownUserChache != null)
        {
            List<GameClass.UserTownArea> townAreas = GlobalObject.Instance.serverTownUserChache.user_town_areas;
            if (townAreas != null && townAreas.Count > 0)
            {
                TownUtility.OpenAssetBundle("Town");
				
                for (int i = 0, max = townAreas.Count; i < max; i++)
				{
                    GameClass.UserTownArea userArea = townAreas[i];
					if ( userArea == null ) continue;
					
                    GameClass.TownArea staticArea = TownUtility.GetStaticArea(userArea.area_id);
					if ( staticArea == null ) continue;

					MakeArea( staticArea, userArea );

					// 初期カメラ位置を決める
					if( userArea.area_id == 2 )
					{
						// The area with id 2 fixes the default camera x; if it is absent the
						// default stays 0.
						default_pos_x = staticArea.position;
					}
					
					// 移動限界位置を決める
					if(move_camera_pos_x_min > staticArea.position) move_camera_pos_x_min = staticArea.position;
					if(move_camera_pos_x_max < staticArea.position) move_camera_pos_x_max = staticArea.position;

                    // One area is created per frame; skipped null entries do not yield.
                    yield return null;
                }
				
                // The bundle is only opened when at least one user area exists, while camera setup
                // and the area controller's Init run even when there are none.
                TownUtility.CloseAssetBundle("Town");
            }
        }
		
		// まとめたカメラ遷移設定をする
		TownCamera.instance.SetCameraDefault( default_pos_x, move_camera_pos_x_min, move_camera_pos_x_max );
		
		TownManager.instance.areaController.Init();
	}
	
	/// <summary>
	/// エリアの生成
	/// </summary>
	private void MakeArea( GameClass.TownArea static_area, GameClass.UserTownArea user_area )
	{
	    // Area 7 loads "MBg/MBg007_01D"; the object is placed at the area's position on x under
	    // the Area child and reset to unit scale.
	    string loadName = "MBg/MBg" + static_area.id.ToString( "D3" ) + "_01D";
		GameObject go = TownUtility.LoadAssetBundle("Town", loadName);
		
		// 親設定
		go.transform.parent = m_area_attach_parent;
		go.transform.localPosition = new Vector3( static_area.position, 0f, 0f );
		go.transform.localScale = Vector3.one;

		TownAreaBase area = go.AddComponent<TownAreaBase>();
		area.Init( static_area, user_area );
		// Registering here is what lets GetTownArea, MakeBuilding and CheckAreaGradeup find the
		// area.
		m_town_area_list.Add(area);
	}
	
	/// <summary>
	/// 建物情報Viewリストの作成.
	/// </summary>
	IEnumerator CreateBuildings()
	{
		// Billboards are collected from every child already present, including any under the
		// background and areas created earlier in Load, so their names can be matched against
		// "BillBoard" plus a building id.
		m_bill_boards.Clear();
		m_bill_boards.AddRange(GetComponentsInChildren<TownBillBoard>());

		// 建物生成
		TownUtility.OpenAssetBundle("Town");
		// Iterates static building data rather than user data, so buildings the user does not own
		// still reach the billboard branch below.
		List<GameClass.TownBuilding> townBldDatas = GlobalObject.Instance.serverTownStaticChache.town_buildings;
		for (int i = 0, max = townBldDatas.Count; i < max; i++)
		{
			GameClass.TownBuilding staticData = townBldDatas[i];
			if (staticData == null) continue;
			TownBuildingBase building = MakeBuilding(staticData);
			// A created or rebuilt building is waited on until its isLoaded is true, so buildings
			// finish loading one after another.
			if (building != null)
			{
				// 建物のロード完了を待つ
				while( !building.isLoaded ) yield return null;
			}
			else
			{
				// 建物を生成しなかった場合
				if( GetTownArea( staticData.area_id ) == null ) continue;
				
				// 看板を捜す
				TownBillBoard tbb = m_bill_boards.Find((bill_board) => {return bill_board.name == "BillBoard" + staticData.id;});
				// For a building with no object but an existing area, its billboard is hidden
				// while TownUtility.CheckTownQuestEnable reports true and initialised with the
				// static data otherwise.
				if (tbb != null)
				{
					// 演出前の施設やクエストは消す
					if( TownUtility.CheckTownQuestEnable( staticData.id ) )
					{
						Common.GoSetActive( tbb.gameObject, false );
					}
					// それ以外なら初期化
					else
						tbb.Init( staticData );
				}
			}
			// One extra frame per static building, on top of any wait for loading.
			yield return null;
		}
		
		TownUtility.CloseAssetBundle("Town");
	}

	/// <summary>
	/// ロード
	/// </summary>
	private void StmLoadEnter()
	{
		// Load runs as a coroutine, so the state machine keeps polling StmLoadUpdate while it
		// works.
		StartCoroutine( Load() );
	}

	/// <summary>
	/// ロード完了待ち
	/// </summary>
	private void StmLoadUpdate()
	{
		// ロードが終わらないと次に移行できない
		if (!m_is_loaded) return;
		
		// After loading, any pending effect takes priority over stand-by; if one starts,
		// CheckAddAction has already changed the state.
		if ( !CheckAddAction() )
		{
			m_sm.ChangeState(eState.STAND_BY);
		}
	}

	/// <summary>
	/// 待機開始
	/// </summary>
	private void StmStandByEnter()
	{
		// UIを有効にする
		TownManager.instance.SetActiveUI( true );
	}

	/// <summary>
	/// ただ演出を受け付けるだけの状態
	/// </summary>
	private void StmStandByUpdate()
	{
		CheckTouch();
		// エリアのコントローラを動かす
		TownManager.instance.areaController.Run();
	}

	/// <summary>
	/// 演出の流れ
	/// </summary>
	private void StmBaseGradeUpArea()
	{
		// Relies on the GradeupArea that CheckAreaGradeup attached. While IsEnd is false nothing
		// happens; once true, CheckAddAction may start the next effect, and only if none remains
		// are touch and camera restored.
		GradeupArea gradeup = gameObject.GetComponent<GradeupArea>();
		// 終わっていたら次の演出可能かを調べて、なければ終わる
		if ( gradeup.IsEnd && !CheckAddAction() )
		{
			m_sm.ChangeState(eState.STAND_BY);
			TownUtility.canTouch = true;
			TownUtility.canMoveCamera = true;
		}
	}

	/// <summary>
	/// 街クエストを演出する
	/// </summary>
	private void StmBaseAddQuest()
	{
		// Polls the component attached by CheckAddTownQuest; a set flag means its effect has
		// ended.
		AddTownQuestAction action = gameObject.GetComponent<AddTownQuestAction>();
		// 演出がおわったか
		if ( action.addTownQuestActionFlag )
		{
			// 未達成の演出があるか確認
			if( !CheckAddAction() ){
				TownUtility.canTouch = true;
				TownUtility.canMoveCamera = true;

				m_sm.ChangeState( eState.STAND_BY );
			}
		}
	}

	/// <summary>
	/// エリアを追加する演出
	/// </summary>
	private void StmBaseAddArea()
	{
		// Stays idle while no effect is attached; after deletion, CheckAddAction may attach a new
		// AddTownArea and remain in ADD_AREA.
		if (m_add_town_area != null)
		{
			if (m_add_town_area.isEnd)
			{
				// おわったから破棄して、次がなければ終了
				this.DeleteAddTownArea();
				if( !CheckAddAction() ){
					TownUtility.canTouch = true;
					TownUtility.canMoveCamera = true;

					m_sm.ChangeState( eState.STAND_BY );
				}
			}
		}
	}
	
	/// <summary>
	/// 建物の生成
	/// </summary>
	/// <param name="staticBuilding">エリアに追加する建物</param>
	private TownBuildingBase MakeBuilding(GameClass.TownBuilding staticBuilding)
	{
		if (staticBuilding == null) return null;

		GameClass.UserTownBuilding userBuilding = TownUtility.GetUserBuilding( staticBuilding.id );
		// Building 52 is created even without a user record, in which case Init receives null user
		// data; every other id needs one.
		if( userBuilding == null && staticBuilding.id != 52 )
		{
			return null;
		}

		// 既存の建物を探す
		TownBuildingBase building = GetBuilding(staticBuilding.id);
		// An existing building is rebuilt and returned without loading assets again or adding the
		// extra assets again.
		if (building != null)
		{
			// すでにキャッシュしていた場合は建物の再構築を実行するのみ
			building.Rebuild();
			return building;
		}

		TownAreaBase area = GetTownArea(staticBuilding.area_id);
		if (area == null)
		{
			return null;
		}
		
		// 施設クリエイト
		string loadName = "MBuild/MBuild" + staticBuilding.id.ToString("D3") + "_G01_01D";
		// Building 5 loads "MBuild/MBuild005_G01_01D", which OKUtility.SetupGameObject places
		// under its area's transform.
		GameObject go = TownUtility.LoadAssetBundle("Town", loadName);
		if (go != null)
		{
			GameObject building_go = OKUtility.SetupGameObject( go, area.transform );
			
			// 建物単位の情報
			TownBuildingBase tbb = AddComponentBuilding( building_go, staticBuilding );
			if (tbb == null)
			{
				return null;
			}
			
			
			// The building's own billboard is hidden once the building object exists; billboards
			// without a building are handled in CreateBuildings.
			TownBillBoard bill = m_bill_boards.Find( (bill_board) => {return bill_board.name == "BillBoard" + staticBuilding.id;});
			if( bill != null )
			{
				Common.GoSetActive( bill.gameObject, false );
			}
			
			tbb.Init( userBuilding, staticBuilding );
			
			// 情報を保存
			m_buildings.Add(tbb);
			
			// 追加ロード情報をもとに、必要なアセットがあればロードする
			for (int i = 0, j = ADDITIONAL_LOAD_ASSET_INFOS.Length; i < j; i++)
			{
				// Every entry whose buildingId equals this building's id is loaded, so with the
				// table above creating building 51 adds both the ship and the baggage under the
				// same area.
				if (staticBuilding.id == ADDITIONAL_LOAD_ASSET_INFOS[i].buildingId)
				{
					MakeAdditionalBuilding(ADDITIONAL_LOAD_ASSET_INFOS[i], area.transform);
				}
			}

			// 生成した建物情報を渡す
			return tbb;
		}
		
		return null;
	}
	
	/// <summary>
	/// 通常建物とは関係ないアセットのロード
	/// （追加した船とか、追加した荷物とか）
	/// </summary>
	private void MakeAdditionalBuilding(AdditionalLoadInfo loadInfo, Transform areaBaseTrans)
	{
		string loadName = "MBuild/" + loadInfo.loadAssetName;
		GameObject aBldGo = TownUtility.LoadAssetBundle("Town", loadName);
		if (aBldGo != null)
		{
			if (areaBaseTrans != null)
			{
				// SetParent with false keeps the asset's local placement relative to the area;
				// m_area_attach_parent is used when no area transform is given.
				aBldGo.transform.SetParent(areaBaseTrans, false);
			}
			else
			{
				aBldGo.transform.SetParent(m_area_attach_parent, false);
			}
			if (loadInfo.componentType != null)
			{
				aBldGo.AddComponent(loadInfo.componentType);
			}

			aBldGo.name = loadInfo.loadAssetName;

			// Dictionary.Add throws on a key already present, so each suffix is stored once;
			// MakeBuilding's early return for existing buildings keeps this path to first
			// creation.
			m_additional_load_dict.Add(loadInfo.surfix, aBldGo);
		}
	}

	/// <summary>
	/// 建物単位の情報
	/// </summary>
	private TownBuildingBase AddComponentBuilding(GameObject _target, GameClass.TownBuilding _town_building)
	{
		if (_target == null || _town_building == null) return null;

		TownBuildingBase tbb = null;

		System.Type type = TownUtility.GetBuildingComponent(_town_building.id);
		if (type != null)
		{
			// The as cast yields null when the added type is not a TownBuildingBase, and
			// MakeBuilding then returns null without registering the building.
			tbb = _target.AddComponent(type) as TownBuildingBase;
		}
		else
		{
			Debug.LogWarning( "コンポーネントが定義されていません >> " + _town_building.name + "(" + _town_building.id);
		}

		return tbb;
	}
	
	/// <summary>
	/// エフェクト再生する。
	/// </summary>
	public void PlayBuildingEffect(int _buildingId)
	{
		TownBuildingBase building = GetBuilding(_buildingId);
		if (building != null)
		{
			PlayBuildingEffect(building.gameObject);
		}
	}

	public void PlayBuildingEffect(GameObject _go)
	{
		// Creates a "kirakira" effect from TownEffectManager and attaches it at the object's
		// origin; nothing plays if creation returns null.
		TownEffect effect = TownEffectManager.instance.CreateEffect<TownEffect>("kirakira");
		if (effect != null)
		{
			effect.SetParent(_go.transform);
			effect.SetLocalPos(Vector3.zero);
		}
	}
	
	/// <summary>
	/// 町画面でのタッチチェック
	/// </summary>
	private void CheckTouch()
	{
		// タッチ可能か
		if( !TownUtility.CanTouch() ) return;

		// 昇格中はタッチ禁止
		if (HeaderMenuController.instance.townStatus.isRankup) return;

		// A tap spans two frames: the press remembers the first TouchController hit in m_tc and
		// the press position, and the release only fires OnTouch if the same controller is hit
		// again and the pointer moved less than 50 pixels.
		if (Input.GetMouseButtonDown(0))
		{
			if (UITutorialManager.IsPlaying())
			{
				// チュートリアル中の制限
				Ray tutorialRay = TownCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit[] tutorialHits = Physics.RaycastAll( tutorialRay, Mathf.Infinity );
				if( tutorialHits.Length > 0 ){
					// チュートリアルマスクのコライダに当たってたら何も処理を行わない
					foreach( RaycastHit hit in tutorialHits ){
						// During a tutorial, a press on any collider whose name starts with "Mask"
						// clears m_tc and ignores the touch.
						if(hit.collider.name.StartsWith("Mask")){
							m_tc = null;
							return;
						}
					}
				}
			}

			//---------------------------------------------------------------
			// UIボタンを押したときの判定
			Ray backRay = TownManager.instance.backCamera.ScreenPointToRay( Input.mousePosition );
			RaycastHit[] backHits = Physics.RaycastAll( backRay, Mathf.Infinity );
			if( backHits.Length > 0 ){
				// UIボタンに触れているなら、町のタッチ判定をしない
				foreach( RaycastHit hit in backHits ){
					// Any UIButton among the back camera's hits stops the town check, so presses
					// on UI never select a town object.
					if( hit.collider.gameObject.GetComponent<UIButton>() != null ){
						return;
					}
					m_tc = null;
				}
			}
			
			//-------------------------------------------------------------------
			// 建物などのオブジェクトに触れただけの判定
			Ray ray = TownCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = CheckRaycastTownObjects(ray);
			if( hits != null ){
				if( hits.Length > 0 ){
					// The start position is recorded before the search, so a press that hits no
					// TouchController still updates it.
					m_touch_start_pos = Input.mousePosition;

					foreach( RaycastHit hit in hits ){
						TouchController tc = hit.collider.gameObject.GetComponent<TouchController>();
						if( tc != null )
						{
							m_tc = tc;
							return;
						}
					}
				}
			}
		}
		else if( Input.GetMouseButtonUp(0) && m_tc != null )
		{
			// NGUIのボタンと重なっていたら判定しない
			Ray backRay = TownManager.instance.backCamera.ScreenPointToRay( Input.mousePosition );
			RaycastHit[] backHits = Physics.RaycastAll(
			    backRay,
			    Mathf.Infinity );
			if( backHits.Length > 0 ){
				foreach( RaycastHit hit in backHits ){
					if( hit.collider.gameObject.GetComponent<UIButton>() != null ){
						return;
					}
				}
			}
			
			Ray ray = TownCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = CheckRaycastTownObjects(ray);
			if ( hits != null )
			{
				if (hits.Length > 0)
				{
					// Compared as squared lengths: 50 px gives 2500, so a move of (30, 40) gives
					// 900 + 1600 = 2500 and counts as a drag, leaving m_tc set.
					float dragThreshhold = 50.0f*50.0f; // ピクセル数の二乗
					float dragDistance = (Input.mousePosition - m_touch_start_pos).sqrMagnitude;
					if (dragDistance >= dragThreshhold)
					{
						return;
					}

					foreach( RaycastHit hit in hits ){
						TouchController tc = hit.collider.gameObject.GetComponent<TouchController>();
						// Only the controller chosen on press can fire; a release over other
						// objects clears m_tc.
						if( tc != null && m_tc == tc ){
							tc.OnTouch( null );
							m_tc = null;
							return;
						}
					}
					m_tc = null;
				}
			}
		}
	}

	/// <summary>
	/// レイに当たったオブジェクトを手前にあるオブジェクト順に並べて返す
	/// </summary>
	/// <returns>レイに当たったオブジェクトの配列</returns>
	private RaycastHit[] CheckRaycastTownObjects(Ray ray)
	{
		RaycastHit[] retObjs = Physics.RaycastAll( ray, Mathf.Infinity );
		if (retObjs.Length > 1)
		{
			// Hits are ordered by the z of each collider's bounds center, smallest first, so the
			// press and release loops take the lowest-z TouchController.
			System.Array.Sort(retObjs, (a, b) => {
				float za = a.collider.bounds.center.z;
				float zb = b.collider.bounds.center.z;
				
				return za.CompareTo(zb);
			});
		}
		return retObjs;
	}
	
	/// <summary>
	/// 交換所・輸入品の建物をすべて更新
	/// </summary>
	public void SetGradeMarketBuilding()
	{
		m_buildings.ForEach((building) => {
			// Only exchange and import-item buildings run Setup again, with false.
			if (building.buildingKind == GameClass.eBuildingType.EXCHANGE ||
				building.buildingKind == GameClass.eBuildingType.IMPORT_ITEM)
			{
				building.Setup(false);
			}
		});
	}

	/// <summary>
	/// 指定されたエリアベースを取得
	/// </summary>
	/// <param name="_area_id">エリアID</param>
	public TownAreaBase GetTownArea( int _area_id )
	{
		// Linear search that returns null for an id with no created area, which MakeBuilding and
		// CreateBuildings use to skip buildings.
		return m_town_area_list.Find( ( town_area ) => { return town_area.id == _area_id; } );
	}
}
