using System;

namespace GameClass
{
	/// <summary>
	/// 手に入れたキャラクター ( 武器 ): overlap is set when the weapon was already held and turned into
	/// level-limit, kizuna and capsule gains.
	/// </summary>
	[Serializable]
	public class ReceiveCharacter
	{
		public int weapon_id;
		/// <summary>
		/// The user's weapon of this weapon_id, looked up on each read (null when none is held).
		/// </summary>
		public WeaponParams weaponData
		{
			get { return Array.Find( ServerCache.cacheGameData.userWeapons, w => w.weapon_id == weapon_id ); }
		}
		public bool overlap;
		public int unit_lv_limit_up_count;
		public int kizuna_lv_up_count;
		public int add_capsule_count;
	}
}
