/*
 * Init only calls SetupButton; the stage select popup is assigned in the inspector.
 */
using UnityEngine;

public class EventStages : GMonoBehaviour
{
    [SerializeField]
    PopupController m_stage_select_popup;

    public void Init()
    {
        this.SetupButton();
    }

    /// <summary>
    /// ボタンをセットアップ
    /// </summary>
    void SetupButton()
    {
    }

    /// <summary>
    /// ステージをタップ
    /// </summary>
    public void TapStage()
    {
    }
}
