/*
 * Binds one list row to a stage and its quests. A click plays the positive sound, closes the
 * owning counter popup and then opens the quest selection popup for that stage.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestCouterItem : MonoBehaviour 
{
	private PopupQuestCounter owner;
	private GameClass.Stage stage;
	private List<GameClass.Quest> quests;
	[SerializeField] private UISprite bgSpriteL; 
	[SerializeField] private UISprite bgSpriteR;
	
	public void Init( PopupQuestCounter _owner, GameClass.Stage _stage, List<GameClass.Quest> _quests, string bgSpriteNameL,string bgSpriteNameR )
	{
		owner = _owner;
		stage = _stage;
		quests = _quests;
		
		bgSpriteL.spriteName = bgSpriteNameL;
		bgSpriteR.spriteName = bgSpriteNameR;
	}

	public void OnClickButton()
	{
		SoundUtil.PlaySE_PositiveButton();
		
		// Uses the owner, stage and quests stored by Init, so Init must run before any click.
		owner.Close(false, null);

		PopupListManager.instance.Open<PopupSelectQuest>(new PopupSelectQuest.RequestData(stage, quests, false), null);		
	}
}
