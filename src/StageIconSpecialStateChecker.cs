/*
 * Maps a special stage icon's numeric id to one of three display states, using function-release
 * flags, the cached world map stages and event availability. Ids 0, 1 and 2 line up with the TOWN,
 * CLOSE_COIN and CLOSE_ELEMENT order of SpecialIconId. Id 0 is never DEACTIVE. Ids 1 and 2 can
 * only be DEACTIVE or VISIBLE_DEACTIVE, and any other id gives DEACTIVE.
 */
using System;

public class StageIconSpecialStateChecker
{
	public enum State
	{
		DEACTIVE,
		VISIBLE_DEACTIVE,
		VISIBLE
	}

	public enum SpecialIconId
	{
		TOWN,
		CLOSE_COIN,
		CLOSE_ELEMENT
	}

	public static State Check(StageIconSpecialData specialStageIconData)
	{
		State result = State.DEACTIVE;
		if (specialStageIconData.SpecialIconId == 0)
		{
			if (!FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.TOWN))
			{
				result = State.VISIBLE_DEACTIVE;
			}
			else
			{
				result = State.VISIBLE;
			}
		}
		else if (specialStageIconData.SpecialIconId == 1)
		{
			// Only the first COIN stage is examined. If none exists, an error is logged and the
			// result stays DEACTIVE.
			GameClass.Stage stage = Array.Find(ServerCache.cacheGameData.worldMapQuestInfo.stages, (GameClass.Stage item) => item.category == GameClass.Stage.eCategory.COIN);
			if (stage != null)
			{
				if (stage.IsPlayable(GameClass.Quest.eBattleDifficultyMode.COMMON, true, true, true) && stage.event_time_id > 0 && !EventManager.IsEnableEventById(stage.event_time_id))
				{
					result = State.VISIBLE_DEACTIVE;
				}
				if (!FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.COIN))
				{
					result = State.VISIBLE_DEACTIVE;
				}
			}
			else
			{
				UnityEngine.Debug.LogError("カテゴリがコインのダンジョンが存在しないのに閉じた採掘城のアイコンを表示しようとしています。");
			}
		}
		else if (specialStageIconData.SpecialIconId == 2)
		{
			GameClass.Stage[] array = Array.FindAll(ServerCache.cacheGameData.worldMapQuestInfo.stages, (GameClass.Stage item) => item.category == GameClass.Stage.eCategory.DAY);
			bool canPlay = false;
			bool atCampaign = false;
			GameClass.Stage[] array2 = array;
			// The loop stops at the first stage that has no event or an enabled event, so canPlay
			// only reflects stages up to that one. Example: a playable stage with a closed event,
			// followed by a stage with event id 0, leaves canPlay and atCampaign both true, so the
			// result stays DEACTIVE while DAY is released. An empty array leaves both flags false.
			foreach (GameClass.Stage stage2 in array2)
			{
				if (stage2.IsPlayable(GameClass.Quest.eBattleDifficultyMode.COMMON, false, true, true))
				{
					canPlay = true;
				}
				if (stage2.event_time_id <= 0 || EventManager.IsEnableEventById(stage2.event_time_id))
				{
					atCampaign = true;
					break;
				}
			}
			if ((canPlay && !atCampaign) || !FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.DAY))
			{
				result = State.VISIBLE_DEACTIVE;
			}
		}
		return result;
	}
}
