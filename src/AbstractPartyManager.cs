/*
 * Party screens share this base. Loading waits for global standby, then runs the common UI load
 * and may attach a footer button. The back key returns to content selection.
 */
using UnityEngine;

public abstract class AbstractPartyManager : AbstractUIManager
{
	[SerializeField]
	Transform m_button;

	protected AbstractPartyManager()
    {

    }

    override protected void Load()
    {
        if (!GlobalObject.Instance.isStandby)
        {
            return;
        }

        base.Load();

        // The footer button is optional: with no anchor assigned, no prefab is loaded.
        if (m_button)
        {
            PartyFooterMenuButton _prefab = ResourceManager.LoadToLocal<PartyFooterMenuButton>("Ui/Party/Prefab/PartyButton");
            PartyFooterMenuButton _obj = Instantiate(_prefab) as PartyFooterMenuButton;
            // After reparenting, the local transform is reset and the anchor's layer is copied
            // down the whole button hierarchy, so it renders on the same layer as its anchor.
            _obj.transform.SetParent(m_button);
            _obj.transform.localPosition = Vector3.zero;
            _obj.transform.localRotation = Quaternion.identity;
            _obj.transform.localScale = Vector3.one;
            _obj.StartView(name);
            OKUtility.SetLayerRecursive(_obj.gameObject, m_button.gameObject.layer);

			InitFooterEvent(_obj.gameObject);
        }
    }

    public override bool OnPushBackButton()
    {
        // Back is refused while a blinder fade runs or before standby. True is returned only once
        // the scene boot has been requested.
        if (BlinderPanel.instance != null && BlinderPanel.instance.IsFade())
        {
            return false;
        }
        if (m_state != eState.STANDBY)
        {
            return false;
        }

        SoundUtil.PlaySE_NegativeButton();
        BootLoader.SceneBoot(BootLoader.Scenes.SelectContent);
        return true;
    }
}
