/*
 * Help screen that shows the help popup as a permanently open page. It clones the popup prefab
 * under m_help_parent, removes the clone's UIPanel and button row, copies the parent's layer to
 * it, and shows only the back button. The screen enters standby as soon as the base load wait
 * ends.
 */
using UnityEngine;

public class OtherHelpManager : AbstractOtherManager
{
    private const float ADD_ALPHA = 0.2f; // 演出速度

    [SerializeField]
    private GameObject m_help_parent;
    
    private GameObject m_help_obj;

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

        GameObject _obj = ResourceManager.LoadToLocal<GameObject>("Popup/PopupHelp");
        m_help_obj = Common.GoCreate(m_help_parent.gameObject, _obj);
        Destroy(m_help_obj.GetComponent<UIPanel>());

        Common.GoSetActive(Common.GoFindChild(m_help_obj, "TransformObject/Buttons"), false);

        OKUtility.SetLayerRecursive(m_help_obj, m_help_parent.layer);

        PopupHelp popup = m_help_obj.GetComponent<PopupHelp>();
        popup.SetActiveCloseButton(false);
        popup.SetActiveBackButton(true);
        popup.OpenStandBy();

        // base.Load runs last, after the embedded popup is fully built.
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
