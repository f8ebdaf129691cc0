using System;

namespace GameClass
{
	/// <summary>
	/// One line of a battle talk: who speaks, from which side, and the text.
	/// </summary>
	[Serializable]
	public class BattleTalkInfo
	{
		public enum eUnitType
		{
			PC = 0,
			NPC,
			ENEMY,
		}

		private const string ICON_AB_PATH_FORMAT = "IconUnit/Hero/NAtlas/Icon_{0:D4}";
		private const string ICON_AB_NAME_FORMAT = "Icon_{0:D4}";

		public int unit_id;
		public eUnitType unit_type;
		public string unit_name = string.Empty;
		public BattleTalk.eType side;
		public string text = string.Empty;

		/// <summary>
		/// Asset bundle of the speaker's face icon.
		/// </summary>
		public string ICON_AB_PATH
		{
			get { return string.Format( ICON_AB_PATH_FORMAT, unit_id ); }
		}

		public string ICON_AB_NAME
		{
			get { return string.Format( ICON_AB_NAME_FORMAT, unit_id ); }
		}
	}
}
