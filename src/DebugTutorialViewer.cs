/*
 * Debug overlay that writes the name, current page and last page of the running tutorial into
 * three labels every frame. The UI tutorial state from UITutorialManager is shown first and is
 * overwritten whenever a battle tutorial controller is active. Visibility is switched through the
 * static isEnable property, which acts on the GameObject registered by Init. Init must therefore
 * run before isEnable is set, or the setter dereferences a null reference.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugTutorialViewer : MonoBehaviour
{
	#region Member variables
	#region enum declaration

	#endregion
	#region enum member variables

	#endregion
	#region Coroutine parameters

	#endregion
	#region Component parameters
	[SerializeField]
	private UILabel m_current_tutorial_name;
	[SerializeField]
	private UILabel m_current_tutorial_page;
	[SerializeField]
	private UILabel m_current_tutorial_last_page;
	#endregion
	#region Component and Source(prefab etc) variables
	/// <summary>
	/// Maps tutorial flags to display names; a flag missing from the map shows the fallback text
	/// from GetCurrentTutorialName.
	/// </summary>
	public static readonly Dictionary<Tutorial.eFlags, string> TUTORIAL_NAME_TABLE = new Dictionary<Tutorial.eFlags, string>()
	{
		{ Tutorial.eFlags.NONE,				"チュートリアルなし" },
		{ Tutorial.eFlags.OPENING,			"オープニング" },
		{ Tutorial.eFlags.BATTLE_DESC1,		"バトル説明" },
		{ Tutorial.eFlags.GACHA,			"ガチャ" },
		{ Tutorial.eFlags.EDIT_DECK,		"デッキ編成" },
		{ Tutorial.eFlags.TUTORIAL_CLEAR,	"チュートリアルオールクリア" },
		{ Tutorial.eFlags.CAPSULE,			"カプセルについて" },
		{ Tutorial.eFlags.CLASS_POWERUP,	"クラスの強化" },
		{ Tutorial.eFlags.OPEN_CANNON_QUEST,"ディバイチャレンジ発生" },
		{ Tutorial.eFlags.LEGEND_POWERUP,	"レジェンズの強化" },
		{ Tutorial.eFlags.BATTLE_CHANGE_AIR,"エア変換" },
		{ Tutorial.eFlags.CANNON_CIRCLE,	"大砲船の魔法陣説明" },
		{ Tutorial.eFlags.GUARD_RANK,		"ガードランク説明" },
		{ Tutorial.eFlags.AIR_SOUCE,		"エアソース、バトルミッションの説明" },
		{ Tutorial.eFlags.OPEN_TOWN,		"城下町発生" },
		{ Tutorial.eFlags.OPEN_WEEK_QUEST,	"曜日ダンジョンチュートリアル" },
		{ Tutorial.eFlags.OPEN_COIN_QUEST,	"コインダンジョンチュートリアル" },
		{ Tutorial.eFlags.OPEN_EVENT_QUEST,	"イベントクエストチュートリアル" },
		{ Tutorial.eFlags.OPEN_LOCK_QUEST,	"ロックダンジョンチュートリアル" },
		{ Tutorial.eFlags.OPEN_QUEST_COUNTER,"クエストカウンターチュートリアル" },
		{ Tutorial.eFlags.OPEN_HARD_MODE,	"ハードモード説明チュートリアル" },
		{ Tutorial.eFlags.TOWN_DESC1,		"箱庭説明1" },
		{ Tutorial.eFlags.TOWN_DESC2,		"箱庭説明2" },
		{ Tutorial.eFlags.TOWN_DESC3,		"箱庭説明3" },
		{ Tutorial.eFlags.TOWN_DESC4,		"箱庭説明4" },
		{ Tutorial.eFlags.TOWN_DESC5,		"箱庭説明5" },
		{ Tutorial.eFlags.TOWN_MATERIALSHOP,"マテリアルショップの説明" },
		{ Tutorial.eFlags.TOWN_RESTAURANT,	"レストランの説明" },
		{ Tutorial.eFlags.TOWN_GOODS,		"特産品の説明" },
		{ Tutorial.eFlags.TOWN_WORKSHOP,	"からくり工房の説明" },
		{ Tutorial.eFlags.TOWN_FORTUNE,		"占い師の説明" },
		{ Tutorial.eFlags.TOWN_CAMERA,		"カメラの説明" },
		{ Tutorial.eFlags.QUEST_COUNTER_DESC,	"クエストカウンター詳細チュートリアル" },
	};
	#endregion
	#endregion // Member variables

	#region static variables
	/// <summary>
	/// Static, so the flag and the registered GameObject are shared by every instance, and the last
	/// Init call wins.
	/// </summary>
	private static bool is_enable = false;
	private static GameObject m_instance;
	#endregion

	#region property accessor

	public static bool isEnable
	{
		get { return is_enable; }
		set
		{
			is_enable = value;
			// Deactivating the GameObject also stops this component's Update, so the labels stop
			// refreshing while the overlay is hidden.
			m_instance.SetActive(is_enable);
		}
	}
	#endregion

	// Use this for initialization
	public void Init ()
	{
		m_instance = this.gameObject;
	}

	// Update is called once per frame
	void Update ()
	{
		// Skips the frame when the name or page label is unassigned.
		if(m_current_tutorial_name == null || m_current_tutorial_page == null)
			return;

		UpdateLabel();
	}

	private void UpdateLabel()
	{
		m_current_tutorial_name.text = GetCurrentTutorialName(UITutorialManager.currentTutorialFlag);
		// Pages show a dash while no UI tutorial is playing, so activeTutorialController is only
		// read when IsPlaying is true.
		m_current_tutorial_page.text = !UITutorialManager.IsPlaying() ? "-" : UITutorialManager.activeTutorialController.GetCurrentPage().ToString();
		m_current_tutorial_last_page.text = !UITutorialManager.IsPlaying() ? "-" : UITutorialManager.activeTutorialController.GetLastPage().ToString();
		
		// A battle tutorial takes priority: its controller overwrites all three labels, and the
		// name becomes a fixed battle title.
		if(BattleTutorialManager.activeTutorialController != null)
		{
			m_current_tutorial_name.text = "バトル";
			m_current_tutorial_page.text = BattleTutorialManager.activeTutorialController.GetCurrentPage().ToString();
			m_current_tutorial_last_page.text = BattleTutorialManager.activeTutorialController.GetLastPage().ToString();
		}
	}

	private string GetCurrentTutorialName(Tutorial.eFlags _flag)
	{
		if(TUTORIAL_NAME_TABLE.ContainsKey(_flag) == false)
		{
			return "NOT FOUND TUTORIAL NAME";
		}

		return TUTORIAL_NAME_TABLE[_flag];
	}
}
