/*
 * Shows the town's next level, the experience still needed, a progress gauge and what the next
 * level unlocks. IsFinishLoad builds the unlock info for the current level plus one. It then picks
 * one of three layout roots by how many contents unlock, registers the root's children by key in
 * m_ui_objects, and fills them in. The close button and the back button both go through TapClose,
 * which closes the popup only once.
 */
using GameClass;
using UnityEngine;

public class PopupTownLevelInfo : PopupController {
  #region 定数
  public const string PREFAB_PATH = "Popup/PopupTownLevelInfo";

  // パス.
  private const string PATH_GAMEOBJECT_ZERO               = "TransformObject/Zero"				;
  private const string PATH_GAMEOBJECT_UNDER2             = "TransformObject/Under2"			;
  private const string PATH_GAMEOBJECT_OVER3              = "TransformObject/Over3"				;
  private const string PATH_BUTTON_CLOSE                  = "CloseButton"					;
  private const string PATH_LABEL_LEVEL_COUNT             = "ExpCount/Level/Lbl1_Count"			;
  private const string PATH_LABEL_LEVEL_REMAIN            = "ExpCount/Exp/Lbl1_Count"			;
  private const string PATH_SPRITE_LEVEL_GAUGE            = "ExpCount/Exp/Gauge/Fore"			;
  private const string PATH_GRID_CONTENT                  = "Content"            ;
  private const string PATH_GAMEOBJECT_TEXT_CONTENT       = "Content/TextContent"            ;
  private const string PATH_GAMEOBJECT_ITEM_CONTENT       = "Content/ItemContent"            ;
  private const string PATH_GAMEOBJECT_AREA_CONTENT       = "Content/AreaContent"            ;
  #endregion 定数
  /// <summary>
  /// 所持オブジェクト UI構造体.
  /// </summary>
  private readonly TownUtility.UiObjectInfo[] UI_OBJECT_INFO = new TownUtility.UiObjectInfo[] {
    new TownUtility.UiObjectInfo( "btnClose", typeof( UIButton ), PATH_BUTTON_CLOSE ),
    new TownUtility.UiObjectInfo( "lblLvCnt", typeof( UILabel ), PATH_LABEL_LEVEL_COUNT ),
    new TownUtility.UiObjectInfo( "lblLvRmn", typeof( UILabel ), PATH_LABEL_LEVEL_REMAIN ),
    new TownUtility.UiObjectInfo( "sprLvGauge", typeof( UISprite ), PATH_SPRITE_LEVEL_GAUGE ),
    new TownUtility.UiObjectInfo( "grdContent", typeof( UIGrid ), PATH_GRID_CONTENT ),

  };
	private TownUtility.UiObjectContainer m_ui_objects = new TownUtility.UiObjectContainer();

	#region enum
	public enum eBuildingInfo {
		OPEN,
		CLOSE
	};
	#endregion

	#region 変数
  /// <summary>
  /// OPEN until TapClose runs, then CLOSE for the rest of the popup's life.
  /// </summary>
  private eBuildingInfo m_builidng_info_state = eBuildingInfo.OPEN;

  private Transform m_root_trans = null;
  private Transform m_text_contents_trans = null;
  private Transform m_item_contents_trans = null;
  private Transform m_area_contents_trans = null;
	#endregion 変数

	#region プロパティ
	public eBuildingInfo buildingInfoState {
		get {
			return m_builidng_info_state;
		}
	}
	#endregion

  protected override void Load() {
    m_builidng_info_state = eBuildingInfo.OPEN;

    base.Load();
  }

  protected override bool IsFinishLoad() {
    base.IsFinishLoad();

    var userTownCache = GlobalObject.Instance.serverTownUserChache;

    // Unlock info is always built for the level after the current one.
    int id = userTownCache.user_town.level + 1;
    var levelUpInfo = new TownUtility.NewReleaseContentsInfo(id, true);

    SetupUi(levelUpInfo);
    SetupUiParam(levelUpInfo);

    return true;
  }

  private void OnDestory() {
    m_ui_objects.Release();
  }

  /// <summary>
  /// セットアップ
  /// </summary>
  private void SetupUi(TownUtility.NewReleaseContentsInfo info) {

    // Example: 0 contents uses Zero, 1 or 2 uses Under2, and 3 or more uses Over3.
    int count = info.totalCount;
    string objectPath = PATH_GAMEOBJECT_OVER3;
    if (count == 0) {
      objectPath = PATH_GAMEOBJECT_ZERO;
    } else if (count <= 2) {
      objectPath = PATH_GAMEOBJECT_UNDER2;
    }

    var mainTrans = this.transform;
    m_root_trans = mainTrans.FindChild(objectPath);

    // Without the root, UI registration and content lookups are skipped.
    if (m_root_trans == null) {
      Debug.LogWarning("not found rootTrans >> " + objectPath);
      return;
    }

    m_root_trans.gameObject.SetActive(true);

    // Uiオブジェクト情報登録
    m_ui_objects.Setup(m_root_trans, UI_OBJECT_INFO);

    // Content templates are only looked up when something unlocks, which matches the totalCount
    // guard in SetupUiParam.
    if (count > 0) {
      m_text_contents_trans = m_root_trans.FindChild(PATH_GAMEOBJECT_TEXT_CONTENT);
      m_item_contents_trans = m_root_trans.FindChild(PATH_GAMEOBJECT_ITEM_CONTENT);
      m_area_contents_trans = m_root_trans.FindChild(PATH_GAMEOBJECT_AREA_CONTENT);

    }
  }

  /// <summary>
  /// UiParamセットアップ.
  /// </summary>
  private void SetupUiParam(TownUtility.NewReleaseContentsInfo info) {
    {
      var button = m_ui_objects.GetObject<UIButton>("btnClose");
      if (button != null) {
        // Binds by method name, so renaming TapClose breaks the close button.
        EventDelegate.Add(button.onClick, new EventDelegate(this, "TapClose"));
      }
    }

    {
      var label = m_ui_objects.GetObject<UILabel>("lblLvCnt");
      if (label != null) {
        int nowLevel = GlobalObject.Instance.serverTownUserChache.user_town.level;
        // Shows the next level only when parameters exist for it. Example: at level 9 with level
        // 10 defined, it shows 10; otherwise it shows the current level.
        if (TownUtility.GetTownParam(nowLevel + 1) != null) {
          nowLevel++;
        }

        label.text = nowLevel.ToString();
      }
    }

    {
      var label = m_ui_objects.GetObject<UILabel>("lblLvRmn");
      if (label != null) {
        var count = TownUtility.GetTownLevelNextExp();
        label.text = count.ToString();
      }
    }

    {
      var sprite = m_ui_objects.GetObject<UISprite>("sprLvGauge");
      if (sprite != null) {
        var rate = TownUtility.GetTownLevelNextExpRate();
        sprite.fillAmount = rate;
      }
    }

    if (info != null
    &&  info.totalCount > 0) {
      // Passes the three templates to the unlock info, which fills the grid.
      info.SetContentsUI(m_ui_objects.GetObject<UIGrid>("grdContent"), m_text_contents_trans.gameObject, m_item_contents_trans.gameObject, m_area_contents_trans.gameObject);
    }
  }

  /// <summary>
  /// 閉じるボタン.
  /// </summary>
  private void TapClose() {
    // Only the first call closes; later calls return.
    if (m_builidng_info_state != eBuildingInfo.OPEN) {
      return;
    }
    m_builidng_info_state = eBuildingInfo.CLOSE;

    SoundUtil.PlaySE_NegativeButton();

    Close(false);
  }

  public override bool OnPushBackButton()
  {
    if ( !IsOpened() ) {
      return false;
    }

    // Returns false once closing has begun, so the back press is left unhandled.
    if ( m_builidng_info_state != eBuildingInfo.OPEN ) {
      return false;
    }

    TapClose();
    return true;
  }
}
