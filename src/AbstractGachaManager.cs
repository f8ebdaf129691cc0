/*
 * Base for the gacha-area screens. Once the global object reports standby, it builds a shared
 * footer menu from a prefab under m_button. It also sends the back button to the Gacha scene.
 * Subclasses override Load but call base.Load to get the footer.
 */
using UnityEngine;

/// <summary>
/// Abstract gacha manager.
/// </summary>
public class AbstractGachaManager : AbstractUIManager
{
	[SerializeField] private Transform m_button;

	protected override void Load()
	{
		// Before standby nothing loads, base.Load included, so no footer is built.
		if (!GlobalObject.Instance.isStandby)	{
			return;
		}

		base.Load();

		if (m_button) {
			GachaFooterMenuButton button_ = ResourceManager.LoadToLocal<GachaFooterMenuButton>("Ui/GachaUi/Prefab/GachaButton");
			GachaFooterMenuButton gachaMenu = GameObject.Instantiate<GachaFooterMenuButton>(button_);
			gachaMenu.transform.SetParent(m_button);
			gachaMenu.transform.localPosition = Vector3.zero;
			gachaMenu.transform.localRotation = Quaternion.identity;
			gachaMenu.transform.localScale = Vector3.one;
			// ガチャメニューの初期化渡された最初の場面.
			gachaMenu.StartView(this.name);
			// レイヤーを渡されたオブジェクトに合わせる.
			OKUtility.SetLayerRecursive(gachaMenu.gameObject, m_button.gameObject.layer);

			InitFooterEvent(gachaMenu.gameObject);
		}
	}

	/// <summary>
	/// Raises the push back button event.
	/// </summary>
	/// <returns><c>true</c>, if push back button was oned, <c>false</c> otherwise.</returns>
	public override bool OnPushBackButton()
	{
		// A back press is refused (false) during a blinder fade or outside STANDBY. Otherwise it
		// plays the cancel sound and goes to Gacha, also from the capsule and trade shops.
		if ((BlinderPanel.instance != null) && BlinderPanel.instance.IsFade()) {
			return false;
		}
		if (m_state != eState.STANDBY) {
			return false;
		}

		SoundUtil.PlaySE_NegativeButton();

        // ガチャのシーンに遷移
        BootLoader.SceneBoot(BootLoader.Scenes.Gacha);
        return true;
	}
}
