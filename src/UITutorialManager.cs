/*
 * Runs one tutorial controller at a time through a scene-level singleton. Setup picks a controller
 * for a tutorial flag and calls Init on it, unless tutorials are disabled, another tutorial is
 * active or the server cache shows the flag already on. Update then calls Run every frame until
 * the controller sets endFlag. Ending also needs m_tutorial_success_flag, which UpdateTutorialFlag
 * sets either directly or after ServerAccess gets a server reply. End then destroys the controller
 * and starts the next reserved one, which is how the town description steps play in sequence. Most
 * static members read the instance field assigned in Start, so they need a live instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UITutorialManager : MonoBehaviour
{
	//シングルトン実装
	static private UITutorialManager	_instance = null;

	[SerializeField]
	private Transform	m_parent_header = null;

	[SerializeField]
	private Transform	m_parent_footer = null;

	/// <summary>
	/// Static, so it outlives any one manager instance. Update ends a finished tutorial only while
	/// this is true, and AllClearTutorialTown forces it back to true.
	/// </summary>
	static private bool m_controller_destroy_flag = true;

	UITutorialController	m_ui_tutorial_controller = null;	//シーンが切り替わるときに、コントローラーを破棄することで念のためのメモリを空けます
	/// <summary>
	/// Reset to false whenever a new controller starts, in Setup and End, so each tutorial must
	/// report success again before Update lets it end.
	/// </summary>
	bool					m_tutorial_success_flag = false;	//サーバーとの通信に成功したら true になる

	/// <summary>
	/// NONE means idle; any other value blocks Setup until End or ErrorEnd clears it.
	/// </summary>
	Tutorial.eFlags			m_tutorial_flag = Tutorial.eFlags.NONE;
	Tutorial.eFlags			m_pre_tutorial_flag = Tutorial.eFlags.NONE;

	/// <summary>
	/// Weapon ids handed to the deck edit tutorial so it knows which units join the party.
	/// </summary>
	Queue<int>				m_join_weapons;

	/// <summary>
	/// Played first in, first out: End and SetTutorialTown always take index 0.
	/// </summary>
	List<ReserveTutorialData>	m_reserve_list = new List<ReserveTutorialData>();		// チュートリアル予約リスト

	// ------------------------------------------------
	// property
	// ------------------------------------------------
	static public UITutorialManager Instance
	{
		get { return _instance; }
	}

	/// <summary>
	/// Both read through _instance rather than this, so they return the singleton's transforms.
	/// </summary>
	public Transform parentHeader { get { return _instance.m_parent_header; } }
	public Transform parentFooter { get { return _instance.m_parent_footer; } }

	static public bool controllerDestroyFlag {
		get {
			return m_controller_destroy_flag;
		}
		set {
			m_controller_destroy_flag = value;
		}
	}

	public Tutorial.eFlags preTutorialFlag { get { return m_pre_tutorial_flag; } }

	// ------------------------------------------------
	// public:
	// ------------------------------------------------
	void Start()
	{
		// Until this runs, static calls that read _instance throw.
		_instance = this;
	}

	void OnDestroy()
	{
		// OnDestroy releases the running controller before clearing the singleton and asking for a
		// GC pass.
		if( m_ui_tutorial_controller != null ){
			m_ui_tutorial_controller.Destroy();
			m_ui_tutorial_controller = null;
		}

		_instance = null;
		GlobalObject.RequestGC();
	}

	//チュートリアルを開始する
	static public void Setup( Tutorial.eFlags _flag, int _quest_id = 0 )
	{
		if( OKUtility.ENABLE_TUTORIAL == false ){
			return;
		}

		// A second request while one is running is dropped, not queued.
		if( _instance.m_tutorial_flag != Tutorial.eFlags.NONE ){
			// 既にチュートリアル中
			return;
		}

		if(ServerCache.cacheGameData.tutorial.IsOnFlag(_flag)){
			return;
		}

		// The guard above means m_tutorial_flag is NONE here, so the previous flag recorded by
		// Setup is always NONE.
		_instance.m_pre_tutorial_flag = _instance.m_tutorial_flag;	//前回のチュートリアルが登録
		_instance.m_tutorial_flag = _flag;
		// The queue is rebuilt when none exists yet or the flag's numeric value is 2 or less;
		// otherwise the earlier list is kept. Only owned weapons whose unit_id matches one of the
		// four listed values are queued.
		if( _instance.m_join_weapons == null || (int)_flag <= 2 ){
			_instance.m_join_weapons = new Queue<int>();
			GameClass.WeaponParams[] tmpList = ServerCache.GetHasWeapons();
			foreach( var w in tmpList ){
				if( w.unit_id == 46 ||
					w.unit_id == 47 ||
					w.unit_id == 48 ||
					w.unit_id == 52 ){
					_instance.m_join_weapons.Enqueue( w.weapon_id );
				}
			}
		}

		switch( _flag ){
			case Tutorial.eFlags.OPENING:				{ _instance.m_ui_tutorial_controller = new UITutorialOpening();			break;}
			case Tutorial.eFlags.BATTLE_DESC1:			{ _instance.m_ui_tutorial_controller = new UITutorialBattleDesc1();		break;}
			case Tutorial.eFlags.GACHA:					{ _instance.m_ui_tutorial_controller = new UITutorialGacha();			break;}
			case Tutorial.eFlags.EDIT_DECK:				{ _instance.m_ui_tutorial_controller = new UITutorialDeckEdit();		break;}
			case Tutorial.eFlags.CAPSULE:				{ _instance.m_ui_tutorial_controller = new UITutorialCapsule();			break;}
			case Tutorial.eFlags.CLASS_POWERUP:			{ _instance.m_ui_tutorial_controller = new UITutorialClassPowerup();	break;}
			case Tutorial.eFlags.LEGEND_POWERUP:		{ _instance.m_ui_tutorial_controller = new UITutorialSpecialPowerup();	break;}

			case Tutorial.eFlags.BATTLE_CHANGE_AIR:		{ _instance.m_ui_tutorial_controller = new UITutorialBattleDesc2();		break;}
			case Tutorial.eFlags.CANNON_CIRCLE:			{ _instance.m_ui_tutorial_controller = new UITutorialCannonCircle();	break;}
			case Tutorial.eFlags.GUARD_RANK:			{ _instance.m_ui_tutorial_controller = new UITutorialGuardRank();		break;}
			case Tutorial.eFlags.AIR_SOUCE:				{ _instance.m_ui_tutorial_controller = new UITutorialAirSouce();		break;}

			case Tutorial.eFlags.OPEN_CANNON_QUEST:		{ _instance.m_ui_tutorial_controller = new UITutorialOpenCannonQuest();	break;}
			case Tutorial.eFlags.OPEN_TOWN:				{ _instance.m_ui_tutorial_controller = new UITutorialOpenTown();		break;}
			case Tutorial.eFlags.OPEN_WEEK_QUEST:		{ _instance.m_ui_tutorial_controller = new UITutorialOpenWeekQuest();	break;}
			case Tutorial.eFlags.OPEN_COIN_QUEST:		{ _instance.m_ui_tutorial_controller = new UITutorialOpenCoinQuest();	break;}

			case Tutorial.eFlags.OPEN_EVENT_QUEST:		{ _instance.m_ui_tutorial_controller = new UITutorialOpenEventQuest();	break;}

			case Tutorial.eFlags.OPEN_LOCK_QUEST:		{ _instance.m_ui_tutorial_controller = new UITutorialOpenLockQuest();	break;}

			case Tutorial.eFlags.OPEN_QUEST_COUNTER:	{ _instance.m_ui_tutorial_controller = new UITutorialOpenQuestCounter(); break; } // クエストカウンター

			case Tutorial.eFlags.OPEN_HARD_MODE:		{ _instance.m_ui_tutorial_controller = new UITutorialHardMode(); break; } // ハードモード 
			

			// SetTutorialTown queues every town description step that is not yet on and starts the
			// first one. The running flag can therefore differ from _flag: with DESC1 and DESC2
			// done, a DESC4 request starts DESC3 and reserves DESC4 and DESC5.
			case Tutorial.eFlags.TOWN_DESC1:	case Tutorial.eFlags.TOWN_DESC2:	case Tutorial.eFlags.TOWN_DESC3:
			case Tutorial.eFlags.TOWN_DESC4:	case Tutorial.eFlags.TOWN_DESC5:
				_instance.SetTutorialTown();
				break;
			case Tutorial.eFlags.TOWN_MATERIALSHOP:		{ _instance.m_ui_tutorial_controller = new UITutorialMaterialShop();	break;}
			case Tutorial.eFlags.TOWN_RESTAURANT:		{ _instance.m_ui_tutorial_controller = new UITutorialRestaurant();		break;}
			case Tutorial.eFlags.TOWN_GOODS:			{ _instance.m_ui_tutorial_controller = new UITutorialSpecialtyGoods();	break;}
			case Tutorial.eFlags.TOWN_WORKSHOP:			{ _instance.m_ui_tutorial_controller = new UITutorialWorkShop();		break;}
			case Tutorial.eFlags.TOWN_FORTUNE:			{ _instance.m_ui_tutorial_controller = new UITutorialFortuneTeller();	break;}
			case Tutorial.eFlags.TOWN_CAMERA:			{ _instance.m_ui_tutorial_controller = new UITutorialTownCamera();		break;}
		}

		// A flag with no case leaves no controller, so Init is skipped.
		if( _instance.m_ui_tutorial_controller == null ){
			return;
		}

		_instance.m_ui_tutorial_controller.Init(_quest_id);

		_instance.m_tutorial_success_flag = false;

		// Only the deck edit tutorial gets the join weapon queue, and only after its Init has run.
		if (_flag == Tutorial.eFlags.EDIT_DECK) {
			UITutorialDeckEdit ctrl = _instance.m_ui_tutorial_controller as UITutorialDeckEdit;
			if (ctrl != null) {
				ctrl.SetPartyJoinUnitIds(_instance.m_join_weapons);
			}
		}
	}

	// クエストに応じたセットアップを呼び出す
	public void SetupTutorialQuest(GameClass.Stage.eCategory _category, int _quest_id = 0)
	{
		// Maps a stage category to its opening tutorial. Only EVENT passes the quest id through;
		// EVOLUSTION just logs.
		switch (_category) {
		case GameClass.Stage.eCategory.CANNON:		Setup(Tutorial.eFlags.OPEN_CANNON_QUEST, 0);			break;
		case GameClass.Stage.eCategory.DAY:			Setup(Tutorial.eFlags.OPEN_WEEK_QUEST, 0);				break;
		case GameClass.Stage.eCategory.EVENT:		Setup(Tutorial.eFlags.OPEN_EVENT_QUEST, _quest_id);		break;
		case GameClass.Stage.eCategory.EVOLUSTION:	Debug.Log("実装していません");							break;
		case GameClass.Stage.eCategory.LOCK:		Setup(Tutorial.eFlags.OPEN_LOCK_QUEST, 0);				break;
		case GameClass.Stage.eCategory.COIN:		Setup(Tutorial.eFlags.OPEN_COIN_QUEST, 0);				break;
		case GameClass.Stage.eCategory.QUEST_COUNTER: Setup(Tutorial.eFlags.OPEN_QUEST_COUNTER, 0);			break;
		default:																							break;
		}
	}

	// クエスト以外専用
	public void SetupTutorialQuest(int _special_icon_id, int _quest_id = 0)
	{
		// Icon ids 0, 1 and 2 map to the town, coin and week tutorials; any other id is ignored.
		switch (_special_icon_id) {
		case 0:		Setup(Tutorial.eFlags.OPEN_TOWN, _quest_id);		break;
		case 1:		Setup(Tutorial.eFlags.OPEN_COIN_QUEST, _quest_id);	break;
		case 2:		Setup(Tutorial.eFlags.OPEN_WEEK_QUEST, _quest_id);	break;
		default: break;
		}
	}

	void Update()
	{
		if( OKUtility.ENABLE_TUTORIAL == false ){
			return;
		}

		if( m_tutorial_flag == Tutorial.eFlags.NONE ){
			// チュートリアル中ではない
			return;
		}

		if( m_ui_tutorial_controller == null ){
			return;
		}

		// While the controller has ended but no success has been reported, Update neither runs nor
		// ends it and simply waits. When controllerDestroyFlag is false, Run keeps being called
		// even after endFlag is set.
		if( m_ui_tutorial_controller.endFlag && controllerDestroyFlag ){
			// チュートリアルが終了した
			if( m_tutorial_success_flag ){
				End();
			}
		}else{
			m_ui_tutorial_controller.Run();
		}
	}

	//ゲームを終了する前に呼ぶこと
	public void End()
	{
		if( m_ui_tutorial_controller != null ){
			m_ui_tutorial_controller.Destroy();
			m_ui_tutorial_controller = null;
		}

		// 残りがある？
		if (m_reserve_list.Count > 0) {
			// 予約リストから順に処理する
			m_pre_tutorial_flag = m_tutorial_flag;	//前回のチュートリアルが登録
			// The next reserved step becomes current and gets Init(0) here, because reserved
			// controllers are created without being initialized.
			m_tutorial_flag = m_reserve_list[0].m_flag;
			m_ui_tutorial_controller = m_reserve_list[0].m_controller;
			// 削除
			m_reserve_list.Remove(m_reserve_list[0]);

			m_ui_tutorial_controller.Init(0);
			m_tutorial_success_flag = false;
		} else {
			// Clearing the flag lets Setup accept a new tutorial.
			m_tutorial_flag = Tutorial.eFlags.NONE;
		}
	}

	// エラー終了
	public void ErrorEnd()
	{
		// Requires an active controller. Leaves the reserve list as it is.
		m_ui_tutorial_controller.ErrorDestroy();
		m_tutorial_flag = Tutorial.eFlags.NONE;
	}

	//指定の番号のチュートリアルが再生されているか
	static public bool IsPlay( Tutorial.eFlags _id )
	{
		if( _instance.m_tutorial_flag == _id ){
			return true;
		}
		return false;
	}

	//何らかのチュートリアルが再生されているか
	static public bool IsPlaying()
	{
		// BATTLE_CHANGE_AIR counts as playing only while the controller's current page is 6 or
		// below; any other flag counts when it is neither NONE nor numeric 0.
		if(_instance == null){
			return false;
		}
		else if(_instance.m_tutorial_flag!= Tutorial.eFlags.NONE && 
				currentTutorialFlag != Tutorial.eFlags.BATTLE_CHANGE_AIR && 
				(int)currentTutorialFlag != 0){
			return true;
		}
		else if(currentTutorialFlag == Tutorial.eFlags.BATTLE_CHANGE_AIR && _instance.m_ui_tutorial_controller.GetCurrentPage() <= 6)
		{
			return true;
		}else{
			return false;
		}
	}

	//サーバーにアクセス
	IEnumerator ServerAccess()
	{
		//サーバーにチュートリアルフラグを送信します
		ServerManager.SetTutorialFlag.instance.Request( GlobalObject.Instance.user_guid, (int)m_tutorial_flag );

		// Polls once per frame until the request completes.
		while( !ServerManager.SetTutorialFlag.instance.IsFinished() )
		{
			yield return null;
		}

		// On success the reply is applied to the cached flags, success is set so Update can call
		// End, and the release manager is refreshed from the cache. On failure a retry dialog
		// calls UpdateTutorialFlag again, which starts a new coroutine.
		if( ServerManager.SetTutorialFlag.instance.isSuccess )
		{
			//フラグ情報をセットアップします
			ServerManager.SetTutorialFlag.instance.Reflection();

			m_tutorial_success_flag = true;

			FunctionReleaseManager.Instance.Refresh(ServerCache.cacheGameData);
		}
		else
		{
			ServerErrorManager.Setup( ServerManager.SetTutorialFlag.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, UpdateTutorialFlag, null );
		}
	}

	/// <summary>
	/// チュートリアルフラグを更新
	/// </summary>
	public void UpdateTutorialFlag()
	{
		// These flags skip the server and are marked successful at once.
		if( m_tutorial_flag == Tutorial.eFlags.NONE ||
			m_tutorial_flag == Tutorial.eFlags.OPEN_EVENT_QUEST ||
			m_tutorial_flag == Tutorial.eFlags.GACHA	||
			m_tutorial_flag == Tutorial.eFlags.CLASS_POWERUP ||
			m_tutorial_flag == Tutorial.eFlags.TOWN_MATERIALSHOP )
		{
			m_tutorial_success_flag = true;
			return;
		}

		StartCoroutine(	ServerAccess()	);
	}

	/// <summary>
	/// 基本的なチュートリアルが終了しているか
	/// </summary>
	/// <returns></returns>
	static public bool IsFinishBasicTutorial()
	{
		// True only when all four basic flags are on in the server cache.
		if( ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.OPENING) &&
			ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.BATTLE_DESC1) &&
			ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.EDIT_DECK) &&
			ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.GACHA) )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// 基本のチュートリアルか
	/// </summary>
	/// <param name="_flag"></param>
	/// <returns></returns>
	static public bool IsBasicTutorial(Tutorial.eFlags _flag)
	{
		// The same four flags that IsFinishBasicTutorial checks.
		switch( _flag )
		{
		case Tutorial.eFlags.OPENING:
		case Tutorial.eFlags.BATTLE_DESC1:
		case Tutorial.eFlags.GACHA:
		case Tutorial.eFlags.EDIT_DECK:
			return true;
		default:
			break;
		}

		return false;
	}

	static public UITutorialController activeTutorialController
	{
		get {
			return _instance.m_ui_tutorial_controller;
		}
	}

	static public Tutorial.eFlags currentTutorialFlag
	{
		get {
			return _instance.m_tutorial_flag;
		}
	}

	// 予約する
	void Reserve(Tutorial.eFlags _flag, UITutorialController _controller)
	{
		// Appends to the end of the list, so steps play in the order they are reserved.
		ReserveTutorialData data = new ReserveTutorialData(_flag, _controller);
		m_reserve_list.Add(data);
	}

	// --------------------------------------------------------------------------------------------------
	// --------------------------------------------------------------------------------------------------
	void SetTutorialTown()
	{
		// 予約リストにまとめる
		if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.TOWN_DESC1)) { Reserve(Tutorial.eFlags.TOWN_DESC1, new UITutorialTownDesc1()); }
		// The five checks run from DESC1 to DESC5, so the list keeps the unfinished steps in
		// ascending order.
		if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.TOWN_DESC2)) { Reserve(Tutorial.eFlags.TOWN_DESC2, new UITutorialTownDesc2()); }
		if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.TOWN_DESC3)) { Reserve(Tutorial.eFlags.TOWN_DESC3, new UITutorialTownDesc3()); }
		if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.TOWN_DESC4)) { Reserve(Tutorial.eFlags.TOWN_DESC4, new UITutorialTownDesc4()); }
		if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.TOWN_DESC5)) { Reserve(Tutorial.eFlags.TOWN_DESC5, new UITutorialTownDesc5()); }

		// 最初の一つを設定
		m_tutorial_flag = m_reserve_list[0].m_flag;
		// Setup only reaches this for a town description flag that is not yet on, so at least one
		// entry was reserved and index 0 exists.
		m_ui_tutorial_controller = m_reserve_list[0].m_controller;
		// 削除
		m_reserve_list.Remove(m_reserve_list[0]);
	}

	// 残りのチュートリアルを全て終了
	public void AllClearTutorialTown()
	{
		// チュートリアル終了条件を満たしている場合に終了
		while (m_tutorial_flag != Tutorial.eFlags.NONE) {
			// Each End either pops one reserved step or sets NONE, so the loop runs once per
			// remaining step and then stops. Marking every controller ended here skips its
			// remaining pages.
			if (m_ui_tutorial_controller != null) {
				m_ui_tutorial_controller.endFlag = true; // 終了
				controllerDestroyFlag = true; 
			}
			End();
		}
	}

	static public bool UseMask() 
	{
		// Returns false for TOWN_DESC1, 3, 4 and 5 and true otherwise, including TOWN_DESC2 and
		// NONE. currentTutorialFlag reads the same field as the other three checks.
		if (currentTutorialFlag != Tutorial.eFlags.TOWN_DESC1 &&
			_instance.m_tutorial_flag != Tutorial.eFlags.TOWN_DESC3 &&
			_instance.m_tutorial_flag != Tutorial.eFlags.TOWN_DESC4 &&
			_instance.m_tutorial_flag != Tutorial.eFlags.TOWN_DESC5) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Pairs a reserved flag with a controller that was created but not yet initialized; End
	/// initializes it when the entry is dequeued.
	/// </summary>
	private class ReserveTutorialData
	{
		public Tutorial.eFlags m_flag;
		public UITutorialController m_controller;

		public ReserveTutorialData(Tutorial.eFlags _flag, UITutorialController _controller)
		{
			m_flag = _flag;
			m_controller = _controller;
		}
	}
}
