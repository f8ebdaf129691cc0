/*
 * Option screen that clones the option popup under the child panel found at
 * Camera(10)UI/Panel(02)UI. It strips the clone's UIPanel, copies that panel's layer to it, leaves
 * only the back button and opens it in standby before the base load. Standby follows the base load
 * wait.
 */
using UnityEngine;

public class OtherOptionManager : AbstractOtherManager
{
    GameObject m_option_obj;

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

        GameObject _obj = ResourceManager.LoadToLocal<GameObject>("Popup/PopupOption");
        // The parent here is found by path at load time rather than assigned as a serialized
        // field.
        m_option_obj = Instantiate(_obj) as GameObject;
        GameObject _parent = Common.GoFindChild(gameObject, "Camera(10)UI/Panel(02)UI");
        Common.GoSetParent(m_option_obj, _parent);
        Destroy(m_option_obj.GetComponent<UIPanel>());

        OKUtility.SetLayerRecursive(m_option_obj, _parent.layer);

        PopupOption popup = m_option_obj.GetComponent<PopupOption>();
        popup.SetActiveCloseButton(false);
        popup.SetActiveBackButton(true);
        popup.OpenStandBy();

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
