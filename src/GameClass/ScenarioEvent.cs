using System;

namespace GameClass
{
	/// <summary>
	/// A scenario to play at a scene change, and the scene to go to after it.
	/// </summary>
	[Serializable]
	public class ScenarioEvent
	{
		public enum eTiming
		{
			NONE = 0,
			GO_WORLDMAP,
			BATTLE_BEGIN,
			BATTLE_END,
			GO_HERO_EDIT,
			GO_REMINISCENCE_BEGIN,
			GO_REMINISCENCE_END,
		}

		public int id;
		public eTiming timing;
		public string file_path = string.Empty;
		public string next_scene = string.Empty;

		public string nextScene
		{
			get { return next_scene; }
		}
	}
}
