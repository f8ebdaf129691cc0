/*
 * Glossary screen that embeds the word content popup as a page under m_word_parent. The clone
 * loses its UIPanel and button row and takes the parent's layer. It is then initialized and opened
 * in standby, and its close button is swapped for a back button before the base load.
 */
using UnityEngine;

public class OtherWordManager : AbstractOtherManager
{
    [SerializeField]
    private GameObject m_word_parent;
    private GameObject m_word_obj;

    void Awake()
    {
        HeaderMenuController.instance.SetActive(true);
    }

    override protected void Load()
    {
        if (!GlobalObject.Instance.isStandby)
        {
            return;
        }

        GameObject _obj = ResourceManager.LoadToLocal<GameObject>("Popup/PopupWordContent");
        m_word_obj = Common.GoCreate(m_word_parent.gameObject, _obj);
        Destroy(m_word_obj.GetComponent<UIPanel>());
        // ボタンを非表示にする
        Common.GoSetActive(Common.GoFindChild(m_word_obj, "TransformObject/Buttons"), false);
        OKUtility.SetLayerRecursive(m_word_obj, m_word_parent.layer);

        PopupWordContent _param = m_word_obj.GetComponent<PopupWordContent>();
        // Init precedes OpenStandBy here, while the help and option screens open their popups
        // without an Init call.
        _param.Init();
        _param.OpenStandBy();
        _param.SetCloseButtonActive(false);
        _param.SetBackButtonActive(true);

        base.Load();
    }

    override protected void LoadWait()
    {
        base.LoadWait();
        m_state = eState.STANDBY;
    }

    override protected void Update()
    {
        base.Update();
    }
}
