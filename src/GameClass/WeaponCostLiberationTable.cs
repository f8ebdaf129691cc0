using System;

namespace GameClass
{
	/// <summary>
	/// コスト解放 ( HP / 攻撃 / 防御 を上げる代わりにアニマコストが上がる ) の表, one a rarity.
	/// </summary>
	[Serializable]
	public class WeaponCostLiberationTable
	{
		public enum CostType
		{
			HP = 0,
			ATK,
			DEF,
		}

		/// <summary>
		/// 解放 1回分: the count it brings the parameter to, its coin, and the parameter rise ( 0.1 = +10% ).
		/// </summary>
		[Serializable]
		public class CostLibCount
		{
			public int count;
			public int need_coin;
			public float parameter_up;
		}

		/// <summary>
		/// レア度ごとの表
		/// </summary>
		[Serializable]
		public class Rarity
		{
			public int rarity;
			/// <summary>
			/// 解放できる合計回数
			/// </summary>
			public int liberation_max;
			/// <summary>
			/// 解放 1回ごとのアニマコストの上昇率
			/// </summary>
			public float cost_up_rate;
			public CostLibCount[] hp;
			public CostLibCount[] atk;
			public CostLibCount[] def;

			/// <summary>
			/// 解放回数 _count の段階 ( 0 回は上昇なし、表に無い回数は null )
			/// </summary>
			public CostLibCount Get( int _count, CostType _type )
			{
				if( _count <= 0 )
				{
					return new CostLibCount();
				}
				CostLibCount[] list = ( _type == CostType.HP ) ? hp : ( _type == CostType.ATK ) ? atk : def;
				return ( list != null ) ? Array.Find( list, _data => _data.count == _count ) : null;
			}

			/// <summary>
			/// アニマコストの上昇率: grows with the number of liberations made, whichever parameter they went to.
			/// </summary>
			public float GetCostUpRate( int _hp_count, int _atk_count, int _def_count )
			{
				return cost_up_rate * ( _hp_count + _atk_count + _def_count );
			}
		}

		public Rarity[] rarities;

		/// <summary>
		/// 武器のレア度の表 ( 無ければ null )
		/// </summary>
		public Rarity GetCostLibRarity( WeaponParams _weapon )
		{
			return ( rarities != null && _weapon != null ) ? Array.Find( rarities, _data => _data.rarity == _weapon.rarity ) : null;
		}

		/// <summary>
		/// 武器の今の段階
		/// </summary>
		public CostLibCount Get( WeaponParams _weapon, CostType _type )
		{
			return Get( _weapon, _type, CountOf( _weapon, _type ) );
		}

		/// <summary>
		/// 武器の _count 回目の段階
		/// </summary>
		public CostLibCount Get( WeaponParams _weapon, CostType _type, int _count )
		{
			Rarity rarity = GetCostLibRarity( _weapon );
			return ( rarity != null ) ? rarity.Get( _count, _type ) : null;
		}

		/// <summary>
		/// もう1回解放できるか: liberations remain and the table has the next step.
		/// </summary>
		public bool IsNext( WeaponParams _weapon, CostType _type )
		{
			return _weapon != null && 0 < _weapon.remainCostLiberationCount && Get( _weapon, _type, CountOf( _weapon, _type ) + 1 ) != null;
		}

		private static int CountOf( WeaponParams _weapon, CostType _type )
		{
			switch( _type )
			{
			case CostType.HP:	return _weapon.cost_hp;
			case CostType.ATK:	return _weapon.cost_attack;
			default:			return _weapon.cost_defense;
			}
		}
	}
}
