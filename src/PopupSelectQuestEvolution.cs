/*
 * Lists the evolution quests for one weapon and leads into friend selection for the chosen quest.
 * Load reads m_params, so SetData must store them first, either as Params or as plain WeaponParams
 * wrapped with auto-find. Load records the weapon id in ClassPowerUpManager, builds one entry per
 * quest and fills the cleared and total counters. Picking a quest goes through OpenQuestDetail,
 * and OpenPopupSelectFriend writes the battle parameters, then closes and opens friend selection.
 * Closing instead clears the weapon id and reopens the class-up popup if its manager exists.
 */
using UnityEngine;
using GameClass;

/// <summary>
/// 訓練所クエストポップアップ(進化クエスト専用)
/// </summary>
public class PopupSelectQuestEvolution : AbstractPopupSelectQuest {
    /// <summary>
    /// シングルトンインスタンス
    /// </summary>
    private static PopupSelectQuestEvolution m_instance;

    /// <summary>
    /// 選択武器クエスト
    /// </summary>
    private WeaponQuestInfo.WeaponQuest m_select_weapon_quest;

    /// <summary>
    /// Makes OnClickClose act only once per instance; it is never reset.
    /// </summary>
    private bool m_close_flag = false;

	private Params m_params;

    /// <summary>
    /// 自身のインスタンス
    /// </summary>
    public static PopupSelectQuestEvolution instance {
        get {
            return m_instance;
        }
    }
    
    public override void SetData(object _arg) {
		base.SetData(_arg);
		// Params are used as given, WeaponParams are wrapped with automatic quest lookup, and any
		// other type leaves m_params unchanged.
		var p = _arg as Params;
		if (p != null) {
			m_params = p;
		} else {
			var w = _arg as GameClass.WeaponParams;
			if (w != null) {
				m_params = new Params(w);
			}
		}
    }

    /// <summary>
    /// 初期化
    /// </summary>
    protected override void Load() {
        if (m_instance != null) {
            Debug.LogError("シングルトンなのに破棄前に再度インスタンス確保された");
            m_instance = null;
        }
        m_instance = this;

        // 選択クエストの武器ID保存
        if (m_params.WeaponParams != null) {
            // The weapon id is kept globally while the popup is open; OnClickClose sets it back to
            // null.
            ClassPowerUpManager.playQuestUserWeaponId = m_params.WeaponParams.id;
        }
        
        var passed_quest_count = 0;
        // With AutoFindQuests the quests are looked up from the weapon; otherwise the supplied
        // array is used.
        var qs = m_params.AutoFindQuests ? ServerCache.cacheGameData.weaponQuestInfo.FindQuests(m_params.WeaponParams) : m_params.Quests;
        foreach( var quest in qs) {
            CreateQuestList(quest, false);
            if (quest.isCleared) { ++passed_quest_count; }
        }

        m_quest_max.text = qs.Length.ToString();
        m_quest_now.text = passed_quest_count.ToString();

        m_table.Reposition();
        base.Load();
    }

    public override void OnPopupCloseDone() {
        // Both a missing instance and a different one log the same message and leave the reference
        // unchanged.
        if (m_instance == null || m_instance != this) {
            Debug.LogError("シングルトンなのに破棄前に再度インスタンス確保された");
        }
        else {
            m_instance = null;
        }
        base.OnPopupCloseDone();
    }
    
    /// <summary>
    /// 小クエスト情報表示
    /// </summary>
    public void OpenQuestDetail(WeaponQuestInfo.WeaponQuest _weapon_quest) {
        m_select_weapon_quest = _weapon_quest;
        DrawQuestDetail(_weapon_quest);
    }

    /// <summary>
    /// フレンド選択ポップアップ表示
    /// </summary>
    public void OpenPopupSelectFriend() {
        SoundUtil.PlaySE_PositiveButton();
        WorldMapSelectQuest.Change(m_select_weapon_quest, true);

        // The battle type and weapon quest id are set after the selected quest changes and before
        // the popup closes.
        ServerCache.battleDataParams.quest_type = ServerCache.BattleStartData.eType.WEAPON_QUEST;
        ServerCache.battleDataParams.weapon_quest_id = m_select_weapon_quest.weapon_quest_id;

        // Friend selection opens from the close callback, after this popup has finished closing.
        Close(false, new EventDelegate(() => PopupListManager.instance.Open<PopupSelectFriend>()));
    }

    /// <summary>
    /// 「閉じる」ボタンタップ
    /// </summary>
    public void OnClickClose() {
		// A second close tap or back press does nothing, though OnPushBackButton still returns
		// true.
		if (m_close_flag == false) {
			m_close_flag = true;

            SoundUtil.PlaySE_NegativeButton();

            ClassPowerUpManager.playQuestUserWeaponId = null;
            Close(false, new EventDelegate(() => {
				if (ClassPowerUpManager.instance != null) {
					ClassPowerUpManager.instance.OpenClassUpPopup();
				}
			}));
		}
    }

    /// <summary>
    /// バックボタンが押されたことをトリガーに呼ばれる処理
    /// </summary>
    public override bool OnPushBackButton() {
        if(!IsOpened()) {
            return false;
        }

        OnClickClose();
        return true;
    }

	public class Params {
		public GameClass.WeaponParams WeaponParams;
		public WeaponQuestInfo.WeaponQuest[] Quests;
		public bool AutoFindQuests;

        public Params(GameClass.WeaponParams _weapon, WeaponQuestInfo.WeaponQuest[] _quests = null, bool _auto_find_quests = true) {
			WeaponParams = _weapon;
			Quests = _quests;
			AutoFindQuests = _auto_find_quests;
		}
	}
}
