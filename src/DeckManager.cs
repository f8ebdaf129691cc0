/*
 * Keeps an editable copy of the player's decks, cloned from ServerCache so the cache itself is not
 * changed, and builds one Deck UI frame per deck under a grid. Edits go through selectDeckData.
 * ChangeHero applies the slot change held in changeUnitWeapon, and AutoDeckEdit fills the selected
 * deck from owned weapons through PickUnit. isEdited compares the copies and the active deck id
 * against the cache, and RequestDeckSave sends all decks to the server, retrying after an error
 * popup until a request succeeds. Refresh, which the constructor runs, must happen before any
 * property is read, and CreateDeckList must run before Redraw or ChangeStatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DeckManager
{
	public delegate void OnLongPressUnitIcon( DeckManager.eUnitType _unit_type, int _select_unit_id );
	public delegate void OnLongPressFriendIcon( GameClass.FriendData _friend );

	public enum eDisplay
	{
		EDIT_MODE,
		SELECT_MODE,
	}

	public enum eEditState
	{
		EDIT_DECK,
		EDIT_UNIT_CANNON,
		EDIT_UNIT_GROUND,
	}

	public enum eUnitType
	{
		CANNON,
		GROUND,
	}

	/// <summary>
	/// Describes one pending slot change: the slot being edited, the user weapon id it held and the
	/// user weapon id chosen for it. Icon taps fill after_unit_id, and ChangeHero reads all three.
	/// </summary>
	public class ChangeUnit
	{
		public GameClass.DeckData.eDeckType deck_type;
		public int before_unit_id = 0;
		public int after_unit_id = 0;
	}
	/// <summary>
	/// Shared with the icon lists, which write after_unit_id here before the confirmation popup
	/// opens.
	/// </summary>
	public ChangeUnit changeUnitWeapon = new ChangeUnit();

	private const string DATA_DECK_EDIT_FRAME = "Ui/DeckEdit/Prefab/Deck";	// エディット画面用のデッキプレハブ情報の保存先
	private const string DATA_DECK_SELECT_FRAME = "Ui/DeckEdit/Prefab/QuestDeck";	// クエスト用のデッキプレハブ情報の保存先

	private int m_active_deck_idx = 0;
	private GameClass.DeckData[] m_decks;	// デッキリスト
	private List<Deck> m_deck_list;
	private bool m_success = false;

	/// <summary>
	/// ChangeHero sets this back to EDIT_DECK.
	/// </summary>
	public eEditState editState = eEditState.EDIT_DECK;

	// こっちはエディット画面に居る有効なデッキデータは一つ
	public int selectDeckDataIdx
	{
		get{ return m_active_deck_idx; }
		set
		{
			// Mathf.Repeat wraps the index into 0..DECK_NUM-1, so stepping past either end cycles
			// round: -1 becomes DECK_NUM-1 and DECK_NUM becomes 0.
			m_active_deck_idx = (int)Mathf.Repeat( value, (float)OKUtility.DECK_NUM );
		}
	}

	public GameClass.DeckData selectDeckData
	{
		// Returns null when the index is past the end of the copied decks, rather than throwing.
		get{ return ( ( m_decks.Length > m_active_deck_idx ) ? m_decks[ m_active_deck_idx ] : null ); }
	}

	public GameClass.DeckData[] allDeckData
	{
		get{ return m_decks; }
	}

	public GameClass.FriendData friendData = null;

	// デッキの情報に変更が無いかのフラグ
	public bool isEdited
	{
		get
		{
			// Choosing a different active deck counts as an edit on its own, even if no slot
			// changed.
			if( selectDeckData.id != ServerCache.cacheUserData.active_deck_id ) // アクティブデッキが一緒かどうか。
			{
				return true;
			}

			foreach( var m in m_decks )
			{
				var mds = m;
				// Pairs each working copy with the cached deck of the same deck_id. Compare
				// decides equality, so a single differing deck makes the result true.
				var msc = Array.Find( ServerCache.cacheGameData.decks, (d)=>{ return ( d.deck_id == mds.deck_id ); } );
				if( ! m.Compare( msc ) )
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool isValid
	{
		get
		{
			// Every deck must report isExist. An empty deck array counts as valid.
			foreach( var m in m_decks )
			{
				if( ! m.isExist )
				{
					return false;
				}
			}

			return true;
		}
	}

	public bool isServerSuccess
	{
		get{ return m_success; }
	}

	public EventDelegate eventChangeWeaponCallback = null;
	public EventDelegate eventChangeBeastCallback = null;
	public EventDelegate eventTapUnitIconCallback = null;
	public OnLongPressUnitIcon eventLongTapUnitIconCallback = null;
	public EventDelegate eventTapDeckEditButtonCallback = null;
	public OnLongPressFriendIcon eventLongTapFrindCallback = null;

	public void Refresh()
	{
		// キャッシュは参照のみで書き換えは禁止なので、疑似的にディープコピーする
		var list = new List<GameClass.DeckData>( ServerCache.cacheGameData.decks.Length );
		foreach( var m in ServerCache.cacheGameData.decks )
		{
			list.Add( m.Clone() );
		}
		m_decks = list.ToArray();

		// Searches the cache rather than the copies. This works because the copies were added in
		// the cache's order, so the same index selects the matching copy in m_decks.
		m_active_deck_idx = Array.FindIndex( ServerCache.cacheGameData.decks, (deck)=>{ return ( deck.id == ServerCache.cacheUserData.active_deck_id ); } );
		// Runs after copying, so removing unowned weapons only changes the copies.
		CleanAllDeck();
	}

	// 所持していない武器がセットされていたら、その場所を空にする
	private void CleanAllDeck()
	{
		foreach( var m in m_decks )
		{
			foreach( var wid in m.userWeaponIds )
			{
				// Zero marks an empty slot, and such slots are skipped.
				if( wid == 0 )
				{
					continue;
				}

				// Without an owned-weapon list nothing can be checked, so this deck's remaining
				// slots are left as they are.
				if( ServerCache.cacheGameData.userWeapons == null )
				{
					break;
				}

				if( Array.Find( ServerCache.cacheGameData.userWeapons, (w)=>{ return w.id == wid; } ) == null )
				{
					// The slot holding the unowned weapon is found by its id and emptied with 0.
					var deckType = m.FindPosition_FromWeapon( wid );
					m.SetId( deckType, 0 );
				}
			}
		}
	}

	public DeckManager()
	{
		// Reads ServerCache immediately, so the cache must already hold decks and user data.
		Refresh();
	}

	// デッキの生成、一括処理
	public void CreateDeckList( Transform _deck_grid , eDisplay _display )
	{
		var prefab = ( _display == eDisplay.EDIT_MODE ) ? DATA_DECK_EDIT_FRAME : DATA_DECK_SELECT_FRAME;
		GameObject deckPrefab = ResourceManager.LoadToLocal<GameObject>( prefab );
		m_deck_list = new List<Deck>( OKUtility.DECK_NUM );
		// Pairs each deck with its index, so frame i shows m_decks[i] and sits at x = i *
		// DECK_WIDTH (index 2 sits two widths along). m_deck_list keeps the same order, which
		// Redraw relies on when it indexes by selectDeckDataIdx.
		foreach( var m in Enumerable.Select( allDeckData, (value, index) => new { value, index } ) )
		{
			GameObject deckObj = GameObject.Instantiate( deckPrefab ) as GameObject;
			deckObj.transform.SetParent( _deck_grid );
			deckObj.transform.localPosition = new Vector3( m.index * OKUtility.DECK_WIDTH, 0.0f, 0.0f );
			deckObj.transform.localRotation = Quaternion.identity;
			deckObj.transform.localScale = Vector3.one;
			deckObj.name = "DeckFrame" + m.index;

			var deck = deckObj.GetComponent<Deck>();
			deck.SetData( this, m.value, _display );
			m_deck_list.Add( deck );
		}
	}

	/// <summary>
	/// Does the same work as CreateDeckList but yields after each frame, spreading the
	/// instantiation over several frames when run as a coroutine.
	/// </summary>
	public IEnumerator CreateDeckListCo( Transform _deck_grid , eDisplay _display )
	{
		var prefab = ( _display == eDisplay.EDIT_MODE ) ? DATA_DECK_EDIT_FRAME : DATA_DECK_SELECT_FRAME;
		GameObject deckPrefab = ResourceManager.LoadToLocal<GameObject>( prefab );
		m_deck_list = new List<Deck>( OKUtility.DECK_NUM );
		foreach( var m in Enumerable.Select( allDeckData, (value, index) => new { value, index } ) )
		{
			GameObject deckObj = GameObject.Instantiate( deckPrefab ) as GameObject;
			deckObj.transform.SetParent( _deck_grid );
			deckObj.transform.localPosition = new Vector3( m.index * OKUtility.DECK_WIDTH, 0.0f, 0.0f );
			deckObj.transform.localRotation = Quaternion.identity;
			deckObj.transform.localScale = Vector3.one;
			deckObj.name = "DeckFrame" + m.index;

			var deck = deckObj.GetComponent<Deck>();
			deck.SetData( this, m.value, _display );
			m_deck_list.Add( deck );

			yield return null;
		}
	}

	// リストをクリアする
	public void ClearList()
	{
		// Drops the references only. The frame GameObjects stay under the grid.
		m_deck_list.Clear();
	}

	// デッキの中身だけ入れ替える
	public void Redraw()
	{
		// Needs CreateDeckList or CreateDeckListCo to have run first, because the frame list is
		// indexed by the selected deck index.
		m_deck_list[ selectDeckDataIdx ].ReDraw();
	}

	// ステータスの入れ替え
	public void ChangeStatus()
	{
		foreach( var m in m_deck_list )
		{
			m.ChangeStatus();
		}
	}

	public void ResetFunction()
	{
		eventChangeWeaponCallback = null;
		eventChangeBeastCallback = null;
		eventTapUnitIconCallback = null;
		eventLongTapUnitIconCallback = null;
		eventTapDeckEditButtonCallback = null;
		eventLongTapFrindCallback = null;
	}

	// DeckデータのServer通信
	public IEnumerator RequestDeckSave()
	{
		// Input stays blocked until a request succeeds. The failure path leaves it blocked through
		// the retry.
		GlobalObject.Instance.blinderPanel.SetInputStealer(true);
			
		// 通信リクエスト
		ServerManagerSingleton<ServerManager.SetDeck>.instance.Request( GlobalObject.Instance.user_guid, allDeckData, selectDeckData.id );
		// Polls once per frame until the request reports that it has finished.
		while( ! ServerManagerSingleton<ServerManager.SetDeck>.instance.IsFinished() )
		{
			yield return null;
		}
	
		m_success = ServerManagerSingleton<ServerManager.SetDeck>.instance.isSuccess;
		if( m_success )
		{
			ServerManagerSingleton<ServerManager.SetDeck>.instance.Reflection();
			GlobalObject.Instance.blinderPanel.SetInputStealer(false);
		}else{
			bool close_popup = false;
			// The RETRY popup's callback sets the flag that ends the wait below.
			ServerErrorManager.Setup( ServerManagerSingleton<ServerManager.SetDeck>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY,() => { close_popup = true; }, null );
			while( !close_popup )
			{
				yield return null;
			}
			
			// Retries by running the save again on the instance held by ServerCache.deckManager
			// and waiting for it. This repeats until a request succeeds, and m_success stays false
			// until then.
			yield return ServerCache.deckManager.RequestDeckSave(); 
		}
	}

	// おまかせ編集
	public void AutoDeckEdit()
	{
		// Copies the owned weapons and sorts them by level, highest first. PickUnit's cutoff logic
		// depends on this descending order.
		List<GameClass.WeaponParams> free_weapons = new List<GameClass.WeaponParams>( ServerCache.GetHasWeapons() );
		free_weapons.Sort( (a,b)=>{ return b.level.CompareTo( a.level ); } );

		// Shared across every PickUnit call, so no unit is placed twice in the deck, even across
		// cannon and ground slots.
		List<int> used_unit_id_list = new List<int>();
		List<int> cannons
			= PickUnit(
				free_weapons, ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_aerial_slot, used_unit_id_list, GameClass.WeaponParams.eJobType.ARIAL );

		// 地上編成は
		// ATTACKERのみ1人をピックアップ
		List<int> grounds = new List<int>();
		// Ground slots are filled one job at a time: one ATTACKER, then one each of DEFENDER,
		// CASTER and SHOOTER while slots remain, then any job except SUPPORTER for the rest. For
		// example, with unlock_ground_slot 3 and every job available, the result is ATTACKER,
		// DEFENDER, CASTER.
		grounds.AddRange( PickUnit( free_weapons, 1, used_unit_id_list, GameClass.WeaponParams.eJobType.ATTACKER ) );

		// ない場合DEFENDER1人をピックアップ
		if( grounds.Count < ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_ground_slot )
		{
			grounds.AddRange( PickUnit( free_weapons, 1, used_unit_id_list, GameClass.WeaponParams.eJobType.DEFENDER ) );
		}
		// それでもない場合CASTER1人をピックアップ
		if( grounds.Count < ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_ground_slot )
		{
			grounds.AddRange( PickUnit( free_weapons, 1, used_unit_id_list, GameClass.WeaponParams.eJobType.CASTER ) );
		}
		// それでもない場合SHOOTER1人をピックアップ
		if( grounds.Count < ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_ground_slot )
		{
			grounds.AddRange( PickUnit( free_weapons, 1, used_unit_id_list, GameClass.WeaponParams.eJobType.SHOOTER ) );
		}
		// でもまだ足りない場合その他からピックアップ
		if( grounds.Count < ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_ground_slot )
		{
			grounds.AddRange( PickUnit( free_weapons, ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_ground_slot - grounds.Count, used_unit_id_list, GameClass.WeaponParams.eJobType.NONE ) );
		}

		// Pads the lists to fixed arrays of 2 cannon ids and 5 ground ids, with 0 marking empty
		// slots. Lists already at or past those lengths are left unchanged.
		for( var i=cannons.Count; i<2; ++i )
		{
			cannons.Add(0);
		}
		for( var i=grounds.Count; i<5; ++i )
		{
			grounds.Add(0);
		}

		selectDeckData.cannon_user_weapon_ids = cannons.ToArray();
		selectDeckData.ground_user_weapon_ids = grounds.ToArray();
	}

	/// <summary>
	/// Returns up to max_pick_num user weapon ids of the given job, preferring higher weapon level,
	/// and adds each picked unit_id to used_unit_id. Weapons at the level where the limit is
	/// crossed are grouped by unitData.level. Each group is taken whole if it fits; otherwise picks
	/// are drawn from it at random until full.
	/// </summary>
	private List<int> PickUnit( List<GameClass.WeaponParams> user_weapons, int max_pick_num, List<int> used_unit_id, GameClass.WeaponParams.eJobType job_type )
	{
		List<int> pickedId = new List<int>();
		Dictionary<int, List<GameClass.WeaponParams> > dic = new Dictionary<int, List<GameClass.WeaponParams>>();

		int free_unit_num = 0;
		int min_level = -1;
		
		List<int> outside_unit_id_check = new List<int>();

		foreach( var weapon in user_weapons )
		{
			// Once the cutoff level is known, the scan stops at the first weapon of another level,
			// so every weapon at the cutoff level is collected. This relies on the input being
			// sorted by level, highest first.
			if( min_level > 0 && weapon.level != min_level )
			{
				break;
			}
			if( used_unit_id.Contains( weapon.unit_id ) ) continue;			// 使用済みＩＤのチェック
			// Only the first weapon seen for each unit_id is considered, which is its
			// highest-level one.
			if( outside_unit_id_check.Contains( weapon.unit_id ) ) continue;	// その場消し用のＩＤをチェック

			// A weapon matches when its job equals job_type exactly, or when job_type is NONE and
			// the weapon is not a SUPPORTER.
			if( weapon.job_type != (int)job_type && !( job_type == GameClass.WeaponParams.eJobType.NONE && weapon.job_type != (int)GameClass.WeaponParams.eJobType.SUPPORTER ) ) continue;

			if( !dic.ContainsKey( weapon.level ) )
			{
				dic.Add( weapon.level, new List<GameClass.WeaponParams>() );
			}
			dic[ weapon.level ].Add( weapon );
			outside_unit_id_check.Add( weapon.unit_id );

			free_unit_num ++;
			// Example: with max 2 and levels 10, 8, 8, 8, 5, the third weapon (level 8) makes the
			// count 3, so min_level becomes 8. The fourth weapon (also 8) is still collected, and
			// the scan breaks at 5.
			if( min_level < 0 && free_unit_num > max_pick_num )
			{
				min_level = weapon.level;
			}
		}

		foreach( var pair in dic )
		{
			pair.Value.Sort( (a,b)=>{ return b.unitData.level.CompareTo( a.unitData.level ); } );

		}

		// フリーユニット数がmax_pick_num以下ならすべて選出する
		if( min_level < 0 )
		{
			foreach( var pair in dic )
			{
				foreach( var weapon in pair.Value )
				{
					pickedId.Add( weapon.id );
					used_unit_id.Add( weapon.unit_id );
				}
			}

			return pickedId;
		}

		Dictionary<int, List<GameClass.WeaponParams> > dic_minlevel = new Dictionary<int, List<GameClass.WeaponParams>>();
		foreach( var weapon in dic[ min_level ] )
		{
			if( !dic_minlevel.ContainsKey( weapon.unitData.level ) )
			{
				dic_minlevel.Add( weapon.unitData.level, new List<GameClass.WeaponParams>() );
			}
			dic_minlevel[ weapon.unitData.level ].Add( weapon );
		}

		int picked_unit_num = 0;
		// Every level above the cutoff fits within max_pick_num, since the count first passed it
		// at the cutoff weapon. In the example, the level-10 weapon is taken here.
		foreach( var pair in dic )
		{
			if( pair.Key == min_level )
				continue;
			
			if( picked_unit_num >= max_pick_num )
				break;

			foreach( var weapon in pair.Value )
			{
				pickedId.Add( weapon.id );
				used_unit_id.Add( weapon.unit_id );
				picked_unit_num ++;
			}
		}

		foreach( var pair in dic_minlevel )
		{
			if( picked_unit_num >= max_pick_num )
				break;

			if( picked_unit_num + pair.Value.Count > max_pick_num ) // ちょうどこれを使うと超過する場合のみランダムに選ぶ
			{

				List<GameClass.WeaponParams> clone = new List<GameClass.WeaponParams>();
				clone.AddRange( pair.Value );

				while( clone.Count != 0 )
				{
					// Range(0, Count*1000) returns an int below Count*1000, so dividing by 1000
					// gives an index from 0 to Count-1. With 3 weapons, 0..2999 maps to 0..2.
					var pick_Weapon = clone[ UnityEngine.Random.Range( 0, clone.Count * 1000 ) / 1000 ];
					pickedId.Add( pick_Weapon.id );
					used_unit_id.Add( pick_Weapon.unit_id );
					picked_unit_num ++;
					// Removing the pick keeps it from being drawn twice. In the example, one of
					// the three level-8 weapons is drawn, for 2 picks in total.
					clone.Remove( pick_Weapon );
					if( picked_unit_num >= max_pick_num )
						break;
				}
			}
			else	// 超過しない場合は迷わず送る
			{
				foreach( var weapon in pair.Value )
				{
					pickedId.Add( weapon.id );
					used_unit_id.Add( weapon.unit_id );
					picked_unit_num ++;
				}
			}
		}

		return pickedId;
	}

	// 編成の入れ替え
	public void ChangeHero()
	{
		// トグルボタンを戻す
		editState = eEditState.EDIT_DECK;

		// The chosen weapon already sits in another slot, so the two slots swap. If slot A held X
		// and slot B held Y, choosing Y for A leaves A=Y and B=X. B is looked up before the first
		// SetId, while Y is only in B.
		if( selectDeckData.IsWeaponExists( changeUnitWeapon.after_unit_id ) )	// 同じ職種に被りがある場合
		{
			var after_deckType = selectDeckData.FindPosition_FromWeapon( changeUnitWeapon.after_unit_id );
	
			selectDeckData.SetId( changeUnitWeapon.deck_type, changeUnitWeapon.after_unit_id );
			selectDeckData.SetId( after_deckType, changeUnitWeapon.before_unit_id );
		}
		else if( selectDeckData.isExistUnit_FromWeapon( changeUnitWeapon.after_unit_id ) )// 違う職種に被りがある場合
		{
			// The slot is looked up before SetId places the chosen weapon into deck_type.
			var after_deckType = selectDeckData.FindPosition_FromUnit( changeUnitWeapon.after_unit_id );
	
			selectDeckData.SetId( changeUnitWeapon.deck_type, changeUnitWeapon.after_unit_id );

			// after_deckTypeと変更するデッキタイプが同じ"場合"変更する必要がない(変更するとその場所を削除するので逆効果)
			// after_deckTypeと変更するデッキタイプが違う"場合" before_deckTypeにいたはずの砲撃キャラがいなくなるので、場所を空にする。
			if( after_deckType != changeUnitWeapon.deck_type )
				selectDeckData.SetId( after_deckType, 0 );
		}else{// クリアして変更する。
			// Neither the weapon nor its unit is in the deck, so only the edited slot changes.
			selectDeckData.SetId( changeUnitWeapon.deck_type, changeUnitWeapon.after_unit_id );
		}
	}
}
