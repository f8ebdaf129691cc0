/*
 * Confirms or cancels leaving a battle. Escape disables battle resume, clears the pause flag,
 * closes every popup, marks the battle as ended and lost for the world map, and stops all sound
 * with an argument of 1.0f. Cancel closes only this popup.
 */
using UnityEngine;

public class PopupGiveUpConfirmation : PopupController
{
	//----------------------------------------------------
	//（クリックイベント）リタイア
	public void OnPressEscape()
	{
		SoundUtil.PlaySE_PositiveButton();
		GlobalObject.Instance.user.SaveResumeBattleEnable(false);
		// The battle manager is found afresh by the SceneRoot tag on each escape, not cached.
		GameObject battle_root_object = GameObject.FindGameObjectWithTag("SceneRoot");
        BattleManager battleManager = battle_root_object.GetComponent<BattleManager>();
		battleManager.isPaused = false;

        CloseAll();

		WorldMapManager.endBattle = true;
		WorldMapManager.loseBattle = true;
		
		SoundUtil.StopAll(1.0f);
	}
	//----------------------------------------------------
	//（クリックイベント）キャンセル
	public void OnPressCancel()
	{
		SoundUtil.PlaySE_NegativeButton();
        Close();
	}
}
