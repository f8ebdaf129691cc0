/*
 * Starts at most one pending basic tutorial: the first of battle description, gacha and deck edit
 * whose flag is off. It then unlocks buttons and advances once no tutorial is playing.
 */
using UnityEngine;

public class WorldMapStateBasicTutorial : WorldMapState
{
	public override void Enter()
	{
		if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.BATTLE_DESC1))
		{
			UITutorialManager.Setup(Tutorial.eFlags.BATTLE_DESC1, 10001);
		}
		else if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.GACHA))
		{
			UITutorialManager.Setup(Tutorial.eFlags.GACHA);
		}
		else if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.EDIT_DECK))
		{
			UITutorialManager.Setup(Tutorial.eFlags.EDIT_DECK);
		}
		// Buttons unlock even when every flag is already on. Update then advances on its first
		// frame if nothing is playing.
		WorldMapState.worldMap.UnlockButton();
	}

	public override void Update()
	{
		if (!UITutorialManager.IsPlaying())
		{
			WorldMapState.SetNextState();
		}
	}
}
