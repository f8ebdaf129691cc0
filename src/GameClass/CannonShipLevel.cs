/*
 * Serializable stats of a cannon ship at one level: HP, anima gauge size, start value and speed,
 * circle size, and each part's visual level.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 砲艦のレベルごとの性能と見た目
	/// </summary>
	[Serializable]
	public class CannonShipLevel
	{
		public int level;
		public int levelMax;
		public int hp_power;
		public int anima_max;
		public int anima_default;
		public float anima_speed;
		public float magic_circle_size;
		public int view_level_body;
		public int view_level_air_tank;
		public int view_level_air_generator;
		public int view_level_cannon;
	}
}
