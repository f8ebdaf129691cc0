/*
 * Runs a production building and the animation for collecting its finished items. Each frame,
 * Update matches the building's creating animation to the menu's creatingItemData. It then counts
 * the finished items that belong to this buildingId, shows the completion icon and badge from that
 * count, and steps a lazily built state machine. A tap in STAND_BY either opens the
 * HighGradeMaterialMenu or, if the finished items fit the warehouse, sends a TownCollectProcItem
 * request. On success, SetCollectItem builds one flying icon per finished item along a shared
 * Spline, and COLLECT_ITEM_ACTION releases the icons one by one until all arrive, then returns to
 * STAND_BY.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[DisallowMultipleComponent]
public class TownBuildingProcItem : TownBuildingBase
{
	/*----------------------------------------------------------*/
	//!< 定数定義
	/*----------------------------------------------------------*/
	private const string PATH_PREFAB_MENU					= "Ui/TownUi/Prefab/HighGradeProduction";			//!< PrefabPath：メニュー
	private const string PATH_ATTACH_TAP_ICON				= "TapIcon";										//!< Prefab：Attach:TPIcon
	private const string PATH_ITEM_ATTACH					= "ItemAttach";										//!< Prefab：Attach:Item

	private const string PATH_PREFAB_ITEM_COLLECT			= "Ui/TownUi/Prefab/ItemCollect";					//!< PrefabPath：Item回収
	
	private const string PATH_COMPLETION_EMOTION_FOLDER		= "Town";											//!< AssetFolderPath
	private const string PATH_COMPLETION_EMOTION_DATA		= "Emotion/BuildingIcon_Completion";				//!< AssetDataPath：InformationIcon


	/// <summary>
	/// Seconds that COLLECT_ITEM_ACTION accumulates in m_move_item_wait_elapse before any icon
	/// starts moving.
	/// </summary>
	private const float WAIT_MOVE_ITEM						= 1f;												//!< Itemが移動する前の待ち時間
	/// <summary>
	/// Seconds between releasing one icon and the next; three icons start at about 1.0 s, 1.5 s and
	/// 2.0 s after collection begins.
	/// </summary>
	private const float MOVE_TIMING							= 0.5f;												//!< Itemが移動するタイミング差

	[SerializeField]
	private GameObject
		m_go_menu;																				//!< メニューObj

	private HighGradeMaterialMenu
		m_highgrade_material_menu;																//!< 高級素材メニュー

	private GameObject
		m_completion;																			//!< 完了アイコン

	private List<CollectItem>
		m_collect_item						= new List<CollectItem>();							//!< Item回収処理

	/*--------------------------------------------------------------------------*/
	//!< アイテム回収用
	/*--------------------------------------------------------------------------*/
	private GameObject
		m_go_item_collect;																		//!< 回収アイテム用GameObject

	private Transform
		m_trans_eff_child;																		//!< エフェクト子Transform

	private Spline
		m_spline;																				//!< 移動処理用Spline

	/// <summary>
	/// Number of icons released so far; each frame, icons at 1-based positions up to this value are
	/// advanced.
	/// </summary>
	private int
		m_move_item_count;																		//!< 処理個数
	/// <summary>
	/// Number of icons built by the last SetCollectItem; icons stop being released when
	/// m_move_item_count reaches it.
	/// </summary>
	private int m_move_item_max;																//!< 処理最大数

	private float
		m_next_move_time;																		//!< 次移動タイミング
	private float
		m_move_item_wait_elapse;																//!< 移動処理時間

	/// <summary>
	/// Finished-item count from the latest CheckCreateItem, which ShowWarehouseGauge reuses.
	/// </summary>
	private int
		m_create_num;																			//!< 作成された数

	/// <summary>
	/// Experience shown by the exp effect when collection ends; a successful request replaces it
	/// with result.add_town_exp.
	/// </summary>
	private int
		m_add_exp							= 10;												//!< 経験値

	/// <summary>
	/// Last creating status applied to the animator, so animations are replayed only when
	/// IsCreating changes.
	/// </summary>
	private bool
		m_is_creating;																			//!< 作成中かどうか

	private ServerConnectController m_connect_ctrl;

	/// <summary>
	/// Warehouse item total taken just before the collect request, so the gauge starts from the
	/// amount held before collection.
	/// </summary>
	private int m_pre_num_in_warehouse;

	/*----------------------------------------------------------*/
	//!< 内部クラス定義
	/*----------------------------------------------------------*/
	//!< AddItem取得時の移動処理用
	class CollectItem
	{
		/* ========================================================================= */
		/* ======================= パラメータ定義コーナー ========================= */
		/* ========================================================================= */
		private float
			m_spline_weight;									//!< Splineのウエイト値
		private GameObject
			m_go_icon;											//!< 回収Item

		private float
			m_weight_accel;										//!< 最終到達の加速値

		//!< キャッシュ用
		private Spline
			m_cache_spline;										//!< S字移動用
		private Transform
			m_cache_trans;										//!<	回収用object


		//!< Constructor
		public CollectItem(GameObject _go_icon, Spline _spline)
		{

			// Each icon starts at spline weight 0, the spline's start point, with a small
			// acceleration seed that is used once the weight passes 0.3.
			m_spline_weight = 0.0f;
			m_go_icon = _go_icon;
			m_weight_accel = 0.00006f;
			m_cache_spline = _spline;

			if (m_go_icon != null)
			{
				m_cache_trans = m_go_icon.transform;
			}

			//!< 初期化
			_UpdatePosition();
		}

		//!< Update
		public bool Update(float add_weight)
		{
			// Moves the icon along the spline and returns true once the weight passes 1, hiding
			// the icon; later calls return true again. From 0.3 on, an extra step that grows by
			// half each call is added: with add_weight 0.035 the weight reaches 0.315 on the ninth
			// call and gets +0.00006, then +0.00009, then +0.000135, so the icon speeds up near
			// the end.
			m_spline_weight += add_weight;
			if (m_spline_weight > 1.0f)
			{
				m_go_icon.SetActive(false);
				return true;
			}
			//!< 加速度を付ける
			else if (m_spline_weight >= 0.3f)
			{
				m_spline_weight += m_weight_accel;
				m_weight_accel += m_weight_accel * 0.5f;
			}

			_UpdatePosition();
			return false;
		}

		//!< Release
		public void Release()
		{
			// Drops the cached references first so _UpdatePosition becomes a no-op, then destroys
			// the icon.
			m_cache_trans = null;
			m_cache_spline = null;

			if (m_go_icon != null)
			{
				UnityEngine.Object.Destroy(m_go_icon);
				m_go_icon = null;
			}
		}
		/* ========================================================================= */
		/* ======================  Private Functionコーナー ======================== */
		/* ========================================================================= */
		//!< Update
		void _UpdatePosition()
		{
			// Does nothing when the transform or spline is missing; otherwise puts the icon at the
			// spline point for the current weight, with z fixed at 0.
			if (m_cache_trans == null || m_cache_spline == null)
			{
				return;
			}

			Vector2 nowPosition = m_cache_spline.GetBSplineDataPlane(m_spline_weight);
			m_cache_trans.localPosition = new Vector3(nowPosition.x, nowPosition.y, 0.0f);
		}
	}

	/*----------------------------------------------------------*/
	//!< State
	/*----------------------------------------------------------*/
	enum eState
	{
		INIT,
		STAND_BY,
		OPEN_MENU,

		REQ_GET_CREATE_ITEM,
		COLLECT_ITEM_ACTION,
	}
	StateMachine<eState> m_sm;
	StateMachine<eState> stateMachine
	{
		get
		{
			if (m_sm == null)
			{
				// Built on first access, so the first ExecUpdate in Update starts in INIT.
				m_sm = new StateMachine<eState>(eState.INIT);
				m_sm.Add(eState.INIT, StmInitUpdate);
				m_sm.Add(eState.STAND_BY, StmStandByUpdate);
				m_sm.Add(eState.OPEN_MENU, StmOpenMenuUpdate);

				// StmReqGetCreateItemEnter is passed as an extra callback for this state; it
				// creates m_connect_ctrl, which StmReqGetCreateItemUpdate polls, so it has to run
				// before that update.
				m_sm.Add(eState.REQ_GET_CREATE_ITEM, StmReqGetCreateItemUpdate, null, null, StmReqGetCreateItemEnter);
				m_sm.Add(eState.COLLECT_ITEM_ACTION, StmCollectItemActionUpdate);
			}
			return m_sm;
		}
	}

	/*----------------------------------------------------------*/
	//!< メソッドリスト
	/*----------------------------------------------------------*/
	void Start()
	{
		//!< メニュー作成
		var obj = ResourceManager.LoadToLocal<GameObject>(PATH_PREFAB_MENU);
		// The menu prefab is created under the town's facility UI and given a
		// HighGradeMaterialMenu, whose creatingItemData drives every count in this class.
		obj = GameObject.Instantiate(obj) as GameObject;
		m_go_menu = OKUtility.SetupGameObject(obj, TownManager.instance.facilityUI);
		m_highgrade_material_menu = m_go_menu.AddComponent<HighGradeMaterialMenu>();

		//!< 各種機能のロード
		{
			//!< リーダー会話用
			Transform attach_icon = trans.FindChild(PATH_ATTACH_TAP_ICON);

			//!< 完了演出用
			m_completion = TownUtility.LoadAssetBundle(PATH_COMPLETION_EMOTION_FOLDER, PATH_COMPLETION_EMOTION_DATA);
			// The completion icon is attached under TapIcon only when its asset has loaded.
			if (m_completion != null)
			{
				m_completion = OKUtility.SetupGameObject(m_completion, attach_icon);
				m_completion.transform.localPosition = Vector3.zero;
			}

		}

		//!< Item回収用
		{
			// The collect object sits under ItemAttach and stays hidden until SetCollectItem; its
			// Eff child becomes the parent of the halo effect.
			Transform item_attach = trans.FindChild(PATH_ITEM_ATTACH);
			var obj2 = ResourceManager.LoadToLocal<GameObject>(PATH_PREFAB_ITEM_COLLECT);
			obj2 = Instantiate(obj2) as GameObject;
			m_go_item_collect = OKUtility.SetupGameObject(obj2, item_attach);
			m_go_item_collect.SetActive(false);
			m_trans_eff_child = m_go_item_collect.transform.Find("Eff");
		}
	}

	void Update()
	{
		// Runs before the state machine so the animator shows the current creating status each
		// frame.
		CheckCreating();

		// The completion icon and badge show whenever at least one finished item belongs to this
		// building.
		var create_num = CheckCreateItem();
		var is_site = create_num > 0;
		m_completion.SetActive(is_site);

		SetBadge(is_site);

		stateMachine.ExecUpdate();
	}

	public override void OnTouch(TouchController child, bool _isPlayAnim)
	{
		// Taps are ignored outside STAND_BY, so a tap during the menu, the request or the
		// collection does nothing.
		if ( stateMachine.stateCur != eState.STAND_BY )	return;

		base.OnTouch(child, _isPlayAnim);

		var num = CheckCreateItem();
		if (num > 0)
		{
			//!< 作成済みアイテムを回収する
			var buildingId = TownUtility.GetReceiptBuildingID(GameClass.eBuildingType.ITEMBOX);
			// Collection is allowed only if the warehouse total plus the finished count stays
			// within the item box receipt value. With 95 stored, 3 finished and a limit of 100,
			// the total is 98 and the request is sent; with 6 finished it is 101 and the
			// over-capacity gauge shows instead.
			var lv0 = TownUtility.GetBuildingReceipt(buildingId, 0);
			var count = TownUtility.GetTownItemTotalNum(GameClass.eProductionItemType.NONE);
			if (count + num <= lv0)
			{
				stateMachine.ChangeState(eState.REQ_GET_CREATE_ITEM);
			}
			else
			{
				if (TownPopupManager.instance.warehouse_gauge != null)
				{
					TownPopupManager.instance.warehouse_gauge.InitCountOver(WareHouseGauge.eType.WareHouse, null);
				}
			}
		}
		else
		{
			//!< メニューを開く
			TownCamera.instance.SetCameraWPos(trans.position, -200f);

			// Refreshes the page icons before opening; OPEN_MENU then waits until touch is allowed
			// again.
			m_highgrade_material_menu.SetupPageIcon();
			m_highgrade_material_menu.Open();

			stateMachine.ChangeState(eState.OPEN_MENU);
		}
	}

	//!< 作成作業中か確認
	private void CheckCreating()
	{
		// Only a change of status calls _SetCreatingFlag, so animations are not restarted every
		// frame.
		var is_creating = IsCreating();
		if (is_creating != m_is_creating)
			_SetCreatingFlag(is_creating);
	}
	//!< 作成フラグのセット
	void _SetCreatingFlag(bool _flag)
	{
		m_is_creating = _flag;

		// Without an animator, only the flag is stored.
		if (animator != null)
		{
			animator.SetBool("Creating", m_is_creating);

			if (m_is_creating)
			{
				CreatingAnimation();
			}
			else
			{
				IdleAnimation();
			}
		}
	}

	//!< アイドルアニメーション
	private void IdleAnimation()
	{
		// Skips the idle clip while the tap animation plays, so the tap animation is not cut
		// short.
		AnimatorStateInfo current_state = animator.GetCurrentAnimatorStateInfo(0);
		if (current_state.IsName(tapAnimName))
			return;
		// Building_ID_Idle
		var anim_name = "MBuild" + buildingId.ToString("D3") + "_Idle";
		// The name uses the zero-padded id: buildingId 7 gives MBuild007_Idle.
		_PlayAnim(anim_name);
	}

	//!< 製作アニメーション
	private void CreatingAnimation()
	{
		// Building_ID_Running_GradeX
		var anim_name = "MBuild" + buildingId.ToString("D3") + "_Running_Grade" + buildingGrade;
		// buildingId 7 at grade 2 plays MBuild007_Running_Grade2.
		_PlayAnim(anim_name);
	}
	/*----------------------------------------------------------*/
	//!< StateMachineState
	/*----------------------------------------------------------*/
	void StmInitUpdate()
	{
		// Stays in INIT until a nonzero buildingId is assigned, since the menu is bound with
		// SetBuilding(this).
		if (buildingId == 0)
			return;

		//!< 作成中フラグを設定
		_SetCreatingFlag(false);
		m_highgrade_material_menu.SetBuilding(this);

		stateMachine.ChangeState(eState.STAND_BY);
	}

	//!< 待機
	void StmStandByUpdate()
	{
	}

	//!< メニューを開いた状態で待機
	void StmOpenMenuUpdate()
	{
		// Leaves OPEN_MENU once TownUtility.CanTouch reports true.
		if (TownUtility.CanTouch())
		{
			stateMachine.ChangeState(eState.STAND_BY);
		}
	}

	//!< HIGHGRADE_MATERIAL_GET_CREATE_ITEM
	void StmReqGetCreateItemEnter()
	{
		//!< サーバー通信exe券無いアイテム取得処理
		m_pre_num_in_warehouse = TownUtility.GetTownItemTotalNum(GameClass.eProductionItemType.NONE);
		// The request is keyed by the user guid and this buildingId; errors offer a retry button.
		m_connect_ctrl = ServerManagerSingleton<ServerManager.TownCollectProcItem>.instance.Request(GlobalObject.Instance.user_guid, buildingId.ToString());
		m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
		//!< OK処理
		m_connect_ctrl.okFunc = () =>
		{
			stateMachine.ChangeState(eState.STAND_BY);
		};
		//!< リトライ処理
		m_connect_ctrl.retryFunc = () =>
		{
			// Forces re-entry into the same state so the Enter callback runs again and sends a new
			// request.
			stateMachine.ChangeStateForce(eState.REQ_GET_CREATE_ITEM);
		};
	}

	void StmReqGetCreateItemUpdate()
	{
		// Polls the connection each frame. While it is busy, or after it ends without success,
		// this method changes no state; only okFunc or retryFunc move it on.
		m_connect_ctrl.Update();
		if (m_connect_ctrl.isBusy == true)
			return;

		if (m_connect_ctrl.isEndSuccess == true)
		{
			// The order matters: SetCollectItem builds the icons, ShowWarehouseGauge uses
			// m_pre_num_in_warehouse and m_create_num, and the result may replace m_add_exp before
			// COLLECT_ITEM_ACTION shows it.
			SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_RECOVERY_PRODUCT);

			//!< 回収Item抽出
			SetCollectItem();

			//!< ゲージを初期化
			ShowWarehouseGauge();

			//!< レベル更新処理
			ServerManager.TownCollectProcItem.Result result = m_connect_ctrl.GetResult<ServerManager.TownCollectProcItem.Result>();
			if (result != null)
			{
				//!< レベルアップ時には最新情報に更新する
				if (result.levelup_info != null)
				{
					TownUtility.UpdateUserTownQuest(result.levelup_info.user_town_quests);
					//!< クエスト進行による町ユニットActionStatusの更新
					if (TownUtility.addTownQuest.Count > 0)
					{
						// Unit actions are refreshed only when the quest update added quests.
						GlobalObject.Instance.serverTownUserChache.user_town_unit_actions = result.levelup_info.user_town_unit_actions;
						TownUnitManager.instance.UpdateUnitActions();
					}
				}

				//!< 経験値を取得
				m_add_exp = result.add_town_exp;
			}

			//!< 高級素材メニュー作成し直す
			m_highgrade_material_menu.SetupCreateItemIcon();

			//!< 回収処理を開始
			stateMachine.ChangeState(eState.COLLECT_ITEM_ACTION);

			// The controller is released only on the success path, after the state change.
			ServerConnectControllerUtil.ReleaseSafe(m_connect_ctrl);
		}
	}

	void StmCollectItemActionUpdate()
	{
		// count is the 1-based position of each icon; only icons at positions up to
		// m_move_item_count move, and any icon not yet released or not yet arrived keeps
		// is_end_check false.
		int count = 1;
		bool is_end_check = true;

		//!< 最初のタイミング待ち
		if (m_move_item_wait_elapse < WAIT_MOVE_ITEM)
		{
			// Nothing moves until this reaches WAIT_MOVE_ITEM.
			m_move_item_wait_elapse += UnityEngine.Time.deltaTime;
			return;
		}

		//!< 各種移動処理
		foreach (var item in m_collect_item)
		{
			if (m_move_item_count >= count)
			{
				// Each icon advances 0.035 of the spline per frame plus acceleration, so it
				// arrives within 29 calls.
				if (item.Update(0.035f) == false)
				{
					is_end_check = false;
				}
			}
			else
			{
				is_end_check = false;
			}

			++count;
		}

		// While some icons are not yet released, one more is released every MOVE_TIMING seconds;
		// the end branch runs only after all are released and each one has returned true.
		if (m_move_item_count < m_move_item_max)
		{
			m_next_move_time += UnityEngine.Time.deltaTime;
			if (m_next_move_time > MOVE_TIMING)
			{
				//!< アイテム移動
				StartMoveItem();
			}
		}
		else
		{
			if (is_end_check == true)
			{
				if (TownPopupManager.instance.warehouse_gauge != null)
				{
					TownPopupManager.instance.warehouse_gauge.CloseWareHouseGauge();
				}

				//!< タッチ許可
				TownUtility.canTouch = true;
				m_go_item_collect.SetActive(false);

				//!< 経験値タイプの取得
				if (m_spline != null)
				{
					// The exp effect appears at the spline start, which is the collect object's
					// projected position.
					TownUtility.CreateExpEffectByLocal(m_spline.startPos, m_add_exp);
				}

				//!< 標準状態に戻す
				stateMachine.ChangeState(eState.STAND_BY);
			}
		}
	}

	//!< 製作完了アイテムがあるか確認
	private int CheckCreateItem()
	{
		// Counts finished entries whose creating item maps to this buildingId and stores the count
		// in m_create_num; an empty list gives 0.
		m_create_num = 0;
		int bid = 0;

		//!< 完成数判定
		foreach (var item in m_highgrade_material_menu.creatingItemData)
		{
			bid = TownUtility.GetCreateProductionBuildingId(item.creatingItemId);
			if (bid != buildingId)
				continue;

			if (item.isFinished)
			{
				++m_create_num;
			}
		}

		return m_create_num;
	}

	//!< 作成済みアイテム回収ゲージ生成
	private void ShowWarehouseGauge()
	{
		//!< ゲージ生成
		if (TownPopupManager.instance.warehouse_gauge != null)
		{
			// Init gets the warehouse total from before the request and the finished count;
			// nothing happens when no gauge exists.
			TownPopupManager.instance.warehouse_gauge.Init(GameClass.eProductionItemType.NONE, m_pre_num_in_warehouse, m_create_num, m_highgrade_material_menu.creatingItemData, true);
		}
	}

	//!< 製作中かチェック
	private bool IsCreating()
	{
		// True if any entry in creatingItemData is unfinished; an empty list gives false.
		foreach (var item in m_highgrade_material_menu.creatingItemData)
		{
			if (item.isFinished == false)
			{
				return true;
			}
		}

		return false;
	}

	//!< 回収Itemセット
	private void SetCollectItem()
	{
		//!< 連続タッチ禁止
		TownUtility.canTouch = false;

		//!< 回収itemobjectON
		m_go_item_collect.SetActive(true);

		//!< エフェクト再生
		var eff = TownEffectManager.instance.CreateEffect<TownEffect>("itemHalo");
		// When the halo is created, it is parented to the Eff child if that child was found, then
		// reset to local origin and unit scale.
		if ( eff != null )
		{
			if ( m_trans_eff_child != null )
			{
				eff.SetParent(m_trans_eff_child);
			}

			eff.SetLocalPos(Vector3.zero);
			eff.SetScale(Vector3.one);
		}

		//!< 回収処理用の情報を削除
		foreach (var item in m_collect_item)
		{
			// Icons from an earlier collection are destroyed before new ones are made.
			item.Release();
		}
		m_collect_item.Clear();

		//!< 回収ゲージが無い場合は処理しない
		Transform trans_icon = null;
		// The icons are parented to the gauge's count icon, so with no gauge no spline or icons
		// are built.
		if (TownPopupManager.instance.warehouse_gauge != null)
		{
			trans_icon = TownPopupManager.instance.warehouse_gauge.transform.FindChild("Pop/BelowCount/Icon");
		}

		//!< カメラ取得
		Camera cam = TownManager.instance.backCamera;

		if (trans_icon != null)
		{
			//!< 3Dの座標を2Dに変換
			var targetPos = Camera.main.WorldToScreenPoint(m_go_item_collect.transform.position);
			Vector3 position = cam.ScreenToWorldPoint(targetPos);

			//!< 選択先のオブジェクトからみたローカル座標に変換(WorldからParentに変換みたいに使えるので便利)
			var targetPosition = trans_icon.InverseTransformPoint(position);

			//!< NGUI用に補正
			targetPosition.z = 0;	// NGUI使っているから線形補間のときだけ0にする

			/* ================================================== */
			/* Spline用変数内容作成
			/* ================================================== */
			m_move_item_max = 0;

			//!< 処理用のItemを作成
			int item_id = 0;
			// The spline runs from the projected start to a point offset by (+180, +50) from the
			// gauge icon's local position, and CalcSelect shapes it with fixed values.
			UnityEngine.Vector2 start = new UnityEngine.Vector2(targetPosition.x, targetPosition.y);
			UnityEngine.Vector2 end = new UnityEngine.Vector2(trans_icon.localPosition.x + 180f, trans_icon.localPosition.y + 50f);

			//!< スプライン設定
			m_spline = new Spline(start, end);
			//!< オフセット 
			m_spline.CalcSelect(0.2f, -100f, -50f);
			UIButton uiButton = null;

			// Builds one icon per finished entry of this building, so two finished entries of the
			// same item give two icons.
			foreach (var item in m_highgrade_material_menu.creatingItemData)
			{
				if (item.isFinished == false)
					continue;

				item_id = item.creatingItemId;
				var bid = TownUtility.GetCreateProductionBuildingId(item_id);
				if (bid != buildingId)
					continue;

				//!< Item情報の作成
				var item_param = ServerCache.cacheGameData.itemInfo.Find(item_id);
				item_param.count = TownUtility.GetItemNum(item_id);

				// Item id 5 loads the prefab IconItemTown05.
				var prefab_name = "IconItemTown" + (item_id.ToString("D2"));
				var icon = IconItem.Create(trans_icon, prefab_name);

				//!< Itemのステータスを設定する(2D表示では構成が違うので、情報は省いて箱だけ設定する)
				icon.SetData(item_param);

				icon.transform.localPosition = targetPosition;

				//!< クリックできなくする
				uiButton = icon.GetComponent<UIButton>();
				// The icons are for display only, so their button and collider are disabled.
				if (uiButton != null)
				{
					uiButton.isEnabled = false;
					BoxCollider boxCollider = uiButton.GetComponent<BoxCollider>();
					if (boxCollider != null)
					{
						boxCollider.enabled = false;
					}
				}

				/* ================================================== */
				/* 表示項目の調整
				/* ================================================== */
				//!< Itemによっては激しく邪魔なので消します。
				{
					// The frame, background and info children are hidden so only the item sprite
					// flies.
					Transform frame = icon.transform.FindChild("Pivot/ItemSprite/Frame");
					if (frame != null)
					{
						frame.gameObject.SetActive(false);
					}

					Transform backGround = icon.transform.FindChild("Pivot/ItemSprite/BackGround");
					if (backGround != null)
					{
						backGround.gameObject.SetActive(false);
					}

					Transform itemInfo = icon.transform.FindChild("Pivot/ItemInfo");
					if (itemInfo != null)
					{
						itemInfo.gameObject.SetActive(false);
					}
				}

				//!< recverlistは3D空間にあるError防止のためレイヤー処理にMain2Dを指定
				OKUtility.SetLayerRecursive(icon.gameObject, "Main2D");

				// Each CollectItem shares m_spline and starts at its start point.
				m_collect_item.Add(new CollectItem(icon.gameObject, m_spline));

				m_move_item_max++;
			}

			//!< 表示フラグ初期化
			m_move_item_count = 0;
			// Resets the wait timer, then releases the first icon at once so it moves as soon as
			// the wait ends.
			m_move_item_wait_elapse = 0;

			//!<移動開始
			StartMoveItem();
		}
	}

	//!< 移動開始合図
	void StartMoveItem()
	{
		// Releases one more icon and restarts the timer for the next one.
		++m_move_item_count;
		m_next_move_time = 0;
	}

	void OnDestroy()
	{
		// The menu is released when the building is destroyed.
		if(m_highgrade_material_menu != null)
		{
			m_highgrade_material_menu.Release();
			m_highgrade_material_menu = null;
		}
	}
}
