/*
 * Rank-up popup for the town: SetData must supply the previous level as an int before Load, which
 * reads the new level from the cached server user data. Load chooses one of three layout parents
 * by how many contents the new level releases, and InitButton fills that parent's close button,
 * level labels and content list. Closing records the CLOSE state, opens a message when the maximum
 * rank is reached, and then either reboots the scene when an area was released or refreshes the
 * town's buildings and unit actions in place.
 */
using UnityEngine;
using GameClass;


public class PopupTownRankUp : PopupController
{
	/// <summary>
	/// Exposed through townRankUpState; it becomes CLOSE when TapClose runs and nothing here sets
	/// it back to OPEN.
	/// </summary>
	public enum eTownRankUp
	{
		OPEN,		// 起動中
		CLOSE,		// ポップアップを閉じたとき
	}

	public const string PREFAB_PATH = "Popup/PopupTownRankUp";
	private const string BUTTON_CLOSE = "CloseButton";

	private const string PATH_RANK_LEVEL_CURRENT = "Rank/Lbl1_Current";
	private const string PATH_RANK_LEVEL_UP = "Rank/Lbl1_Up";
	private const string PATH_RANK_CONTENT = "Content";

	[SerializeField] private GameObject m_go_parent_zero;
	[SerializeField] private GameObject m_go_parent_two;
	[SerializeField] private GameObject m_go_parent_three;
	[SerializeField] private GameObject m_content_item;
	[SerializeField] private GameObject m_content_area;

	private GameObject m_active_parent				= null;
	private UIGrid m_content_grid					= null;
	private bool m_is_area_release					= false;
	private int m_befor_level						= 0;
	private int m_after_level						= 0;
	private eTownRankUp m_town_rank_up_state		= eTownRankUp.OPEN;
	public eTownRankUp townRankUpState	{	get { return m_town_rank_up_state;	} }

	public override void SetData(object _before_level)
	{
		base.SetData(_before_level);

		// The argument must be a boxed int; any other value makes this unboxing cast throw.
		m_befor_level = (int)_before_level;
	}


	//================================================================================
	// POPUP
	//================================================================================

	protected override void Load()
	{
		base.Load();

		m_is_area_release = false;

		// ユーザーの現在の輝巌Lv
		m_after_level = GlobalObject.Instance.serverTownUserChache.user_town.level;

		TownUtility.NewReleaseContentsInfo info = new TownUtility.NewReleaseContentsInfo(m_after_level);
		// All three parents are hidden first so only the chosen one stays active; for example
		// totalCount 0 shows the zero layout, 2 the two layout, 3 or more the three layout.
		Common.GoSetActive(m_go_parent_zero, false);
		Common.GoSetActive(m_go_parent_two, false);
		Common.GoSetActive(m_go_parent_three, false);

		int _count = info.totalCount;
		if (_count == 0) {
			Common.GoSetActive(m_go_parent_zero, true);
			m_active_parent = m_go_parent_zero;
		} else if (_count <= 2) {
			Common.GoSetActive(m_go_parent_two, true);
			m_active_parent = m_go_parent_two;
		} else {
			Common.GoSetActive(m_go_parent_three, true);
			m_active_parent = m_go_parent_three;
		}

		InitButton(info);
	}

	protected override bool IsFinishLoad()
	{
		if (!base.IsFinishLoad())
			return false;
	
		return true;
	}

	public override void OnPopupOpenBegin()
	{
		SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_LEVELUP);

		base.OnPopupOpenBegin();
	}

	//================================================================================
	// INIT
	//================================================================================
	private void InitButton(TownUtility.NewReleaseContentsInfo info)
	{
		if (info == null)
			return;

		// ボタン初期化
		UIButton _btn = Common.ComponentFindChild<UIButton>(m_active_parent, BUTTON_CLOSE);
		if (_btn != null)
		{
			// TapClose is bound by method name through EventDelegate, so renaming that method
			// breaks the close button.
			EventDelegate.Add(_btn.onClick, new EventDelegate(this, "TapClose"));
		}

		// ランクLv
		UILabel _level = Common.ComponentFindChild<UILabel>(m_active_parent, PATH_RANK_LEVEL_CURRENT);
		if (_level != null)
		{
			_level.text = m_befor_level.ToString();
		}
		
		// ランクLv UP
		_level = Common.ComponentFindChild<UILabel>(m_active_parent, PATH_RANK_LEVEL_UP);
		if (_level != null)
		{
			_level.text = m_after_level.ToString();
		}
		
		//解除項目数が0なら終了
		if (info.totalCount <= 0)
			return;

		// 解放エリアがあるか
		m_is_area_release = info.isNewAreaRelease;

		// 解放リスト初期化
		m_content_grid = Common.ComponentFindChild<UIGrid>(m_active_parent, PATH_RANK_CONTENT);
		if (m_content_grid == null)
		{
			return;
		}

		info.SetContentsUI(m_content_grid, null, m_content_item, m_content_area);
	}


	//================================================================================
	// BUTTON EVENT
	//================================================================================

	private void TapClose()
	{
		SoundUtil.PlaySE_PositiveButton();

		// Set before Close so a back press during closing is refused by OnPushBackButton.
		m_town_rank_up_state = eTownRankUp.CLOSE;

		Close();

		// ランク最大になったらメッセージウィンドウ
		bool _rank_max = TownUtility.IsTownRankMax(m_after_level);
		// The max-rank check uses the new level, so the message opens right after this popup
		// closes.
		if (_rank_max)
		{
			s_window_text.Record _text = StaticTextLoader.GetWindowText("TownRankMax");
			PopupCommonWindow.CommonWindowParam _param = new PopupCommonWindow.CommonWindowParam
			(
				PopupCommonWindow.eButtonType.OK_ONLY,	//プレハブ
				_text.title,			//タイトル
				_text.contents			//テキスト
			);
			
			PopupListManager.instance.Open<PopupCommonWindow>( _param );
		}


		// エリア解放の場合は再読み込み
		if (m_is_area_release)
		{
			// An area release reloads through the scene root's boot loading and stops all sound
			// instead of refreshing the town in place.
			SceneRoot root = GameObject.FindGameObjectWithTag("SceneRoot").GetComponent<SceneRoot>();
			if (root != null)
			{
				root.LoadingOnlyBoot();
				SoundUtil.StopAll(1f);
			}
		}
		else
		{
			// Without an area release the town is updated in this order: buildings, then unit
			// actions, then the check for added actions.
			TownFieldManager.instance.UpdateBuildings();

			TownUnitManager.instance.UpdateUnitActions();

			TownFieldManager.instance.CheckAddAction();
		}
	}

	public override bool OnPushBackButton()
	{
		if (!IsOpened()) return false;

		// 閉じる処理中は反応しない
		if (m_town_rank_up_state == eTownRankUp.CLOSE)
			return false;

		TapClose();

		return true;
	}
}
