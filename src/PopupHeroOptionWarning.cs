/*
 * Last confirmation before the option change. Next sends RequestSetOption and closes; back, or the
 * back button once the popup is open, reopens PopupHeroOptionConfirmation.
 */
using UnityEngine;

/// <summary>
/// ヒーローパワーアップ ステータスアップ最終確認.
/// </summary>
public class PopupHeroOptionWarning : PopupController
{
    // 次の画面へ飛ぶ.
    public void OnPressNextScene()
    {
        SoundUtil.PlaySE_PositiveButton();

        HeroPowerUpManager.instance.RequestSetOption();
        Close();
    }

    // 前の画面へ戻る.
    public void OnPressBackScene()
    {
        SoundUtil.PlaySE_NegativeButton();

        // 確認画面を戻す.
        Close(false, new EventDelegate(delegate()
            {
                PopupListManager.instance.Open<PopupHeroOptionConfirmation>();
            }));
    }

    // 前の画面へ戻る.
    public override bool OnPushBackButton()
    {
        if (!IsOpened())
        {
            return false;
        }

        OnPressBackScene();
        return true;
    }
}
