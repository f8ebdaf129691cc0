/*
 * Popup that lists battle friends so the player can pick a helper. Load creates a hidden
 * SelectFriend template. It then fetches friend data from the server when the cache is empty, or
 * builds the list from the cache. With no friends the popup closes itself; otherwise each help
 * user gets a clone wired to OpenPopupSelectDeck. That method stores the chosen friend and opens
 * PopupSelectDeck once this popup has closed. Closing reopens quest selection on the world map or
 * the class power-up screen.
 */
using UnityEngine;
using System;
using System.Collections;

public class PopupSelectFriend : PopupController {
	private const string SELECT_FRIEND_PREFAB = "Prefabs/WorldMap/SelectFriend";
	[SerializeField]
	GameObject m_grid_select_friend;
	/// <summary>
	/// This hidden template is cloned for each entry and destroyed in OnDestroy.
	/// </summary>
	GameObject m_friend_info;

	protected override void Load() {
		base.Load();

		// プレハブ読み込み
		m_friend_info = GL3UIUtility.LoadPrefab(SELECT_FRIEND_PREFAB, null);
		m_friend_info.SetActive(false);
		IconWeapon.LoadFrame();

		// A null battleFriends marks the cache as not yet loaded, which triggers the server fetch.
		if (ServerCache.battleFriendCacheList.battleFriends == null) {
			StartCoroutine (ServerAccessGetBattleFriend ());
		} else {
			SetupHelpUserList ();
		}
	}

	IEnumerator ServerAccessGetBattleFriend() {
		ServerManagerSingleton<ServerManager.GetBattleFriendInfo>.instance.Request (GlobalObject.Instance.user_guid);
		while(!ServerManagerSingleton<ServerManager.GetBattleFriendInfo>.instance.IsFinished())
		{
			yield return null;
		}

		if (ServerManagerSingleton<ServerManager.GetBattleFriendInfo>.instance.isSuccess)
		{
			ServerCache.SetBattleFriendData(ServerManagerSingleton<ServerManager.GetBattleFriendInfo>.instance.GetData());	
			SetupHelpUserList ();
		}
		else
		{
			// Choosing retry reruns the fetch; the other choice closes this popup.
			ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.GetBattleFriendInfo>.instance.GetErrorData(),
				ServerErrorManager.eButtonType.YES_RETRY,
				delegate
				{
					StartCoroutine(ServerAccessGetBattleFriend());
				},
				delegate
				{
					Close(false,null);
				});
		}
	}

	void SetupHelpUserList() {
		// When there is no friend, the popup closes without building any entries.
		if (!ServerCache.battleFriendCacheList.isExistFriend) {
			//　フレンドがいない場合はポップアップを閉じる
			Close(false,null);
		} else {
			this.SetupList (ServerCache.battleFriendCacheList.battleFriends.battle_help_users);

			UIGrid grid = m_grid_select_friend.GetComponent<UIGrid>();
			grid.enabled = true;
		}
	}

	void OnDestroy() {
		Destroy (m_friend_info);
		GlobalObject.RequestGC();
	}

	private void SetupList(GameClass.FriendData[] _list) {
		// A null or empty list builds nothing.
		if (_list == null || _list.Length <= 0) {
			return;
		}
		for (int i = 0; i < _list.Length; ++i) {
			GameClass.FriendData data = _list[i];
			GameObject unit = UnityEngine.Object.Instantiate (m_friend_info) as GameObject;
			unit.name = "SelectFriend" + i.ToString();
			unit.transform.SetParent(m_grid_select_friend.transform);
			// SetParent keeps the world position by default, so the local position and scale are
			// reset afterwards.
			unit.transform.localPosition = Vector3.zero;
			unit.transform.localScale = Vector3.one;
			// The clone takes the template's inactive state until it is activated here.
			unit.SetActive (true);

			OKUtility.SetLayerRecursive(unit, gameObject.layer);

			SelectFriend selectFriend = unit.GetComponent<SelectFriend>();
			// An entry without a SelectFriend component stays in the grid but gets no data and no
			// event.
			if (selectFriend == null) {
				continue;
			}

			selectFriend.SetFriendParam (data);
			// The handler is named by a string, so renaming OpenPopupSelectDeck would break this
			// event.
			selectFriend.SetButtonEvent (this, "OpenPopupSelectDeck", selectFriend.gameObject);
		}
	}

	public void OpenPopupSelectDeck(GameObject _select_obj) {
		// Taps are ignored unless this is the active popup.
		if (!PopupListManager.instance.IsActivePopup (this)) {
			return;
		}
		SoundUtil.PlaySE_PositiveButton ();
		SelectFriend selectFriend = _select_obj.GetComponent<SelectFriend> ();
		ServerCache.deckManager.friendData = selectFriend.GetFriendData ();

		// PopupSelectDeck opens from the close-complete event, and only when this popup is still
		// active or no popup is active.
		SetCompleteClosedEvent (new EventDelegate(delegate() {
			if (!PopupListManager.instance.IsActivePopupORNothingActivePopup (this)) {
				return;
			}
			PopupListManager.instance.Open<PopupSelectDeck> (null);
		}));
		Close(false,null);
	}

	public void OnClickClose() {
		if (!PopupListManager.instance.IsActivePopup (this)) {
			return;
		}
		// When neither WorldMapManager nor ClassPowerUpManager exists, only the sound plays and
		// the popup stays open.
		SoundUtil.PlaySE_NegativeButton();
		// ワールドマップとマネージャーのあるクラス強化第二章のみ処理する
		if (WorldMapManager.instance) {
			// クエスト選択画面を開きたいのでイベントを仕込んでから閉じる
			SetCompleteClosedEvent(
				new EventDelegate(delegate() {
					// The quest selection popup reopens with null arguments and _rebootFlag set to
					// true.
					PopupListManager.instance.Open<PopupSelectQuest> (new PopupSelectQuest.RequestData(
						null,
						null,
						_rebootFlag: true
					));
				})
			);
			Close (false, null);
		} else if (ClassPowerUpManager.instance) {
			// クエスト選択画面を開きたいのでイベントを仕込んでから閉じる
			SetCompleteClosedEvent(
				new EventDelegate(delegate() {
					// Evolution quest selection reopens for the weapon currently selected in
					// ClassPowerUpManager, with _auto_find_quests set to true.
					PopupListManager.instance.Open<PopupSelectQuestEvolution> (new PopupSelectQuestEvolution.Params(
						ClassPowerUpManager.instance.selectWeaponData,
						null,
						_auto_find_quests: true
					));
				})
			);
			Close (false, null);
		}
	}

	public override bool OnPushBackButton() {
		if (!IsOpened()) {
			return false;
		}
		
		// The back press is consumed only when this popup is both opened and active.
		if (!PopupListManager.instance.IsActivePopup(this)) {
			return false;
		}
		OnClickClose ();
		return true;
	}
}
