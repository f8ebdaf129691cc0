/*
 * Drives a town facility menu through opening and closing with a five-state machine ticked every
 * Update. Open locks town touch, camera and buttons and enters OPEN, which waits for isEnableOpen,
 * plays the "Open" animation and, once it finishes, moves to OPENED and registers the back-button
 * handler. Close removes that handler, plays "Close" and requests CLOSE, which waits for the clip
 * to end before moving to CLOSED. Entering CLOSED runs the onClosedFunc callback once and restores
 * the town controls. The helpers open info and level-up popups for the assigned building.
 */
using UnityEngine;

public class BaseTownMenu : GMonoBehaviour
{
	protected Transform trans
	{
		get
		{
			return m_cache_trans;
		}
	}

	public TownBuildingBase building
	{
		get
		{
			return m_building;
		}
	}

	public int buildingId
	{
		get
		{
			return m_building == null ? 0 : m_building.buildingId;
		}
	}

	public bool isOpen
	{
		get
		{
			return m_base_state.stateCur == eBaseState.OPEN;
		}
	}

	public bool isOpened
	{
		get
		{
			return m_base_state.stateCur == eBaseState.OPENED;
		}
	}

	public bool isOpening
	{
		get
		{
			return this.isOpen || this.isOpened;
		}
	}

	public bool isClosed
	{
		get
		{
			// IDLE also counts as closed, so a menu that was never opened reads as closed.
			return m_base_state.stateCur == eBaseState.CLOSED || m_base_state.stateCur == eBaseState.IDLE;
		}
	}

	public bool isClosing
	{
		get
		{
			// Reads stateNext rather than stateCur, so this reflects the state Close has
			// requested, not only the one currently running.
			return m_base_state.stateNext == eBaseState.CLOSE || m_base_state.stateNext == eBaseState.CLOSED;
		}
	}

	public OnCloseFunc onClosedFunc
	{
		set
		{
			m_on_closed_func = value;
		}
	}

	protected virtual bool isEnableOpen
	{
		get
		{
			return true;
		}
	}

	private const string ANIME_OPEN = "Open";
	private const string ANIME_CLOSE = "Close";

	private Animator m_animator;

	private StateMachine<eBaseState> m_base_state;
	protected TownBuildingBase m_building;

	/// <summary>
	/// StmOpenEnter resets this to PreAnim, and StmOpen sets it back to End once the menu reaches
	/// OPENED.
	/// </summary>
	private eOpenPhase m_open_phase = eOpenPhase.End;
	private OnCloseFunc m_on_closed_func;

	protected PopupController m_open_popup_ctrl;	// 開いてるポップアップ管理

	private Transform m_cache_trans;

	/// <summary>
	/// Holds the id from BackButtonDispatcher.Add while the menu is OPENED; Close removes the
	/// handler with it and resets it to 0.
	/// </summary>
	private uint m_backbtn_dispatcher_id;

	#region // state
	//================================================================
	// state
	//================================================================
	private enum eBaseState
	{
		IDLE,
		OPEN,
		OPENED,
		CLOSE,
		CLOSED,
	}

	private enum eOpenPhase
	{
		PreAnim,
		Anim,
		End,
	}
	#endregion // state

	#region // func
	//================================================================
	// func
	//================================================================
	public delegate void OnCloseFunc();
	#endregion // func

	protected virtual void Awake()
	{
		m_base_state = new StateMachine<eBaseState>(eBaseState.IDLE);
		m_base_state.Add(eBaseState.IDLE, StmIdle, null, null, null, null);
		m_base_state.Add(eBaseState.OPEN, StmOpen, null, null, StmOpenEnter, null);
		m_base_state.Add(eBaseState.OPENED, StmOpened, null, null, null, null);
		m_base_state.Add(eBaseState.CLOSE, StmClose, null, null, null, null);
		m_base_state.Add(eBaseState.CLOSED, StmClosed, null, null, StmClosedEnter, null);

		m_animator = this.GetComponent<Animator>();
		m_cache_trans = this.transform;
	}

	protected virtual void Update()
	{
		m_base_state.ExecUpdate();
	}

	#region State Methods

	private void StmIdle()
	{

	}

	private void StmOpenEnter()
	{
		m_open_phase = eOpenPhase.PreAnim;
	}

	private void StmOpen()
	{
		switch (m_open_phase)
		{
			case eOpenPhase.PreAnim:
			{
				// While a subclass returns false, the phase stays PreAnim and this check repeats
				// every Update, which holds the menu back until it is ready.
				if(this.isEnableOpen)
				{
					m_open_phase = eOpenPhase.Anim;

					if (m_animator != null)
					{
						m_animator.Play(ANIME_OPEN, 0, 0f);
					}

					// TownQuest menus open without the facility-open sound.
					if( (this is TownQuest) == false )
					SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_FACILITY_OPEN);
				}
			}
				break;

			case eOpenPhase.Anim:
			{
				if (m_animator != null)
				{
					AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);
					// Waits while the layer is still in "Open" with normalizedTime below 1; with
					// no Animator, or once the clip ends or the layer leaves "Open", the menu
					// moves on.
					if (info.IsName(ANIME_OPEN) == true && info.normalizedTime < 1.0f)
					{
						break;
					}
				}

				m_base_state.ChangeState(eBaseState.OPENED, false);

				// The handler is registered only after the open animation, so back presses during
				// it never reach OnPushBackButton.
				m_backbtn_dispatcher_id = BackButtonDispatcher.Add(OnPushBackButton);

				m_open_phase = eOpenPhase.End;
			}
				break;
			case eOpenPhase.End:
			{
				// 何もしない
			}
				break;
		}
	}

	private void StmOpened()
	{

	}

	private void StmClose()
	{
		if (m_animator != null)
		{
			AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);
			// If the layer is not showing "Close" yet, the method returns and tries again next
			// Update; CLOSED is reached only once "Close" reaches normalizedTime 1.
			if (info.IsName(ANIME_CLOSE) == true)
			{
				if (info.normalizedTime < 1.0f)
				{
					return;
				}
			}
			else
			{
				return;
			}
		}

		m_base_state.ChangeState(eBaseState.CLOSED, false);
	}

	private void StmClosedEnter()
	{
		if (m_on_closed_func != null)
		{
			m_on_closed_func();
			// Clearing the callback makes it run only once, so it must be set again before each
			// close.
			m_on_closed_func = null;
		}
		
		TownUtility.canTouch = true;
		TownUtility.canMoveCamera = true;

		TownManager.instance.EnableAreaButton(true);
		TownManager.instance.SetActiveButtonsUI(true);

		// The medal button stays disabled while a tutorial is playing, even though the other
		// controls are restored.
		if (!UITutorialManager.IsPlaying())
		{
			TownManager.instance.SetEnableMedalButton(true);
		}
	}

	private void StmClosed()
	{

	}
	#endregion State Methods

	#region Open

	/// <summary>
	/// メニューを開く
	/// </summary>
	public virtual void Open()
	{
		TownUtility.canTouch = false;
		TownUtility.canMoveCamera = false;

		TownManager.instance.EnableAreaButton(false);
		TownManager.instance.SetActiveButtonsUI(false);
		TownManager.instance.SetEnableMedalButton(false);
		
		// Opening disables the same controls that StmClosedEnter later turns back on.
		m_base_state.ChangeStateImmediate(eBaseState.OPEN);
	}
	#endregion Open

	#region Close

	/// <summary>
	/// メニューを閉じる
	/// </summary>
	public virtual void Close()
	{
		// 戻るボタン登録を削除
		BackButtonDispatcher.Remove(m_backbtn_dispatcher_id);
		m_backbtn_dispatcher_id = 0;

		if (m_animator != null)
		{
			m_animator.Play(ANIME_CLOSE, 0, 0f);
		}

		SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_FACILITY_CLOSE);

		m_base_state.ChangeState(eBaseState.CLOSE, false);

		// Replays the building's touch animation, if the building has one, as the menu closes.
		if(m_building != null)
		{
			TouchBuildingAnimation touchBuildingAnime = m_building.GetComponent<TouchBuildingAnimation>() as TouchBuildingAnimation;
			if (touchBuildingAnime != null)
			{
				touchBuildingAnime.AnimationPlay();
			}
		}

	}

	public virtual void Release()
	{

	}

	#endregion Close

	public virtual void SetBuilding(TownBuildingBase _building)
	{
		m_building = _building;
	}

	protected void LoadCommonUi()
	{
	}

	/// <summary>
	/// 施設情報ポップアップを開く
	/// </summary>
	protected PopupTownBuildingInfo OpenBuildingInfo()
	{
		return _OpenBuildingInfoNormal();
	}

	/// <summary>
	/// 施設情報ポップアップを開く(簡易版)
	/// </summary>
	private PopupTownBuildingInfo _OpenBuildingInfoNormal()
	{
		PopupTownBuildingInfo popup = (PopupTownBuildingInfo)PopupListManager.instance.Open<PopupTownBuildingInfo>();
		if (popup != null)
		{
			popup.buildingId = buildingId;
		}
		return popup;
	}

	/// <summary>
	/// レベルアップポップアップを開く
	/// </summary>
	protected PopupTownBuildingLevelup OpenLevelup(TownUtility.eLevelupType _levelupType)
	{
		PopupTownBuildingLevelup popup = (PopupTownBuildingLevelup)PopupListManager.instance.Open<PopupTownBuildingLevelup>();
		if (popup != null)
		{
			// Falls back to level 1 when no building is assigned.
			int buildingLv = m_building != null? m_building.level : 1;

			popup.SetBuildingParam(this.buildingId, buildingLv, _levelupType);
		}
		return popup;
	}

	/// <summary>
	/// レベルアップ完了ポップアップを開く
	/// </summary>
	protected PopupTownBuildingLevelupComplete OpenLevelupComplete(TownUtility.eLevelupType _levelupType)
	{
		PopupTownBuildingLevelupComplete popup = (PopupTownBuildingLevelupComplete)PopupListManager.instance.Open<PopupTownBuildingLevelupComplete>();
		if (popup != null)
		{
			popup.Init(_levelupType, this.buildingId);
			// The lambda reads m_building when the popup closes, not when it opens, so the
			// building must still be set at that point.
			popup.SetCloseEvent(new EventDelegate(() =>
			{
				TownFieldManager.instance.PlayBuildingEffect(m_building.staticBuilding.id);
			}));
		}

		return popup;
	}


	/// <summary>
	/// 時短したら更新
	/// </summary>
	public virtual void OnTimeCut()
	{
		
	}

	public virtual bool OnPushBackButton()
	{
		// Returns false while the menu is opening or closing, leaving the press unconsumed;
		// returns true once it has started Close.
		if(isOpened == false)
		{
			return false;
		}
		Close();
		return true;
	}
}
