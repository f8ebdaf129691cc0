using System;

namespace GameClass
{
	/// <summary>
	/// A unit's option: only its id comes with the unit, the rest is copied from the master by Init.
	/// </summary>
	[Serializable]
	public class OptionData
	{
		public int id;
		public int effect_type;
		public int condition_type;
		public int target_type;
		public int target_param;
		public int condition_param;
		public int param1;
		public int param2;
		public int param3;

		/// <summary>
		/// マスターの値を写す ( マスターが無ければそのまま )
		/// </summary>
		public void Init( OptionInfo _info )
		{
			if( _info == null )
			{
				return;
			}
			id = _info.id;
			effect_type = _info.effect_type;
			condition_type = _info.condition_type;
			target_type = _info.target_type;
			target_param = _info.target_param;
			condition_param = _info.condition_param;
			param1 = _info.param1;
			param2 = _info.param2;
			param3 = _info.param3;
		}
	}
}
