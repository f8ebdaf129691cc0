/*
 * Shared base for the receive result screens. Ready registers the back key, and OnClickDone,
 * reached by the done button or the back key, unregisters it, confirms the reward with the server
 * and boots the return scene. A lock set by subclasses blocks the hero info and orb shop buttons.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterReceiveResultBase : GMonoBehaviour
{
    protected GameClass.ReceiveCharacter m_receive_character;

    bool m_button_lock;

    /// <summary>
    /// Id returned by BackButtonDispatcher.Add and needed to remove the handler; reset to 0 once
    /// removed.
    /// </summary>
    uint m_backbtn_dispatcher_id;

    protected bool isButtonLock { set { m_button_lock = value; } get { return m_button_lock; } }

    virtual public void Ready() 
    {
        //戻るキーの処理を登録する
        m_backbtn_dispatcher_id = BackButtonDispatcher.Add(OnPushBackButton);
    }

    protected virtual void Dispose() { }

    public void OnClickDone()
    {      
        // Ignored while the manager is fading.
        if (CharacterReceiveManager.instance.fading) { return; }

        BackButtonDispatcher.Remove(m_backbtn_dispatcher_id);
        m_backbtn_dispatcher_id = 0;

        SoundUtil.PlaySE_NegativeButton();

        ServerManager.RewardReceivedConfirm.Request();

        BootLoader.SceneBoot(CharacterReceiveManager.instance.returnScene);
    }

    public void OnPressHeroInfo()
    {
        if (m_button_lock) { return; }
        if (PopupListManager.instance.isOpen) { return; }

        SoundUtil.PlaySE_PositiveButton();

        PopupListManager.instance.Open<PopupHeroInfo>(m_receive_character.weaponData.id);
    }

    public void OnClickOpenOrbShop()
    {
        if (m_button_lock) { return; }
        if (PopupListManager.instance.isOpen) { return; }

        SoundUtil.PlaySE_PositiveButton();

        GachaScenesManager.instance.OpenPopupShioriShip();
    }

    /// <summary>
    /// 戻るボタン処理。
    /// </summary>
    /// <returns></returns>
    public virtual bool OnPushBackButton()
    {
        OnClickDone();

        return true;
    }
}
