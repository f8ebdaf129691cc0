/*
 * Draws one deck panel. It fills the cannon and ground weapon slots from the deck data and the
 * cached user weapons, shows stats for each equipped weapon, can show a friend guest unit, and
 * sets labels for the highest levels and the average special-move energy. SetData must run first:
 * it stores the manager and deck, decides select mode, then calls ReDraw, which rebuilds the
 * per-slot info objects and the energy totals. Taps and long presses reach private handlers by
 * method name through EventDelegate, and each handler first passes CanPress. ChangeStatus
 * reapplies the user's chosen parameter view to every info object.
 */
using UnityEngine;
using System; // Action 用
using System.Linq;
using System.Collections.Generic;

public class Deck : GMonoBehaviour
{
	#region constant

	/// <summary>
	/// Child name of each slot's lock overlay, shown or hidden by the unlock count in
	/// SetWeaponIcons.
	/// </summary>
	private const string		PATH_LOCK	= "Lock";

	#endregion


	#region serialize variable

	[SerializeField]
	private Transform m_cannon_unit_grid;
	[SerializeField]
	private Transform m_ground_unit_grid;
	[SerializeField]
	private GameObject m_guest_unit;
	[SerializeField]
	private Transform m_guest_unit_icon;

	[SerializeField]
	private GameObject				m_auto_edit_button;

	[SerializeField]
	private UILabel					m_max_level_label;
	[SerializeField]
	private UILabel					m_max_unit_level_label;
	[SerializeField]
	private UILabel					m_average_special_motion_energy_label;

	[SerializeField]
	private UILabel					m_label_deck_num;
	[SerializeField]
	private UILabel					m_label_deck_max_num;
	
	#endregion

	#region member variable

	private DeckManager						m_deck_manager			= null;
	private GameClass.DeckData				m_deck_data				= null;
	/// <summary>
	/// True only when friend data exists and the display is SELECT_MODE. It shows the guest slot,
	/// hides auto edit, skips wiring slot taps and lets the friend count toward the energy average.
	/// </summary>
	private bool							m_is_deck_select		= false;
	
	/// <summary>
	/// Rebuilt on each ReDraw with one entry per slot whose equipped weapon was found; it feeds the
	/// max-level labels and ChangeStatus.
	/// </summary>
	private List<HeroParameterInfo>			m_hero_param_info_list  = null;
	private FriendParameterInfo				m_friend_param_info		= null;
	private PopupController					m_parent_popup			= null;
	private ScrollObject					m_scroll_object			= null;

	/// <summary>
	/// Running sum and count behind the average energy label; reset at the start of each ReDraw,
	/// with the friend added only when read.
	/// </summary>
	int										m_sum_special_motion_energy			= 0;
	int										m_special_motion_count				= 0;
	bool									m_special_motion_energy_with_friend	= false;
	
	#endregion


	#region parameter info class

	/// <summary>
	/// Holds one child transform per displayable parameter in a slot's info panel; Change shows
	/// only the one matching the chosen parameter.
	/// </summary>
	private abstract class ParameterInfoBase
	{
		#region constant

		protected const string					PATH_INFO_HERO 							= "HeroInfo"; 	// クリッカーの場合は別途定義
		protected const string					PATH_INFO_CHARA_LEVEL 					= "CharacterLevel";
		protected const string					PATH_INFO_WEAPON_LEVEL 					= "TypeLevel";
		protected const string					PATH_INFO_HP 							= "Hp";
		protected const string					PATH_INFO_ATK 							= "Atk";
		protected const string					PATH_INFO_DEF 							= "Def";
		protected const string					PATH_INFO_COST 							= "Cost";
		
		protected const string					LABEL_NOW 								= "Lbl1_Count";

		#endregion
		
		#region member

		protected Transform						m_info 									= null;
		protected Transform						m_level_base_obj 						= null;
		protected Transform						m_hp_obj 								= null;
		protected Transform						m_atk_obj 								= null;
		protected Transform						m_def_obj 								= null;
		protected Transform						m_cost_obj 								= null;
		
		protected Transform						m_level_type_obj 						= null;

		/// <summary>
		/// Set by the subclasses' SetData and read by ReDraw for the max-level labels.
		/// </summary>
		protected int							m_weapon_level							= 0;
		protected int							m_unit_level							= 0;
		
		#endregion member

			public int WeaponLevel { get { return this.m_weapon_level; } }
			public int UnitLevel { get { return this.m_unit_level; } }

		#region function
		public void SetActive_Info( bool _flag )
		{
			this.m_info.gameObject.SetActive( _flag );
		}

		/// <summary>
		/// Each object is active only when its parameter is the chosen one; missing objects are
		/// skipped.
		/// </summary>
		public virtual void Change( UnitItemReduction.eUnitParameter _parameter )
		{
			if ( this.m_level_base_obj )	{ this.m_level_base_obj.gameObject.SetActive( _parameter == UnitItemReduction.eUnitParameter.HERO_LEVEL ); }
			if ( this.m_hp_obj ) 			{ this.m_hp_obj.gameObject.SetActive( _parameter == UnitItemReduction.eUnitParameter.HP ); }
			if ( this.m_atk_obj ) 			{ this.m_atk_obj.gameObject.SetActive( _parameter == UnitItemReduction.eUnitParameter.ATK ); }
			if ( this.m_def_obj ) 			{ this.m_def_obj.gameObject.SetActive( _parameter == UnitItemReduction.eUnitParameter.DEF ); }
			if ( this.m_cost_obj ) 			{ this.m_cost_obj.gameObject.SetActive( _parameter == UnitItemReduction.eUnitParameter.COST ); }
			if ( this.m_level_type_obj )	{ this.m_level_type_obj.gameObject.SetActive( _parameter == UnitItemReduction.eUnitParameter.WEAPON_LEVEL ); }
		}
		#endregion

	}

	private class HeroParameterInfo : ParameterInfoBase
	{
		#region constructor
		public HeroParameterInfo( Transform _icon )
		{
			// Both subclasses read the same child layout: a HeroInfo panel under the icon, with
			// one child per parameter.
			m_info 				= _icon.FindChild( PATH_INFO_HERO );
			m_level_base_obj 	= this.m_info.FindChild( PATH_INFO_CHARA_LEVEL );
			m_hp_obj 			= this.m_info.FindChild( PATH_INFO_HP );
			m_atk_obj 			= this.m_info.FindChild( PATH_INFO_ATK );
			m_def_obj 			= this.m_info.FindChild( PATH_INFO_DEF );
			m_cost_obj 			= this.m_info.FindChild( PATH_INFO_COST );
			m_level_type_obj 	= this.m_info.FindChild( PATH_INFO_WEAPON_LEVEL );
 		}
		#endregion

		#region function

		public void SetData( GameClass.WeaponParams _weapon )
		{
			GameClass.UserUnit unit = _weapon.unitData;

			// シミュレータ作成
			UIParameterSimulator simulator = new UIParameterSimulator( _weapon, unit, false );

			// 各値セット
			this.m_level_base_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text = unit.level.ToString();
			// HP, battle power and defense are formatted with ChangeParamToViewString, while cost
			// and levels are shown as plain numbers.
			this.m_hp_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text		 = OKUtility.ChangeParamToViewString( simulator.totalHp );
			this.m_atk_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text 		 = OKUtility.ChangeParamToViewString( simulator.totalBattlePower );
			this.m_def_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text 		 = OKUtility.ChangeParamToViewString( simulator.totalDef );
			this.m_cost_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text 	 = simulator.totalAnimaCost.ToString();		
			this.m_level_type_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text  = _weapon.level.ToString();

			this.m_weapon_level = _weapon.level;
			this.m_unit_level	= unit.level;
			
		}

		public override void Change( UnitItemReduction.eUnitParameter _parameter ){

			base.Change( _parameter );

			// Shows the hero-level and weapon-level panels together whenever either level is
			// chosen, replacing the single panel the base call picked.
			bool is_level = _parameter == UnitItemReduction.eUnitParameter.HERO_LEVEL || _parameter == UnitItemReduction.eUnitParameter.WEAPON_LEVEL;
			if ( this.m_level_base_obj ){ this.m_level_base_obj.gameObject.SetActive( is_level ); }
			if ( this.m_level_type_obj ){ this.m_level_type_obj.gameObject.SetActive( is_level ); }
		}

		#endregion
	}

	//====================================================
	// フレンド 情報ウィンドウ
	//====================================================
	private class FriendParameterInfo : ParameterInfoBase
	{
		#region constructor
		public FriendParameterInfo( Transform _icon )
		{
			m_info = _icon.FindChild( PATH_INFO_HERO ); 
			m_level_base_obj = this.m_info.FindChild( PATH_INFO_CHARA_LEVEL );
			m_hp_obj = this.m_info.FindChild( PATH_INFO_HP );
			m_atk_obj = this.m_info.FindChild( PATH_INFO_ATK );
			m_def_obj = this.m_info.FindChild( PATH_INFO_DEF );
			m_cost_obj = this.m_info.FindChild( PATH_INFO_COST );
 			
			m_level_type_obj = this.m_info.FindChild( PATH_INFO_WEAPON_LEVEL );
 		}
		#endregion
		
		#region function
		
		/// <summary>
		/// Friend stats come from the simulator built directly from the friend data, not from a
		/// weapon and unit pair.
		/// </summary>
		public void SetData( GameClass.FriendData _friend )
		{
			// シミュレータ作成
			UIParameterSimulator simulator = new UIParameterSimulator( _friend );
			
			// 各値セット
			this.m_level_base_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text 	= _friend.leader_unit.level.ToString();
			this.m_hp_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text			= OKUtility.ChangeParamToViewString( simulator.totalHp );
			this.m_atk_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text 			= OKUtility.ChangeParamToViewString( simulator.totalBattlePower );
			this.m_def_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text 			= OKUtility.ChangeParamToViewString( simulator.totalDef );
			this.m_cost_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text 		= simulator.totalAnimaCost.ToString();	
			
			this.m_level_type_obj.FindChild( LABEL_NOW ).GetComponent<UILabel>().text 	= _friend.leader_weapon.level.ToString();
			
			this.m_weapon_level = _friend.leader_weapon.level;
			this.m_unit_level	= _friend.leader_unit.level;
		}
		
		public override void Change( UnitItemReduction.eUnitParameter _parameter )
		{
			base.Change( _parameter );
			bool is_level = _parameter == UnitItemReduction.eUnitParameter.HERO_LEVEL || _parameter == UnitItemReduction.eUnitParameter.WEAPON_LEVEL;
			if ( this.m_level_base_obj ){ this.m_level_base_obj.gameObject.SetActive( is_level); }
			if ( this.m_level_type_obj ){ this.m_level_type_obj.gameObject.SetActive( is_level); }
		}
		
		#endregion
	}

	#endregion partas info class

	#region Public

	//武器設定
	public void SetData( DeckManager _deck_manager, GameClass.DeckData _deck_data, DeckManager.eDisplay _display ){

		this.m_deck_manager 		= _deck_manager;		
		this.m_hero_param_info_list = new List<HeroParameterInfo>();
		this.m_deck_data = _deck_data;

		// Select mode needs both friend data and SELECT_MODE; friend data alone is not enough.
		this.m_is_deck_select = ((this.m_deck_manager.friendData != null) && (_display == DeckManager.eDisplay.SELECT_MODE)) ? true : false;
		// Stored for GetArtsCostAverage, which adds the friend's energy only when this is set.
		this.SetArtsCostWithFriend( this.m_is_deck_select );// 必殺技コスト平均にフレンドが必殺技使用可能な場合は計上
		
		if ( this.m_auto_edit_button ) { this.m_auto_edit_button.SetActive( !this.m_is_deck_select ); }
		this.m_guest_unit.SetActive( this.m_is_deck_select );

		//デッキ番号設定
		this.m_label_deck_num.text = this.m_deck_data.deck_id.ToString();
		this.m_label_deck_max_num.text = OKUtility.DECK_NUM.ToString();

		//救援機の表示
		if( this.m_is_deck_select ){
			IconWeapon l_icon_gest =  IconWeapon.Create( this.m_guest_unit_icon, "WeaponIconGuest" );
			l_icon_gest.SetData( this.m_deck_manager.friendData.leader_weapon, this.m_deck_manager.friendData.leader_unit );
			this.m_friend_param_info = new FriendParameterInfo( this.m_guest_unit_icon );
			this.m_friend_param_info.SetData( this.m_deck_manager.friendData );
			l_icon_gest.buttonCollider = false;
			
			//長押しイベントを差し込む
			IconBaseLongTapEvent l_longtap_event = this.m_guest_unit_icon.gameObject.GetComponent<IconBaseLongTapEvent>();
			// An existing long-tap component is reused, so calling SetData again does not add a
			// second one.
			if( l_longtap_event == null )
			{
				l_longtap_event = this.m_guest_unit_icon.gameObject.AddComponent<IconBaseLongTapEvent>();
			}
			
			// EventDelegate calls the private method by its name; its first parameter is bound to
			// the friend data passed on long press.
			EventDelegate l_event = new EventDelegate(this, "IconLongPressEventFriend"  );
			l_event.parameters[0] = new EventDelegate.Parameter(  this.m_deck_manager.friendData );
			l_longtap_event.SetLongPressEvent( l_event );
		}
		
		// Sibling index mod 3 picks one of BackGround_1 to BackGround_3; for example, index 4
		// gives 4 % 3 + 1 = 2.
		var parent_bg = this.transform.FindChild( "BackGround_" + ( (this.transform.GetSiblingIndex()% 3) + 1 ).ToString() );
		if( parent_bg != null ){
			parent_bg.gameObject.SetActive(true);
		}
		
		ReDraw();
		
		// Cached for CanPress, which checks this popup's state.
		this.m_parent_popup = PopupListManager.FindParentPopup( this.transform );
		
		// Searches this object and its parents, including inactive ones, and takes the first
		// ScrollObject found; with none, CanPress skips the selected-deck check.
		ScrollObject[] l_scliss_objs = this.transform.GetComponentsInParent<ScrollObject>( true );
		if( l_scliss_objs != null && l_scliss_objs.Length > 0 ){
			this.m_scroll_object = l_scliss_objs[0];
		}
	}

	//デッキ編集ボタンを押した際に発生するイベントを設定
	public void OnPressDeckEdit(){
		if( !this.CanPress() ){
			return;
		}
		
		SoundUtil.PlaySE_PositiveButton();

		if ( m_deck_manager.eventTapDeckEditButtonCallback != null ) {
			m_deck_manager.eventTapDeckEditButtonCallback.Execute();
		}
	}

	//ボタン自動編成を押した際に発生するイベントを設定
	public void OnPressAutoDeckEdit(){
		if( !this.CanPress() ){
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		// ReDraw re-reads the deck data and cached weapons after auto edit, and ChangeStatus
		// reapplies the parameter view to the new info objects.
		m_deck_manager.AutoDeckEdit();
		ReDraw();
		//パラメータ強調ボタンを反映
		this.ChangeStatus();
	}
	#endregion Public

	#region Private

	// 描画処理
	public void ReDraw() {
		// Cleared because SetWeaponIcons appends to the list for each filled slot.
		this.m_hero_param_info_list.Clear();

		// 必殺技コストセット初期化
		this.ResetArtsCost();

		// Cannon slots are drawn before ground slots; both add to the same list and energy totals.
		SetWeaponIcons( DeckManager.eUnitType.CANNON );
		SetWeaponIcons( DeckManager.eUnitType.GROUND );
	
		if ( this.m_max_level_label ) {
			// Max throws on an empty sequence, so an empty list shows "0" instead.
			this.m_max_level_label.text = ( this.m_hero_param_info_list.Count <= 0 )
				? "0" : this.m_hero_param_info_list.Max( ( HeroParameterInfo _info ) => { return  _info.WeaponLevel; } ).ToString();
		}

		if ( this.m_max_unit_level_label ) {
			this.m_max_unit_level_label.text = ( this.m_hero_param_info_list.Count <= 0 )
				? "0" : this.m_hero_param_info_list.Max( ( HeroParameterInfo _info ) => { return  _info.UnitLevel; } ).ToString();
		}

		//　必殺技の平均コストをセット
		if ( this.m_average_special_motion_energy_label ) {
			this.m_average_special_motion_energy_label.text = this.GetArtsCostAverage().ToString();
		}
		
		// 子階層にレイヤー割り当て
		OKUtility.SetLayerRecursive( this.gameObject, this.transform.parent.gameObject.layer );
	}
	
	// 武器アイコン設定
	private void SetWeaponIcons( DeckManager.eUnitType _unit_weapon_type ) {
		int[]			l_user_weapon_ids;
		Transform		l_add_unit_icon_trans;
		int				l_unlock_num;
		
		GameClass.DeckData.eDeckType[] l_deck_types;

		// 装着している武器のIDと武器アイコンを追加するトランスフォームの取得
		if( _unit_weapon_type == DeckManager.eUnitType.CANNON ){
			l_add_unit_icon_trans = this.m_cannon_unit_grid;
			l_user_weapon_ids = this.m_deck_data.cannon_user_weapon_ids;
			// Slots whose index is below this count are unlocked; for example, with 3, slots 0 to
			// 2 are open and later slots show the lock.
			l_unlock_num = ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_aerial_slot;
			
			// Indexed by slot number when wiring clicks, so outside select mode the id array must
			// be no longer than this one: 2 cannon slots, 5 ground slots.
			l_deck_types = new []{ GameClass.DeckData.eDeckType.CANNON_HERO1 ,
								   GameClass.DeckData.eDeckType.CANNON_HERO2 };
		}else{
			l_add_unit_icon_trans = this.m_ground_unit_grid;
			l_user_weapon_ids = this.m_deck_data.ground_user_weapon_ids;
			l_unlock_num = ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_ground_slot;

			l_deck_types = new []{ GameClass.DeckData.eDeckType.GROUND_HERO1 ,
								   GameClass.DeckData.eDeckType.GROUND_HERO2 ,
								   GameClass.DeckData.eDeckType.GROUND_HERO3 ,
								   GameClass.DeckData.eDeckType.GROUND_HERO4 ,
								   GameClass.DeckData.eDeckType.GROUND_HERO5 };
		}
		
		// 武器アイコンを追加
		for( int weapon_num = 0; weapon_num < l_user_weapon_ids.Length; ++weapon_num ) {

			// Grid child i pairs with weapon id i.
			Transform			l_icon_trans		= l_add_unit_icon_trans.GetChild( weapon_num );	//全ての選択済みユニットスロットをまわす
			HeroParameterInfo l_hero_param_info	= new HeroParameterInfo( l_icon_trans );		// パラメータ設定用
			
			//ここから下は選択済みユニットスロットの番目毎の処理
			
			if( l_icon_trans == null ) {
				string l_msg = string.Empty + weapon_num + "番目の武器アイコンを表示するためのGameObjectが用意されていません。\n"
							 + "武器アイコングリッド名[" + l_add_unit_icon_trans + "]";
				Debug.LogError(l_msg,l_add_unit_icon_trans);
				continue;
			}

			// 元の武器アイコンをデストロイ
			Transform l_destroy_icon_trans = l_icon_trans.transform.FindChild( "WeaponIcon" + weapon_num );
			if( l_destroy_icon_trans != null ) {
				GameObject.Destroy( l_destroy_icon_trans.gameObject );
			}

			// ボタンの処理設定
			if( !this.m_is_deck_select ){
				// Click parameters are set by position and must match IconClickEvent's order: unit
				// type, weapon id, deck type.
				UIButton l_ui_button = l_icon_trans.GetComponent<UIButton>();
				EventDelegate l_event = new EventDelegate( this, "IconClickEvent" );
				l_event.parameters[0].value	= _unit_weapon_type;
				l_event.parameters[1].value	= l_user_weapon_ids[weapon_num];
				l_event.parameters[2].value	= l_deck_types[weapon_num];				
				
				// Cleared first so each redraw replaces the click handler rather than adding
				// another.
				l_ui_button.onClick.Clear();
				l_ui_button.onClick.Add( l_event );
			}

			// 長押し用の処理を取得
			IconBaseLongTapEvent l_longtap_event = l_icon_trans.gameObject.GetComponent<IconBaseLongTapEvent>();
			if( l_longtap_event == null ) {
				l_longtap_event = l_icon_trans.gameObject.AddComponent<IconBaseLongTapEvent>();
			}

			// 装着しているユーザー武器の取得
			if(0 < l_user_weapon_ids[weapon_num]) {
				GameClass.WeaponParams l_unit_weapon_info = System.Array.Find( ServerCache.cacheGameData.userWeapons , weapon => weapon.id == l_user_weapon_ids[weapon_num] );
				
				if( l_unit_weapon_info != null ) {
					
					// 長押し処理を設定
					EventDelegate l_event = new EventDelegate( this, "IconLongPressEvent" );
					l_event.parameters[0].value	= _unit_weapon_type;
					l_event.parameters[1].value	= l_user_weapon_ids[weapon_num];
					l_longtap_event.SetLongPressEvent( l_event );

					// 武器インスタンス作成
					IconWeapon l_icon = IconWeapon.Create( l_icon_trans, "WeaponIcon" + weapon_num );
					l_icon.SetData( l_unit_weapon_info, null );
					l_icon.buttonCollider = false;
					
					// パラメータ
					l_hero_param_info.SetData( l_unit_weapon_info );
					// Applies the user's saved parameter choice to the new info object.
					l_hero_param_info.Change( ServerCache.cacheGameData.userConfig.info_deck );
					l_hero_param_info.SetActive_Info( true );
					this.m_hero_param_info_list.Add( l_hero_param_info );

					// 必殺コストを追加
					if ( l_unit_weapon_info.special_motion != null ) {
						// Only weapons with a special motion count. Example: energies 30 and 45
						// plus one weapon without a special motion give sum 75 and count 2.
						this.AddArtsCost( l_unit_weapon_info.special_motion.need_energy );
					}

					// Skips the empty-slot handling below.
					continue;
				}
			}

			// 長押し処理削除
			l_longtap_event.SetLongPressEvent( null );

			l_hero_param_info.SetActive_Info( false );

			// 装着できる武器が存在しない場合 
			if( weapon_num < l_unlock_num ) {

				// Slot index is below the unlock count, so the slot is open but empty.
				l_icon_trans.FindChild ( PATH_LOCK ).gameObject.SetActive( false );

			// 装着できる武器が存在しないスロットを選択している場合
			} else {

				l_icon_trans.FindChild ( PATH_LOCK ).gameObject.SetActive( true );
				l_hero_param_info.SetActive_Info( false );

				// A locked slot also stops taking touches.
				l_icon_trans.GetComponent<BoxCollider>().enabled = false;
			}
		}
	}

	private bool m_is_scroll
	{
		get
		{
			// False when there is no scroll container.
			if( this.m_scroll_object == null ){ return false; }
			return this.m_scroll_object.IsScroll();
		}
	}

	#region Event
	// クリック処理
	private void IconClickEvent( DeckManager.eUnitType _unit_type, int _select_unit_id ,GameClass.DeckData.eDeckType _deck_type) {

		if( !this.CanPress() ){
			 return;
		}
		
		// Both unit types store the same edit target and differ only in editState; any other type
		// changes nothing but still fires the callback and sound.
		switch ( _unit_type ) {

			case DeckManager.eUnitType.CANNON:
				m_deck_manager.editState = DeckManager.eEditState.EDIT_UNIT_CANNON; // キャノン編集状態

				//編集対象の武器IDとデッキ番号を保存
				this.m_deck_manager.changeUnitWeapon.before_unit_id = _select_unit_id;
				this.m_deck_manager.changeUnitWeapon.deck_type = _deck_type;
				break;

			case DeckManager.eUnitType.GROUND:
				m_deck_manager.editState = DeckManager.eEditState.EDIT_UNIT_GROUND; // グラウンド編集状態

				//編集対象の武器IDとデッキ番号を保存
				this.m_deck_manager.changeUnitWeapon.before_unit_id = _select_unit_id;
				this.m_deck_manager.changeUnitWeapon.deck_type = _deck_type;
				break;

			default:
				break;
		}

		// 共通イベントを実行
		if ( m_deck_manager.eventTapUnitIconCallback != null ) {
			m_deck_manager.eventTapUnitIconCallback.Execute();
		}

		// Here the sound plays after the callback, while the long-press handlers play it before.
		SoundUtil.PlaySE_PositiveButton();
	}
	#endregion

	#region Event
	// 長押し処理
	private void IconLongPressEvent( DeckManager.eUnitType _unit_type, int _select_unit_id ) {
		
		if( !this.CanPress() ){
			return;
		}
		
		// Sound plays only when a callback is registered.
		if( this.m_deck_manager.eventLongTapUnitIconCallback != null ){

			SoundUtil.PlaySE_PositiveButton();
			this.m_deck_manager.eventLongTapUnitIconCallback( _unit_type, _select_unit_id );
		}
	}
	#endregion

	#region Event
	// フレンド長押し処理	
	private void IconLongPressEventFriend( GameClass.FriendData _friend )
	{
		if( !this.CanPress() ){
			return;
		}
		
		if( m_deck_manager.eventLongTapFrindCallback != null ){

			SoundUtil.PlaySE_PositiveButton();
			this.m_deck_manager.eventLongTapFrindCallback( _friend );
		}
	}
	#endregion

	//パラメータ強調表示を切り替えた際の処理
	public void ChangeStatus(){
		// Uses the current config value, so this must run after the user's choice is saved.
		foreach( var l_info in this.m_hero_param_info_list ){
			l_info.Change( ServerCache.cacheGameData.userConfig.info_deck );
		}			
			
		if( this.m_friend_param_info != null ){
			this.m_friend_param_info.Change( ServerCache.cacheGameData.userConfig.info_deck );
		}
	}
	
	//タッチ可能の判定
	private bool CanPress(){
		
		//ユーザーが選択しているデッキを使用したデッキではない場合
		if( this.m_scroll_object != null && this.transform != this.transform.parent.GetChild( ServerCache.deckManager.selectDeckDataIdx ) ){
			return false;		
		}
		
		//デッキ編集中の場合
		if( DeckEditManager.instance != null && DeckEditManager.instance.started_change_edit == true ){
			return false;
		}

		//邪魔なポップアップが存在する場合
		if( m_parent_popup != null ){
			// The parent popup must be fully open, and an edit-deck popup must not be saving.
			if( m_parent_popup.state != PopupController.eState.OPEN_DONE ){
				return false;
			}
			var popup_edit_deck = m_parent_popup as PopupEditDeckSelect;
			if ( popup_edit_deck != null && popup_edit_deck.is_saving ) {
				return false;
			}
		}
		
		// Passes only when the parent popup is the active one or no popup is active.
		if( !PopupListManager.instance.IsActivePopupORNothingActivePopup( this.m_parent_popup ) ){
			return false;
		}
		
		//押下OK判定
		return true;
	}

	#endregion Private

	#region 必殺技コストの平均値

	/// <summary>
	/// 必殺技コスト平均に計上
	/// </summary>
	/// <param name="_cost"></param>
	private void AddArtsCost( int _cost )
	{
		// コストを計上
		m_sum_special_motion_energy += _cost;
		// The count rises once per weapon with a special motion and sets the divisor for the
		// average.
		m_special_motion_count++;
	}

	/// <summary>
	/// 必殺技コストの初期化
	/// </summary>
	private void ResetArtsCost()
	{
		// Called at the start of each ReDraw before slots add their costs.
		m_sum_special_motion_energy	= 0;
		m_special_motion_count		= 0;
	}

	/// <summary>
	/// 必殺技コスト平均の取得
	/// </summary>
	/// <returns></returns>
	private int GetArtsCostAverage()
	{
		// Local copies, so adding the friend does not change the stored totals.
		int _sum_special_motion_energy	= m_sum_special_motion_energy;
		int _special_motion_count		= m_special_motion_count;

		//フレンド計上
		if( m_special_motion_energy_with_friend
			&& m_deck_manager.friendData != null
			&& null != m_deck_manager.friendData.leader_weapon.special_motion ) {
			// The friend counts only in select mode and only when its leader weapon has a special
			// motion.
			_sum_special_motion_energy += m_deck_manager.friendData.leader_weapon.special_motion.need_energy;
			_special_motion_count++;
		}

		// Returns 0 when either the sum or the count is zero, which also avoids dividing by zero.
		if( 0 == _sum_special_motion_energy ||
		    0 == _special_motion_count ) {
			return 0;
		} else {
			float l_average = ( float )_sum_special_motion_energy / ( float )_special_motion_count;

			//int化 四捨五入
			return ( int )( l_average * 10 ) % 10 >= 5
				? ( int )( l_average ) + 1 : ( int )( l_average );
		}
	}
	
	/// <summary>
	/// 必殺技コスト平均にフレンド計上
	/// </summary>
	private void SetArtsCostWithFriend( bool _with )
	{
		// Set once in SetData from the select-mode flag.
		m_special_motion_energy_with_friend = _with;
	}
	#endregion

}
