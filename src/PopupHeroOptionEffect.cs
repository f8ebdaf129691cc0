/*
 * Plays the status-up effect with the header menu hidden and restores the header when it closes.
 * On skip it opens PopupHeroOptionComplete from the close callback, and the back button is
 * swallowed.
 */
using UnityEngine;

/// <summary>
/// ヒーローパワーアップ ステータスアップのエフェクト画面.
/// </summary>
public class PopupHeroOptionEffect : PopupController
{
    public override void OnPopupOpenDone()
    {
        // Checked before the base call, so the header is hidden only when the state isn't already
        // OPEN_DONE.
        if (state != eState.OPEN_DONE)
        {
            HeaderMenuController.instance.SetActive(false);
        }

        base.OnPopupOpenDone();
    }

    public override void OnPopupCloseDone()
    {
        if (state != eState.CLOSE_DONE)
        {
            HeaderMenuController.instance.SetActive(true);
        }

        base.OnPopupCloseDone();
    }

    // エフェクトを飛ばす.
    public void OnPressNextScene()
    {
        // エフェクト画面を閉じる.
        Close(false, new EventDelegate(delegate()
            {
                // 強化結果画面を開く.
                PopupListManager.instance.Open<PopupHeroOptionComplete>();
            }));
    }

    // 戻るボタンは無効.
    public override bool OnPushBackButton()
    {
        return true;
    }
}
