/*
 * One expandable help entry. SetParam fills its title and text, shows the top, center or bottom
 * frame with the matching button sprite, and anchors the entry to the transform it is given. Open
 * and Close swap the open and close markers and start a scale animation, which Update advances
 * each frame on the background's Y scale only. A press is first forwarded to the owning
 * PopupWordContent, which decides what opens or closes. This item then plays the sound that
 * matches its resulting state.
 */
using UnityEngine;

public class OtherHelpContentItem : GMonoBehaviour
{
    /// <summary>
    /// This is the change in Y scale per frame, so a full open or close takes about five frames (0
    /// to 1 in steps of 0.2).
    /// </summary>
    private const float ADD_SCALE = 0.2f; // 演出速度

    /////////////////////////////////////////////////////////////
    // シリアライズ変数
    [SerializeField]
    private UISprite m_set_anchor;	// 移動先保存先
    [SerializeField]
    private UISprite m_back;
    [SerializeField]
    private UISprite m_mask;
    [SerializeField]
    private GameObject m_open;
    [SerializeField]
    private GameObject m_close;
    [SerializeField]
    private UILabel m_text;

    [SerializeField]
    private GameObject m_item_type_top;
    [SerializeField]
    private GameObject m_item_type_center;
    [SerializeField]
    private GameObject m_item_type_bottom;

    // ボタンスプライト変更ようの変数
    [SerializeField]
    private UIButton m_button;
    [SerializeField]
    private UISprite m_item_type_top_sprite;
    [SerializeField]
    private UISprite m_item_type_center_sprite;
    [SerializeField]
    private UISprite m_item_type_bottom_sprite;
    /////////////////////////////////////////////////////////////

    private float m_scale;	// 背景のサイズ
    private float m_add_scale;	// 背景のサイズを変える値
    /// <summary>
    /// True while the scale animation runs; exposed as isMoving.
    /// </summary>
    private bool m_change_scale_flag;

	private PopupWordContent m_parent;

    private bool m_is_open;

    public UISprite backSprite
    {
        get
        {
            return m_back;
        }
    }

    public bool isOpen
    {
        get
        {
            return m_is_open;
        }
    }

    public bool isMoving
    {
        get
        {
            return m_change_scale_flag;
        }
    }
    public enum eItemType
    {
        TOP,
        CENTER,
        BOTTOM
    }

    // 初期化
	public void SetParam(PopupWordContent parent, string title, string text, 
        Transform pre, eItemType _item_type)
    {
        Common.GoSetLabelText(Common.GoFindChild(gameObject, "Lbl1_Title"), title);

        m_parent = parent;
        // The body text is wrapped in a color tag and its closing [-].
        m_text.text = "[000000]" + text + "[-]";
        
        SetActive(_item_type);
        SetSprite(_item_type);
        SetAnchor(pre);
        // An item always starts closed, so the first Open call takes effect.
        m_is_open = false;
    }

    public void SetAnchor(Transform _target)
    {
        if (_target == null)
        {
            return;
        }
        m_set_anchor.SetAnchor(_target);
        m_set_anchor.leftAnchor.absolute = 0;
        m_set_anchor.rightAnchor.absolute = 0;
        m_set_anchor.bottomAnchor.absolute = 0;
        // Only the top edge is offset, by minus half the mask height; a mask 40 high gives a top
        // offset of -20.
        m_set_anchor.topAnchor.absolute = -(int)(m_mask.localSize.y * 0.5f);
        m_set_anchor.bottomAnchor.relative = 0.0f;
        m_set_anchor.topAnchor.relative = 0.0f;

        // Reanchoring also stops any running scale animation without resetting the background's
        // current scale. A null target returns early and skips this reset as well.
        m_scale = 0.0f;
        m_add_scale = 0.0f;
        m_change_scale_flag = false;
    }

    void Update()
    {
        // 背景のサイズを変える処理
        if (m_change_scale_flag)
        {
            // Each frame adds the step, positive when opening and negative when closing. Reaching
            // 1 or 0 clamps the value there and ends the animation. X and Z scale are kept as they
            // are.
            m_scale += m_add_scale;
            if (m_scale >= 1.0f)
            {
                m_scale = 1.0f;
                m_change_scale_flag = false;
            }
            else if (m_scale <= 0.0f)
            {
                m_scale = 0.0f;
                m_change_scale_flag = false;
            }
            m_back.transform.localScale = new Vector3(m_back.transform.localScale.x, m_scale, m_back.transform.localScale.z);
        }
    }

    public void OnPressButton()
    {
		// The parent is notified on every press.
		m_parent.OnChildButton(this.gameObject);

        // m_is_open is read after the parent's handler has run, so the sound follows whatever
        // state that handler leaves: negative if the item is open, positive if it is closed.
        if(m_is_open)
        {
            SoundUtil.PlaySE_NegativeButton();
        }
        else
        {
            SoundUtil.PlaySE_PositiveButton();
        }
    }


    /////////////////////////////////////////////////////////////
    // 閉じるアニメーション
    public void Close()
    {
        // Closing an already closed item does nothing. Otherwise the scale restarts from 1, even
        // if an opening animation was only partway through.
        if(!m_is_open)
        {
            return;
        }
        m_is_open = false;

        m_open.SetActive(false);
        m_close.SetActive(true);

        m_scale = 1.0f;
        m_add_scale = -ADD_SCALE;
        m_change_scale_flag = true;
    }

    /////////////////////////////////////////////////////////////
    // 開くアニメーション
    public void Open()
    {
        // Opening an already open item does nothing. Otherwise the scale restarts from 0, even if
        // a closing animation was only partway through.
        if (m_is_open)
        {
            return;
        }
        m_is_open = true;

        m_open.SetActive(true);
        m_close.SetActive(false);

        m_scale = 0.0f;
        m_add_scale = ADD_SCALE;
        m_change_scale_flag = true;
    }

    public void SetActive(eItemType _type)
    {
        // All three frames are hidden first, so exactly one stays visible for a known type. A
        // value outside the enum leaves all of them hidden.
        m_item_type_top.SetActive(false);
        m_item_type_center.SetActive(false);
        m_item_type_bottom.SetActive(false);

        if(_type == eItemType.TOP)
        {
            m_item_type_top.SetActive(true);
        }
        else if(_type == eItemType.CENTER)
        {
            m_item_type_center.SetActive(true);
        }
        else if(_type == eItemType.BOTTOM)
        {
            m_item_type_bottom.SetActive(true);
        }
    }

    // ボタンの表示
    public void SetSprite(eItemType _type)
    {
        // Only the button's normal sprite changes, copied from the sprite name of the matching
        // reference sprite. An unknown type leaves it unchanged.
        if (_type == eItemType.TOP)
        {
            m_button.normalSprite = m_item_type_top_sprite.spriteName;
        }
        else if (_type == eItemType.CENTER)
        {
            m_button.normalSprite = m_item_type_center_sprite.spriteName;
        }
        else if (_type == eItemType.BOTTOM)
        {
            m_button.normalSprite = m_item_type_bottom_sprite.spriteName;
        }
    }

}
