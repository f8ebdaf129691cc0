using System;
using System.Linq;

namespace GameClass
{
	/// <summary>
	/// 撃滅戦クエスト ( 武器ごとのクエスト ) の一覧
	/// </summary>
	[Serializable]
	public class WeaponQuestInfo
	{
		[Serializable]
		public class WeaponQuest : QuestBase
		{
			public int weapon_quest_id;
			/// <summary>
			/// クエストを持つ武器のシリーズ ( base_id )
			/// </summary>
			public int weapon_id;
			public int require_level;
			public bool evolution_flag;
			/// <summary>
			/// 挑戦できるか
			/// </summary>
			public bool enable_flag;
			public string before_scenario = string.Empty;
			public string after_scenario = string.Empty;

			public override string displayId
			{
				get { return weapon_quest_id.ToString( "D8" ); }
			}
		}

		public WeaponQuest[] weaponQuests;

		/// <summary>
		/// IDで探す
		/// </summary>
		public WeaponQuest FindQuest( int _weapon_quest_id )
		{
			return ( weaponQuests != null ) ? Array.Find( weaponQuests, _quest => _quest.weapon_quest_id == _weapon_quest_id ) : null;
		}

		/// <summary>
		/// The quest that opens the weapon's next step: among the series' quests, the one for the
		/// weapon's current level ( the lowest required level at or above it ), else the last one.
		/// </summary>
		public WeaponQuest FindQuest( WeaponParams _weapon )
		{
			WeaponQuest[] quests = FindQuests( _weapon );
			if( quests.Length == 0 )
			{
				return null;
			}
			return quests.FirstOrDefault( _quest => _quest.require_level >= _weapon.level ) ?? quests[ quests.Length - 1 ];
		}

		/// <summary>
		/// 武器のシリーズのクエスト ( 必要レベル順 )
		/// </summary>
		public WeaponQuest[] FindQuests( WeaponParams _weapon )
		{
			if( weaponQuests == null || _weapon == null )
			{
				return new WeaponQuest[ 0 ];
			}
			return weaponQuests.Where( _quest => _quest.weapon_id == _weapon.base_id ).OrderBy( _quest => _quest.require_level ).ToArray();
		}

		public bool IsExistQuest( WeaponParams _weapon )
		{
			return FindQuests( _weapon ).Length > 0;
		}
	}
}
