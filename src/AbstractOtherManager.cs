/*
 * Base class for the screens of the Other tab. Load works only once the global object reports
 * standby. It then builds the shared footer menu button under m_button and passes it this object's
 * name. The back key returns to the Other selection scene, but only when no fade is running and
 * the screen is in STANDBY.
 */
using UnityEngine;

/// <summary>
/// その他タブ用UIManagerの基底クラス
/// </summary>
public abstract class AbstractOtherManager : AbstractUIManager
{
	/// <summary>
	/// Parent for the footer button; when unset, Load skips building the button.
	/// </summary>
	[SerializeField] private Transform	m_button;

	/// <summary>
	/// リソースのロード開始
	/// </summary>
	protected override void Load()
	{
		// Before standby, both the base load and the button creation are skipped.
		if(!GlobalObject.Instance.isStandby)
			return;
		
		base.Load();
		
		// プレハブを取得して生成、位置・回転・親オブジェクトを設定する
		if( m_button )
		{
			OtherFooterMenuButton prefab = ResourceManager.LoadToLocal<OtherFooterMenuButton>("Ui/OtherUi/Prefab/OtherButton");
			OtherFooterMenuButton button = Instantiate(prefab);
			button.transform.SetParent(m_button);
			button.transform.localPosition = Vector3.zero;
			button.transform.localRotation = Quaternion.identity;
			button.transform.localScale = Vector3.one;
			button.StartView( name );
			// The new button takes the parent's layer so it renders with the same UI as its slot.
			OKUtility.SetLayerRecursive( button.gameObject, m_button.gameObject.layer );
			InitFooterEvent( button.gameObject );
		}
	}
	
	/// <summary>
	/// バックキーの処理
	/// 下層画面を破棄してそれより上がなければタイトル画面へ
	/// </summary>
    public override bool OnPushBackButton()
	{
		// ボタンロックチェック
		if(BlinderPanel.instance != null && BlinderPanel.instance.IsFade())
			return false;
		
		if(m_state != eState.STANDBY)
			return false;
		
		SoundUtil.PlaySE_NegativeButton();
		BootLoader.SceneBoot(BootLoader.Scenes.OtherSelect);
		return true;
	}
}
