/*
 * Menu for the other section. Each click handler plays the positive sound and boots one scene:
 * profile, friend, code, glossary, help, option or title. The credit button opens an external link
 * popup, and the back key leads to the world map. Start plays background music, and LoadWait
 * starts the option button animation.
 */
using UnityEngine;

public class OtherSelectManager : AbstractUIManager
{
    override protected void Start()
    {
        base.Start();

        SoundUtil.PlayBGM(13, 1.0f, 1.0f);
    }

    override protected void LoadWait()
    {
        base.LoadWait();

        // オプションボタンアニメーション
        OptionButton.StartOpen();
    }

    public void OnClickPlayer()
    {
        SoundUtil.PlaySE_PositiveButton();
        BootLoader.SceneBoot(BootLoader.Scenes.OtherProfile);
    }

    public void OnClickFriend()
    {
        SoundUtil.PlaySE_PositiveButton();
        BootLoader.SceneBoot(BootLoader.Scenes.OtherFriend);
    }

    public void OnClickCode()
    {
        SoundUtil.PlaySE_PositiveButton();
        BootLoader.SceneBoot(BootLoader.Scenes.OtherInputCode);
    }
    
    public void OnClickGlossary()
    {
        SoundUtil.PlaySE_PositiveButton();
        BootLoader.SceneBoot(BootLoader.Scenes.OtherWord);
    }

    public void OnClickHelp()
    {
        SoundUtil.PlaySE_PositiveButton();
        BootLoader.SceneBoot(BootLoader.Scenes.OtherHelp);
    }

    public void OnClickOption()
    {
        SoundUtil.PlaySE_PositiveButton();
        BootLoader.SceneBoot(BootLoader.Scenes.OtherOption);
    }

    public void OnClickCredit()
    {
        // Credit does nothing while any popup is open, so a second press while the link popup is
        // showing has no effect.
        if (PopupListManager.instance.isOpen)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();
        // The link address comes from the system text table under the key CreditWebUrl.
        PopupListManager.instance.Open<PopupExternalConnect>(StaticTextLoader.GetSystemTextByKey("CreditWebUrl"));
    }

    public void OnClickReturnTitle()
    {
        SoundUtil.PlaySE_PositiveButton();
        BootLoader.SceneBoot(BootLoader.Scenes.Title);
    }

    public override bool OnPushBackButton()
    {
        // Back is handled only in standby with no blinder fade running; otherwise false is
        // returned and nothing happens.
        if (m_state != eState.STANDBY)
        {
            return false;
        }
        if (BlinderPanel.instance != null && BlinderPanel.instance.IsFade())
        {
            return false;
        }

        SoundUtil.PlaySE_NegativeButton();
        BootLoader.SceneBoot(BootLoader.Scenes.WorldMap);
        return true;
    }
}
