/*-----------------------------------*/
/**
 * 難易度切り替えボタン
 */
using UnityEngine;

/// <summary>
/// Shows the difficulty toggle only when some stage can be played on HARD, and keeps its animator
/// in the idle state that matches WorldMapManager.difficulty.
/// </summary>
public class BattleModeChangeButton : MonoBehaviour
{
    /*-----------------------------------*/
    /* メンバー変数 */
    /*-----------------------------------*/
    // アニメーター.
    [SerializeField] private Animator m_animator = null;
    // 前回のプレイ可能かのフラグ.
    private bool m_prev_is_hard_playable = false;
    //初回かどうか.
    private bool m_first_check = false;
    // プレイ可能かのフラグ.
    private bool m_is_hard_playable = false;

    /*-----------------------------------*/
    /* プロパティ */
    /*-----------------------------------*/
    /*-----------------------------------*/
    /* 関数 */
    /*-----------------------------------*/
    /**
     * 開始.
     */ 
    private void Start()
    {
        // The button starts hidden; it is shown again only when UpdateVisible sets it active from
        // m_is_hard_playable.
        gameObject.SetActive(false);
        // Forces the first CheckIsHardPlayableChange to refresh visibility even when the flag did
        // not change, such as false before and false after.
        m_first_check = true;
    }

    /**
     * オブジェクトの有効化.
     */ 
    private void OnEnable()
    {
        // 可視状態更新.
        UpdateVisible();
    }

    /**
     * 可視状態の更新.
     */ 
    private void UpdateVisible()
    {
        // Visibility follows the flag. An idle animation is chosen only for HARD or NORMAL; any
        // other mode leaves the animator as it is.
        gameObject.SetActive(m_is_hard_playable);
        if (WorldMapManager.difficulty == GameClass.Quest.eBattleDifficultyMode.HARD)
        {
            m_animator.Play("Idle_Hard", 0);
        }
        else if (WorldMapManager.difficulty == GameClass.Quest.eBattleDifficultyMode.NORMAL)
        {
            m_animator.Play("Idle_Normal", 0);
        }
    }

    /**
     * プレイ可能かの判定の更新.
     */ 
    private void UpdateIsHardPlayable()
    {
        // Saves the old value first so CheckIsHardPlayableChange can compare it. The loop below
        // only ever sets the flag to true and does not clear it, so a true result stays across
        // later calls.
        m_prev_is_hard_playable = m_is_hard_playable;
        if (ServerCache.cacheGameData.worldMapQuestInfo.stages != null)
        {
            foreach (GameClass.Stage stage in ServerCache.cacheGameData.worldMapQuestInfo.stages)
            {
                // One stage playable on HARD is enough, so the loop stops at the first match.
                if (stage.IsPlayable(GameClass.Quest.eBattleDifficultyMode.HARD, false, false, false))
                {
                    m_is_hard_playable = true;
                    break;
                }
            }
        }
    }

    /**
     * タップされた際の処理.
     */
    public void OnTap()
    {
        // Only the sound and the switch animation toward the other mode are played here; this
        // method does not change WorldMapManager.difficulty.
        SoundUtil.PlaySE(SoundInfo.eSeId.MAP_CHANGE_DIFFICULTY);
        if (WorldMapManager.difficulty == GameClass.Quest.eBattleDifficultyMode.HARD)
        {
            m_animator.Play("ChangeNormal", 0);
        }
        else
        {
            m_animator.Play("ChangeHard", 0);
        }
    }

    /**
     * プレイ可能状態に変化がないか更新処理.
     */
    public void CheckIsHardPlayableChange(bool _force_update_button_visible = false)
    {
        // Visibility is refreshed when the flag changed, on the first check after Start, or when
        // the caller forces it; otherwise the button is left as it is.
        UpdateIsHardPlayable();
        if (m_prev_is_hard_playable != m_is_hard_playable)
        {
            UpdateVisible();
        }
        else if (m_first_check)
        {
            UpdateVisible();
        }
        else if (_force_update_button_visible)
        {
            UpdateVisible();
        }
        // Cleared after every call, so only the first check gets the extra refresh.
        m_first_check = false;
    }

    /**
     * 押した時.
     */ 
    public void OnPress()
    {
        m_animator.Play("ButtonHover", 0);
    }

    /**
     * 離した時.
     */ 
    public void OnRelease()
    {
        // Unlike UpdateVisible, any mode other than HARD falls back to Idle_Normal here.
        if (WorldMapManager.difficulty == GameClass.Quest.eBattleDifficultyMode.HARD)
        {
            m_animator.Play("Idle_Hard", 0);
        }
        else
        {
            m_animator.Play("Idle_Normal", 0);
        }
    }
}
