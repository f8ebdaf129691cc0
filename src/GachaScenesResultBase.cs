/*
 * Base class for the gacha result screens. Ready registers the back key and unlocks the buttons.
 * The done and draw-again handlers lock the buttons, unregister the back key and give the gacha
 * manager a coroutine. That coroutine hides this object, calls the overridable Dispose, and then
 * readies either the gacha top or the draw effect. The back key takes the same path as the done
 * button.
 */
using UnityEngine;
using System.Collections;
using GameClass;

public class GachaScenesResultBase : GMonoBehaviour
{
	protected GachaScenesManager.DrawCharacter m_draw_character;
	/// <summary>
	/// Subclasses use this to read or set the same lock that every click handler checks first.
	/// </summary>
	protected bool isButtonLock { get { return m_button_lock; } set { m_button_lock = value; } }

	private bool	m_button_lock;
	/// <summary>
	/// Holds the id returned by BackButtonDispatcher.Add so it can be removed; it is reset to 0
	/// after removal.
	/// </summary>
	private uint	m_backbtn_dispatcher_id = 0;

	public virtual void Ready()
	{
		m_backbtn_dispatcher_id = BackButtonDispatcher.Add(OnPushBackButton);
		m_button_lock = false;
	}

	protected virtual void Dispose()
	{
	}

	/// <summary>
	/// ガチャ実行
	/// </summary>
	private IEnumerator DrawGachaOneDelegate()
	{
		// The object is deactivated before Dispose runs, and a frame passes between each step of
		// the hand-over.
		gameObject.SetActive(false);
		yield return null;

		// 後処理
		Dispose();
		yield return null;
		GachaScenesManager.instance.gachaEffect.Ready();
	}

	/// <summary>
	/// 完了ボタンの挙動
	/// </summary>
	private IEnumerator ClickDoneEvent()
	{
		gameObject.SetActive(false);
		yield return null;

		// 後処理
		Dispose();
		yield return null;
		// ガチャトップに戻る
		GachaScenesManager.instance.ChangeBackGround(GachaScenesManager.eBackGroundType.BG_TOP);
		GachaScenesManager.instance.gachaTop.Ready();
		yield return null;
	}

	/// <summary>
	/// 完了ボタンを押した時の処理
	/// </summary>
	public void OnClickDone()
	{
		// While the manager is fading, done clicks are ignored; the info and shop handlers do not
		// check this.
		if (GachaScenesManager.instance.fading) return;

		if(m_button_lock)return;
		if(PopupListManager.instance.isOpen)return;

		// The lock is set before the back key is unregistered, so repeated taps during the fade do
		// nothing.
		m_button_lock = true;

		BackButtonDispatcher.Remove(m_backbtn_dispatcher_id);
		m_backbtn_dispatcher_id = 0;

		SoundUtil.PlaySE_NegativeButton();
		GachaScenesManager.instance.StartFadeAnimation(ClickDoneEvent());
	}

	/// <summary>
	/// １回引くボタンを押した時の処理
	/// </summary>
	public void OnClickDrawGachaOne()
	{
		if (GachaScenesManager.instance.fading) return;

		if(m_button_lock)return;
		if(PopupListManager.instance.isOpen)return;

		SoundUtil.PlaySE_PositiveButton();

		// ガチャ１回を引ける
		if (GachaScenesManager.instance.gachaInfo.once_gacha_price <= ServerCache.cacheUserData.jewel)
		{
			m_button_lock = true;
			BackButtonDispatcher.Remove(m_backbtn_dispatcher_id);
			m_backbtn_dispatcher_id = 0;
			GachaScenesManager.instance.DrawGachaOne(DrawGachaOneDelegate(), false);
		}
		// ガチャ１回を引けない
		else
		{
			// On this branch the buttons stay unlocked and the back key stays registered.
			GachaScenesManager.instance.OpenNotEnoughPopup();
		}
	}
	
	/// <summary>
	/// 情報ボタンを押した時の処理
	/// </summary>
	public void OnPressHeroInfo()
	{
		if(m_button_lock)return;
		if(PopupListManager.instance.isOpen)return;

		SoundUtil.PlaySE_PositiveButton();
		// The hero info popup is keyed by the weapon id of the drawn character.
		PopupListManager.instance.Open<PopupHeroInfo>( m_draw_character.weaponData.id, null );
	}

	/// <summary>
	/// オーブショップ開く
	/// </summary>
	public void OnClickOpenOrbShop()
	{
		if(m_button_lock)return;
		if(PopupListManager.instance.isOpen)return;

		SoundUtil.PlaySE_PositiveButton();
		GachaScenesManager.instance.OpenPopupShioriShip();
	}

	/// <summary>
	/// バックボタンが押されたら呼ばれる
	/// </summary>
	public virtual bool OnPushBackButton()
	{
		// Returns true even when OnClickDone's guards drop the press.
		OnClickDone();
		return true;
	}
}
