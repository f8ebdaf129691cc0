using System;
using System.Linq;

namespace GameClass
{
	/// <summary>
	/// パーティ編成 1つ: two cannon slots and five ground slots, each holding a user weapon id ( 0: empty ).
	/// </summary>
	[Serializable]
	public class DeckData
	{
		public enum eDeckType
		{
			NONE = -1,
			CANNON_HERO1 = 0,
			CANNON_HERO2,
			GROUND_HERO1,
			GROUND_HERO2,
			GROUND_HERO3,
			GROUND_HERO4,
			GROUND_HERO5,
		}

		private const int CANNON_SLOT_NUM = 2;
		private const int GROUND_SLOT_NUM = 5;

		public int id;
		public int deck_id;
		public int[] cannon_user_weapon_ids = new int[ CANNON_SLOT_NUM ];
		public int[] ground_user_weapon_ids = new int[ GROUND_SLOT_NUM ];

		/// <summary>
		/// 全スロットの武器 ( 砲撃、歩兵の順 ). A new array each time, so slots may be set while it is walked.
		/// </summary>
		public int[] userWeaponIds
		{
			get { return ( cannon_user_weapon_ids ?? new int[ 0 ] ).Concat( ground_user_weapon_ids ?? new int[ 0 ] ).ToArray(); }
		}

		/// <summary>
		/// 各スロットの武器を持つユーザーユニットID ( 空きは 0 )
		/// </summary>
		public int[] userUnitIds
		{
			get { return ServerCache.FindUnitIds( userWeaponIds ); }
		}

		/// <summary>
		/// 1人以上編成されているか
		/// </summary>
		public bool isExist
		{
			get { return userWeaponIds.Any( _id => _id != 0 ); }
		}

		public DeckData Clone()
		{
			DeckData clone = (DeckData)MemberwiseClone();
			clone.cannon_user_weapon_ids = ( cannon_user_weapon_ids != null ) ? (int[])cannon_user_weapon_ids.Clone() : null;
			clone.ground_user_weapon_ids = ( ground_user_weapon_ids != null ) ? (int[])ground_user_weapon_ids.Clone() : null;
			return clone;
		}

		/// <summary>
		/// 同じ編成か ( 同じスロットに同じ武器 )
		/// </summary>
		public bool Compare( DeckData _other )
		{
			return _other != null && id == _other.id && deck_id == _other.deck_id && userWeaponIds.SequenceEqual( _other.userWeaponIds );
		}

		/// <summary>
		/// スロットに武器を置く ( 0: 空にする )
		/// </summary>
		public void SetId( eDeckType _type, int _user_weapon_id )
		{
			if( _type == eDeckType.NONE )
			{
				return;
			}
			int index = (int)_type;
			if( index < CANNON_SLOT_NUM )
			{
				cannon_user_weapon_ids[ index ] = _user_weapon_id;
			}
			else
			{
				ground_user_weapon_ids[ index - CANNON_SLOT_NUM ] = _user_weapon_id;
			}
		}

		private eDeckType FindPosition( Func<int, bool> _match )
		{
			int[] ids = userWeaponIds;
			for( int i = 0; i < ids.Length; i++ )
			{
				if( ids[ i ] != 0 && _match( ids[ i ] ) )
				{
					return (eDeckType)i;
				}
			}
			return eDeckType.NONE;
		}

		/// <summary>
		/// 武器の置かれたスロット ( 無ければ NONE )
		/// </summary>
		public eDeckType FindPosition_FromWeapon( int _user_weapon_id )
		{
			return FindPosition( _id => _id == _user_weapon_id );
		}

		/// <summary>
		/// 武器と同じユニットの武器が置かれたスロット ( 無ければ NONE )
		/// </summary>
		public eDeckType FindPosition_FromUnit( int _user_weapon_id )
		{
			int unit_id = UnitIdOf( _user_weapon_id );
			return ( unit_id == 0 ) ? eDeckType.NONE : FindPosition( _id => UnitIdOf( _id ) == unit_id );
		}

		public bool IsWeaponExists( int _user_weapon_id )
		{
			return FindPosition_FromWeapon( _user_weapon_id ) != eDeckType.NONE;
		}

		/// <summary>
		/// 武器と同じユニットが編成されているか
		/// </summary>
		public bool isExistUnit_FromWeapon( int _user_weapon_id )
		{
			return FindPosition_FromUnit( _user_weapon_id ) != eDeckType.NONE;
		}

		/// <summary>
		/// ユニットが編成されているか
		/// </summary>
		public bool isExistsUnit( int _unit_id )
		{
			return FindPosition( _id => UnitIdOf( _id ) == _unit_id ) != eDeckType.NONE;
		}

		private static int UnitIdOf( int _user_weapon_id )
		{
			WeaponParams weapon = ServerCache.GetHasWeapon( _user_weapon_id );
			return ( weapon != null ) ? weapon.unit_id : 0;
		}
	}
}
