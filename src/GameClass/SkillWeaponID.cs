using System;

namespace GameClass
{
	/// <summary>
	/// A kizuna skill and the weapon that carries it.
	/// </summary>
	[Serializable]
	public class SkillWeaponID
	{
		public int weapon_id;
		public int skill_id;
	}
}
