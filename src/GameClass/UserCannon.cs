/*
 * One gunboat the user holds: level, slot unlocks and their prices, view levels of its parts, its
 * ship and level data, and the level data from before a reinforcement.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// ユーザーの持つ砲艦
	/// </summary>
	[Serializable]
	public class UserCannon
	{
		public int cannon_id;
		public int level;
		public bool level_up_effect;
		public int unlock_ground_slot;
		public int unlock_aerial_slot;
		public int unlock_ground_slot_price;
		public int unlock_aerial_slot_price;
		public int view_level_body;
		public int view_level_air_tank;
		public int view_level_air_generator;
		public int view_level_cannon;
		public CannonShip cannonShip;
		public CannonShipLevel cannonShipLevel;
		/// <summary>
		/// 強化前の性能 ( 強化結果の表示用 )
		/// </summary>
		public CannonShipLevel prevCannonShipLevel;
	}
}
