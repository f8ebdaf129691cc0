/*
 * Serializable option master entry: name, description and icon, plus effect, condition, target and
 * three parameters that OptionData.Init copies.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// オプション ( 付与能力 ) のマスター
	/// </summary>
	[Serializable]
	public class OptionInfo
	{
		public int id;
		public string name = string.Empty;
		public string desc = string.Empty;
		public int icon_id;
		public int effect_type;
		public int condition_type;
		public int target_type;
		public int target_param;
		public int condition_param;
		public int param1;
		public int param2;
		public int param3;
	}
}
