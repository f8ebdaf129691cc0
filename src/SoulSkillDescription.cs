/*
 * Shows a soul skill's name and description in a panel that opens at once and closes through a
 * reversed TweenScale. Init must run first to reset the state and fill the two labels. Close only
 * marks CLOSE_NOW and starts the tween. The panel is hidden and reported closed only when
 * OnFinishTween is called while that state holds.
 */
using UnityEngine;

public class SoulSkillDescription : MonoBehaviour
{
    private enum eState
    {
        IDLE,
        OPENED,
        CLOSE_NOW,
        CLOSED,
    }

    private eState m_state;
    private TweenScale m_tween_scale;

    private UILabel m_skill_name_label;
    private UILabel m_skill_desc_label;


    private TweenScale tweenScale
    {
        get
        {
            if (m_tween_scale == null)
            {
                m_tween_scale = GetComponent<TweenScale>();
            }
            return m_tween_scale;
        }
    }


    public bool isOpened
    {
        get { return m_state == eState.OPENED; }
    }

    public bool isClosed
    {
        get { return m_state == eState.CLOSED; }
    }


    public void Init(GameClass.SoulSkillInfo _soul_skill_info)
    {
        m_state = eState.IDLE;

        m_skill_name_label = transform.FindChild("Transform/NameLabel").GetComponent<UILabel>();
        m_skill_desc_label = transform.FindChild("Transform/Description/DescLabel").GetComponent<UILabel>();

        m_skill_name_label.text = _soul_skill_info.name;
        m_skill_desc_label.text = SoulSkillTextLoader.GetDescription(_soul_skill_info);
    }

    public void Open()
    {
        m_state = eState.OPENED;

        this.gameObject.SetActive(true);
    }

    public void Close()
    {
        m_state = eState.CLOSE_NOW;
        this.tweenScale.PlayReverse();
    }

    public void OnFinishTween()
    {
        // Calls made outside a close, such as at the end of an opening tween, change nothing.
        if (m_state == eState.CLOSE_NOW)
        {
            m_state = eState.CLOSED;
            this.gameObject.SetActive(false);
        }
    }
}
