/// <summary>
/// Pauses or resumes the battle when clicked, depending on a mode flag that defaults to pausing and
/// is switched to resuming by SetPauseOff. Before resuming, it asks PopupListManager whether the
/// popup containing this button is the active one or no popup is active, and does nothing
/// otherwise.
/// </summary>
public class ButtonPause : GMonoBehaviour
{
    /// <summary>
    /// バトルの一時停止とバトル再開を行うゲームオブジェクト(戻る処理からはPauseボタンを使用せず場合に利用)
    /// </summary>
    private CacheComponent<BattleManager> m_battle_manager = new CacheComponent<BattleManager>( "SceneRoot", FindType.WithTag );
    private bool m_Is_PauseOn = true;

    /// <summary>
    /// 一時停止解除ボタンとして設定
    /// </summary>
    public void SetPauseOff()
    {
        m_Is_PauseOn = false;
    }

    /// <summary>
    /// メニュー一時停止/バトル再開ボタンを押したときの処理
    /// </summary>
    void OnClick(){

        if( m_battle_manager != null ){

            // バトル進行を一時停止
            if( m_Is_PauseOn ){
                m_battle_manager.Cache.PauseOnSafe();
            // バトル一時停止を解除
            }else{
                if(!PopupListManager.instance.IsActivePopupORNothingActivePopup(PopupListManager.FindParentPopup(transform))){
                    return;
                }
                m_battle_manager.Cache.PauseOffSafe();
            }
        }
    }
}
