/*
 * Drives the town footer of area buttons and the warehouse material counts. Init labels each area
 * button from static area data, wires its click to TapMoveArea and hides footer buttons for areas
 * lacking static or user data. It also fills the material counts, opens the footer and enters
 * CHECK_AREA. Each Run, called by the owner, marks the area that contains the camera's x position
 * and refreshes the counts. TapTownCaptureCamera toggles capture-camera mode, switching town input
 * and UI and a back-button handler together. The remaining helpers set badges, reveal an added
 * area's button and animate the footer.
 */
using UnityEngine;
using System.Collections.Generic;

public class AreaController : GMonoBehaviour {

    //=============================================================================
    /*!
    *@class  AreaController
    *@brief  条件を満たしているエリアセレクトボタンを
    *        描画し、選んだエリアのカメラ位置に移動する
    *        制御をする
    */
    //=============================================================================
    public enum eState {
        STAND_BY = 0,
        CHECK_AREA,
    }

	private const string PATH_AREA_BUTTON_OBJ = "AreaButton";
    private const string PATH_AREA_FOOTER = "AreaButton/Footer";
    private const string PATH_AREA_BUTTON = "AreaButton/Footer/Area";
    private const string LABEL_AREA_BUTTON_NAME = "Lbl1_Title";
    private const string GO_SELECT = "Select";
    private const string GO_WAREHOUSE_MATERIAL = "TownWareHouse/InLeft/Grid/Item";
    private const string LABEL_WAREHOUSE_MATERIAL_NUM = "Lbl1_Count";

	#region Parameter
	/// <summary>
	/// Built lazily by the stateMachine property, starting in STAND_BY, which does nothing until
	/// Init switches to CHECK_AREA.
	/// </summary>
	private StateMachine<eState> m_sm;
    [SerializeField]
    private GameObject m_go_town_capture_button;
	private GameObject m_gobj_area_button;
    private Transform m_trans_area_footer;
    private Animator m_footer_anim;
    //=========================================================================
    /*!
    *@brief  back構造
    */
    //=========================================================================
    private uint m_back_id = 0;
    #endregion

    #region Getter

    #endregion

    #region public method

    /// <summary>
    /// StateMachine
    /// </summary>
    private StateMachine<eState> stateMachine {
		get {
			if (m_sm == null) {
				m_sm = new StateMachine<eState>(eState.STAND_BY);
				m_sm.Add(eState.STAND_BY, StmStandByUpdate);
                m_sm.Add(eState.CHECK_AREA, StmCheckAreaUpdate);
            }
			return m_sm;
		}
	}
	#endregion
    /// <summary>
    /// TapMoveArea ignores taps while this is false; only PlayFooterAnim sets it.
    /// </summary>
    private bool m_is_footer_open = true;

    #region PublicMethod
    public void Init()
    {
        GlobalObject.Instance.serverTownStaticChache.town_areas.ForEach(area =>
        {
            // "D2" pads the id to two digits, so area 3 gives
            // "AreaButton/Footer/Area03/Lbl1_Title".
            string path = PATH_AREA_BUTTON + area.id.ToString("D2") + "/" + LABEL_AREA_BUTTON_NAME;
            UILabel area_name_label = this.transform.Find(path).gameObject.GetComponent<UILabel>();
            area_name_label.text = area.name;

            // Area 2 starts with its Select marker shown; UpdateSelectButton adjusts markers from
            // the camera position later.
            if (area.id == 2)
            {
                path = PATH_AREA_BUTTON + area.id.ToString("D2") + "/" + GO_SELECT;
                GameObject go_apartment = this.transform.FindChild(path).gameObject;
                go_apartment.SetActive(true);
            }

            path = PATH_AREA_BUTTON + area.id.ToString("D2");
            UIButton btn = this.transform.Find(path).gameObject.GetComponent<UIButton>();
            // All buttons share one handler, and TapMoveArea reads the area id back from the
            // clicked button's name.
            EventDelegate.Add(btn.onClick, new EventDelegate(TapMoveArea));
        });

        Transform tr_footer = this.transform.Find(PATH_AREA_BUTTON_OBJ);
        if(tr_footer != null) {
            m_gobj_area_button = tr_footer.gameObject;
            m_footer_anim = m_gobj_area_button.GetComponent<Animator>();
        }

        m_trans_area_footer = this.transform.Find(PATH_AREA_FOOTER);
        if (m_trans_area_footer != null) {
            foreach (Transform child in m_trans_area_footer) {
                // Characters 4 and 5 of a child name such as "Area03" give "03", which parses to
                // 3. int.Parse throws if a child name does not follow this pattern.
                int area_id = int.Parse(child.name.Substring(4, 2));

                GameClass.TownArea data = TownUtility.GetStaticArea(area_id);
                if (data == null) {
                    child.gameObject.SetActive(false);
                    continue;
                }

                GameClass.UserTownArea utaData = TownUtility.GetUserArea(area_id);
                // A button stays visible only if the area has both static and user data;
                // AddAreaButton can show it later.
                if (utaData == null) {
                    child.gameObject.SetActive(false);
                    continue;
                }
            }
        }

        // 倉庫の素材数
        for(int i = 1; i <= 3; i++) {
            string path = GO_WAREHOUSE_MATERIAL + i.ToString();
            GameObject go_warehouse_material = this.transform.FindChild(path).gameObject;
            //アイテムを数えて入れる
            UILabel material_label = go_warehouse_material.transform.FindChild(LABEL_WAREHOUSE_MATERIAL_NUM).GetComponent<UILabel>();
            material_label.text = "0";
        }

        // 倉庫の素材数
        if (GlobalObject.Instance.serverTownUserChache != null && GlobalObject.Instance.serverTownUserChache.user_town_storage_items != null) {
            GlobalObject.Instance.serverTownUserChache.user_town_storage_items.ForEach(item =>
            {
                if (item.item_production_type == GameClass.eProductionItemType.NONE) {
                    return;
                }

                //sqlだと実装してるっぽいけど今はないのでそのままenumの数値置いてます。
                int material_type = (int)item.item_production_type;
                // The enum value selects the slot; a production type of value 2 writes into
                // "TownWareHouse/InLeft/Grid/Item2".
                string path = GO_WAREHOUSE_MATERIAL + material_type.ToString();
                GameObject go_warehouse_material = this.transform.FindChild(path).gameObject;
                //アイテムを数えて入れる
                UILabel material_label = go_warehouse_material.transform.FindChild(LABEL_WAREHOUSE_MATERIAL_NUM).GetComponent<UILabel>();
                material_label.text = item.item_count.ToString();
            });
        }

        // Opening the footer also sets m_is_footer_open, so area taps work from this point.
        PlayFooterAnim(true);
        stateMachine.ChangeState(eState.CHECK_AREA);
	}
    #endregion

    #region PrivateMethod
    /// <summary>
    /// 状態更新メソッド
    /// 
    /// </summary>
	public void Run()
	{
        // There is no Update here; the owner must call Run each frame for the select markers and
        // counts to refresh.
        stateMachine.ExecUpdate();
	}

    public void SetBadge(int _area_id, bool _enabled)
    {
        // Uses the footer set in Init, so Init must run first. Only the child whose parsed id
        // matches has its Badge toggled.
        foreach (Transform child in m_trans_area_footer)
        {
            int id = int.Parse(child.name.Substring(4, 2));

            if (_area_id != id)
            {
            } else
            {
                child.Find("Badge").gameObject.SetActive(_enabled);
            }
        }
    }
    #endregion

    #region State
    /// <summary>
    /// 待機状態
    /// </summary>
    private void StmStandByUpdate() 
	{
	}

	/// <summary>
	/// エリア確認状態
	/// </summary>
	private void StmCheckAreaUpdate() 
	{
        UpdateSelectButton();
        UpdateWareHouseMaterial();
    }

    /// <summary>
    /// セレクトボタン
    /// </summary>
    private void UpdateSelectButton()
    {
        string path = string.Empty;
        GameObject go = null;
        GameObject go_no_active = null;

        Vector3 camera_pos = TownCamera.instance.GetPos();

        GlobalObject.Instance.serverTownStaticChache.town_areas.ForEach( list =>
        {
            path = PATH_AREA_BUTTON + list.id.ToString("D2") + "/" + GO_SELECT;
            go = this.transform.FindChild(path).gameObject;

            // The area spans position ± width; position 10 with width 5 matches camera x from 5 to
            // 15, both ends included.
            if (camera_pos.x >= (list.position - list.width)
                && camera_pos.x <= (list.position + list.width))
            {
                go.SetActive(true);

                // For each area containing the camera, every other area's marker is hidden by
                // comparing objects. If ranges overlap, the last matching area in the list stays
                // marked. If none matches, markers keep their previous state.
                GlobalObject.Instance.serverTownStaticChache.town_areas.ForEach(no_active =>
                {
                    path = PATH_AREA_BUTTON + no_active.id.ToString("D2") + "/" + GO_SELECT;
                    go_no_active = this.transform.FindChild(path).gameObject;

                    if (go == go_no_active)
                    {
                        return;
                    }

                    go_no_active.SetActive(false);
                });
            }
        });
    }

    /// <summary>
    /// WareHouse Material Number
    /// </summary>
    private void UpdateWareHouseMaterial()
    {
        // This checks serverTownUserChache for null, as Init does.
        if (GlobalObject.Instance.serverTownUserChache == null || GlobalObject.Instance.serverTownUserChache.user_town_storage_items == null)
        {
            return;
        }

        GameObject go_warehouse_material = null;
        UILabel label = null;
        int type = 0;
        string path_name = string.Empty;

        // Only types that have items are rewritten; a slot whose item disappeared keeps its last
        // text, since the "0" reset happens only in Init.
        GlobalObject.Instance.serverTownUserChache.user_town_storage_items.FindAll(item => item.item_production_type != GameClass.eProductionItemType.NONE).ForEach(item =>
        {
            type = (int)item.item_production_type;
            path_name = GO_WAREHOUSE_MATERIAL + type.ToString();
            go_warehouse_material = this.transform.FindChild(path_name).gameObject;
            label = go_warehouse_material.transform.FindChild(LABEL_WAREHOUSE_MATERIAL_NUM).GetComponent<UILabel>();
            label.text = item.item_count.ToString();
        });
    }
    public void TapMoveArea()
    {
        if(m_is_footer_open == false) {
            return;
        }

        int path_length = UIButton.current.name.Length;
        //ボタン押して移動する
        int area_id = int.Parse(UIButton.current.name.Substring(path_length - 2, 2));
        GameClass.TownArea area_data = GlobalObject.Instance.serverTownStaticChache.town_areas.Find(ta => ta.id == area_id);
        if (area_data != null)
        {
            TownCamera.instance.SetCameraPos(area_data.position);
        }

        SoundUtil.PlaySE_PositiveButton();
    }
    #endregion

    /// <summary>
    /// タウンの撮影カメラを表示するかどうかのボタン
    /// </summary>
    public void TapTownCaptureCamera() {
        if (GlobalObject.Instance.serverTownUserChache == null) {
            return;
        }

        if (m_go_town_capture_button == null) {
            return;
        }

        if (!m_go_town_capture_button.activeSelf) {
            // The capture object's position is reset just before it is shown.
            m_go_town_capture_button.GetComponent<TownCaptureCamera>().ResetPosition();
        }

        // Every following line reads the new activeSelf. Turning capture mode on enables
        // multi-touch, turns off town touch, camera movement, area buttons, UI menu, indicator
        // attach and tap effect, and swaps CameraButton for CameraCancel.
        m_go_town_capture_button.SetActive(!m_go_town_capture_button.activeSelf);
        Input.multiTouchEnabled = m_go_town_capture_button.activeSelf;

        TownUtility.canTouch = !m_go_town_capture_button.activeSelf;
		TownUtility.canMoveCamera = !m_go_town_capture_button.activeSelf;

		TownManager.instance.EnableAreaButton(!m_go_town_capture_button.activeSelf);
		TownManager.instance.EnableUIMenu(!m_go_town_capture_button.activeSelf);
		TownManager.instance.SetActivateIndicatorAttach(!m_go_town_capture_button.activeSelf);

        if (TownManager.instance.buttonsObj != null) {
            Transform buttons_obj = TownManager.instance.buttonsObj.transform;
            buttons_obj.FindChild("LeftButton/CameraButton").gameObject.SetActive(!m_go_town_capture_button.activeSelf);
            buttons_obj.FindChild("LeftButton/CameraCancel").gameObject.SetActive(m_go_town_capture_button.activeSelf);
        }

        GlobalObject.Instance.SetTapEffect(!m_go_town_capture_button.activeSelf);
        UITutorialManager.Setup(Tutorial.eFlags.TOWN_CAMERA, 0);


        // The back-button handler is added when capture mode turns on and removed when it turns
        // off, so it is registered only while the mode is active.
        if (m_go_town_capture_button.activeSelf) {
            m_back_id = BackButtonDispatcher.Add(_BackTownCaptureCamera);
        }
        else {
            BackButtonDispatcher.Remove(m_back_id);
            m_back_id = 0;
        }
    }

    /// <summary>
    /// 端末のBackボタンが押された
    /// </summary>
    private bool _BackTownCaptureCamera() {
        // Returns true whether or not it toggled, and it only toggles while capture mode is
        // active.
        if (m_go_town_capture_button.activeSelf) {
            TapTownCaptureCamera();
        }
        return true;
    }

    public void AddAreaButton(int _area_id)
    {
        foreach (Transform child in m_trans_area_footer)
        {
            int id = int.Parse(child.name.Substring(4, 2));

            // Shows the first footer child whose parsed id matches and stops; other children are
            // left unchanged.
            if (_area_id == id)
            {
                child.gameObject.SetActive(true);
                break;
            }
        }
    }

    public void PlayFooterAnim(bool _enable)
    {
        m_is_footer_open = _enable;

        if (m_footer_anim != null) {
            // true plays "FooterOpen" from its start and false plays "FooterClose", while the tap
            // flag is updated even without an Animator.
            string anim_name = "FooterOpen";
            if(_enable == false) {
                anim_name = "FooterClose";
            }
            m_footer_anim.Play(anim_name, 0, 0.0f);
        }
    }

    public void ActivateFooterButton(bool _activate)
    {
        if (m_gobj_area_button != null) {
            // This hides or shows the whole "AreaButton" object, separate from the open and close
            // animation.
            m_gobj_area_button.SetActive(_activate);
        }
    }
}
