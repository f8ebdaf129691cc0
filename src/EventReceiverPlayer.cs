/*
 * Passes player animation events to the IEventPlayer cast of eventBase, kept once found. Step
 * events pair a line move or line back with a horizontal step of the same duration: attack steps
 * use the time from the clip, and knock-back uses a fixed 0.5. The down-state, step and line
 * handlers at the end have empty bodies, so clips that fire them find a receiver but nothing
 * happens.
 */
using UnityEngine;

public class EventReceiverPlayer : EventReceiverUnit 
{
    private IEventPlayer m_event_player;
    private IEventPlayer eventPlayer
    {
        get
        {
            if (m_event_player == null)
            {
                m_event_player = eventBase as IEventPlayer;
            }
            return m_event_player;
        }
    }

    //----------------------------------------------------------------------------------

    public void OnPlayDownDamageEnd()
    {
        eventPlayer.EventPlayerDownDamageEnd();
    }

    public void OnJumpAttack()
    {
        eventPlayer.OnJumpAttack();
    }

    // 通常攻撃(中)用
    public void NormalStepInMove(float time)
    {
		if (eventPlayer == null) return;
        // Both calls get the same time, so the line change and the X step share one duration. The
        // strong-attack version below backs off instead of moving in.
        eventPlayer.EventLineMove(time);
        
        eventPlayer.EventStepMoveX(time);
    }

    // 通常攻撃(強)用
    public void NormalStepOutMove(float time)
    {
		if (eventPlayer == null) return;
        eventPlayer.EventLineBack(time);

        eventPlayer.EventStepMoveX(time);
    }

    // 攻撃後のキャンセルチェック
    public void OnCheckCancelAtk()
    {
		if (eventPlayer == null) return;
        eventPlayer.EventPlayerCheckCancelAtk();
    }

    // 顔アニメーション
    public void SetFace(string _face)
    {
		if (eventPlayer == null) return;
        eventPlayer.EventSetFace(_face);
    }

    // ライン移動上(吹き飛ばし時)
    public void OnPlayerLineMove()
    {
		if (eventPlayer == null) return;
        // Knock-back ignores any clip parameter and always uses 0.5 for both moves.
        eventPlayer.EventLineMove(0.5f);
        eventPlayer.EventStepMoveX(0.5f);
    }

    // ライン移動下(吹き飛ばし時)
    public void OnPlayerLineBack()
    {
		if (eventPlayer == null) return;
        eventPlayer.EventLineBack(0.5f);
        eventPlayer.EventStepMoveX(0.5f);
    }

    // ダウンモーション開始
    public void OnPlayDownEnd()
    {
    }
    // ダウンモーション持続開始
    public void OnPlayDownIdleEnd()
    {
    }
    // ダウンモーション戻り開始
    public void OnPlayDownReverseEnd()
    {
    }
    // ライン移動時に差分フレーム追加
    public void OnPlayerSetStep(int _frame)
    {
    }
    // ライン移動時に差分フレーム追加
    public void OnPlayerSetLine(int _frame)
    {
    }
    // 前進
    public void OnPlayerStepIn(float _val)
    {
    }
    // 後退
    public void OnPlayerBackStep()
    {
    }
}
