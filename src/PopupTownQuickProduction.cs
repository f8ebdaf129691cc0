/*
 * Offers to shorten a building's remaining production time by spending jewels, then performs it
 * through a TownTimeCut server request. The caller sets the building, the parent menu, the
 * remaining time and the shown cost. Pressing the quick button checks the cost against the cached
 * jewels and either opens the not-enough popup or starts the request, moving from STANDBY to
 * TIME_CRUNCH_WAIT. Update drives the connection every frame. On success it overwrites local
 * time-cut data, closes the popup, enters TIME_CRUNCH_END, notifies the parent menu and releases
 * the controller.
 */
using UnityEngine;

public class PopupTownQuickProduction : PopupController
{
  /// <summary>
  /// STANDBY accepts presses, TIME_CRUNCH_WAIT means a request is running, and TIME_CRUNCH_END is
  /// final since nothing here leaves it.
  /// </summary>
  private enum ePhase
  {
    STANDBY = 0,
    TIME_CRUNCH_WAIT,
    TIME_CRUNCH_END
  }

  // フィールド
  /////////////////////////////////////////////////////////
  [SerializeField]
  private UILabel m_time_left             = null;
  [SerializeField]
  private UILabel m_possession_funditem   = null;
  [SerializeField]
  private UILabel m_use_funditem          = null;

  private ePhase m_phase                    = ePhase.STANDBY;

  /// <summary>
  /// Truncated from SetTimeLeft; zero makes the quick button do nothing.
  /// </summary>
  private int     m_remain_time             = 0;

  private int     m_cache_jewel_num         = 0;

  private TownBuildingBase m_building       = null;

  private BaseTownMenu    m_parent_town_menu  = null;

  private ServerConnectController m_connect_ctrl = null;
  /////////////////////////////////////////////////////////
  // プロパティ
  /////////////////////////////////////////////////////////
  private int buildingId { get { return (m_building != null)?m_building.buildingId:0; } }

  public bool isTimeCrunchEnd
  {
    get { return m_phase == ePhase.TIME_CRUNCH_END; }
  }
  /////////////////////////////////////////////////////////
  // デフォルトのメソッド
  /////////////////////////////////////////////////////////
  /**
   * ロード中 .
   */
  protected override void Load()
  {
    base.Load();
    m_phase = ePhase.STANDBY;
  }

  /**
   * ロード終了.
   */
  protected override bool IsFinishLoad()
  {
    base.IsFinishLoad();

    m_cache_jewel_num = ServerCache.cacheUserData.jewel;

    if(m_possession_funditem != null)
    {
      m_possession_funditem.text = m_cache_jewel_num.ToString();
    }

    if(m_time_left != null)
    {
      // Placeholders until the caller supplies time and cost through SetTimeLeft and
      // SetFundItemValue.
      m_time_left.text = "0:00:00";
    }

    if(m_use_funditem != null)
    {
      m_use_funditem.text = "0";
    }

    return true;
  }

  /**
   * 更新 .
   */
  public override void Update()
  {
    base.Update();

    // Runs in every phase, so the held count follows jewel changes even while the request is
    // pending.
    if(m_cache_jewel_num != ServerCache.cacheUserData.jewel)
    {
      m_cache_jewel_num = ServerCache.cacheUserData.jewel;
      if(m_possession_funditem != null)
      {
        m_possession_funditem.text = m_cache_jewel_num.ToString();
      }
    }

    switch (m_phase)
    {
      case ePhase.TIME_CRUNCH_WAIT:

        // The popup drives the connection itself; m_connect_ctrl is set only once
        // _StartConnectTimeCut has run.
        m_connect_ctrl.Update();

        if (m_connect_ctrl.isBusy)
        {
          break;
        }

        // While unsuccessful the phase stays TIME_CRUNCH_WAIT; the okFunc set in
        // _StartConnectTimeCut returns it to STANDBY.
        if (m_connect_ctrl.isEndSuccess)
        {
          // Local time-cut data is overwritten before the parent's OnTimeCut runs, and the phase
          // is set to END so later frames do nothing.
          TownUtility.OverWriteTimeCutData(m_building.buildingId);
          Close();
          m_phase = ePhase.TIME_CRUNCH_END;

          // 親メニューの時短後のコールバック
          if(m_parent_town_menu != null)
          { 
            m_parent_town_menu.OnTimeCut();
          }


          ServerConnectControllerUtil.ReleaseSafe(m_connect_ctrl);
        }
        break;
      case ePhase.TIME_CRUNCH_END:
        break;
    }
  }
  /////////////////////////////////////////////////////////

  /**
   * タウン施設をセット.
   */
  public void SetTownBuilding(TownBuildingBase _building)
  {
    m_building = _building;
  }

  /**
   * 親メニューの情報をセット.
   */
  public void SetParentMenu(BaseTownMenu _menu)
  {
    m_parent_town_menu = _menu;
  }

  /**
   * 残り時間のセット.
   */
  public void SetTimeLeft(float _time_left)
  {
    // The cast drops the fraction, so 59.9 becomes 59; this value, not the shown cost, drives the
    // press check.
    m_remain_time = (int)_time_left;
    if(m_time_left != null)
    {
      m_time_left.text = TownUtility.ConvTimeString(m_remain_time);
    }
  }
  /**
   * オーブ使用数のセット.
   */
  public void SetFundItemValue(float _time_left)
  {
    if(m_use_funditem != null)
    {
      int _cost = 0;
      // Zero or negative time shows a cost of 0 without asking GetTownTimeCrunchFundItem.
      if(_time_left > 0.0f)
      {
        _cost = TownUtility.GetTownTimeCrunchFundItem(buildingId, _time_left);
      }

      m_use_funditem.text = _cost.ToString();
    }
  }

  /**
   * 時短するボタンを押した時のメソッド.
   */
  public void OnPressQuickProduction()
  {
    if (!IsOpened())
      return;
    if (m_phase != ePhase.STANDBY)
      return;

    if(m_remain_time == 0)
    {
      return;
    }

    int _fund_item_value = TownUtility.GetTownTimeCrunchFundItem(buildingId, m_remain_time);
    // The cost is recomputed from m_remain_time against the live jewel total. For example, a cost
    // of 10 with 8 jewels opens the not-enough popup and stays in STANDBY.
    if(_fund_item_value > ServerCache.cacheUserData.jewel)
    {
      SoundUtil.PlaySE_PositiveButton();
      TownManager.instance.OpenNotEnoughPopup();
    }
    else
    {
      SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_TIME_CUT);
      _StartConnectTimeCut ();

      // Set after the request is created, so Update starts driving it from the next frame.
      m_phase = ePhase.TIME_CRUNCH_WAIT;
    }
  }

  /////////////////////////////////////////////////////////
  // ボタンのイベントメソッド
  /////////////////////////////////////////////////////////	


  /**
   * 時短開始処理.
   */
  void _StartConnectTimeCut()
  {
    m_connect_ctrl = ServerManagerSingleton<ServerManager.TownTimeCut>.instance.Request (GlobalObject.Instance.user_guid, buildingId);
    m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.RETRY;
    // With RETRY error buttons, ok puts the popup back in STANDBY for another press, while retry
    // issues a new request and the phase stays TIME_CRUNCH_WAIT.
    m_connect_ctrl.okFunc = () =>
    {
      m_phase = ePhase.STANDBY;
    };
    m_connect_ctrl.retryFunc = () =>
    {
      _StartConnectTimeCut ();
    };
  }

  /**
   * ポップアップを閉じる処理.
   */
  public void OnPressNo()
  {
    if (!IsOpened())
      return;
    // Closing is refused while a request is in flight.
    if (m_phase != ePhase.STANDBY)
      return;

    SoundUtil.PlaySE_NegativeButton();

    Close();
  }
  /////////////////////////////////////////////////////////
}
