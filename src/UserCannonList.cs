using System.Collections.Generic;
using GameClass;

/// <summary>
/// ユーザーの砲艦リスト
/// The user's cannon ships as the server sends them (userCannonList), with the one the user has
/// selected.
/// </summary>
public class UserCannonList
{
	public int select_cannon_id;					// 選択中の砲艦ID
	public List<UserCannon> user_cannons = new List<UserCannon>();

	/// <summary>
	/// 選択中の砲艦
	/// The first ship stands in when none matches the selected id; null while the list is empty.
	/// </summary>
	public UserCannon selectCannonShip
	{
		get
		{
			if( user_cannons == null || user_cannons.Count == 0 )
			{
				return null;
			}
			UserCannon cannon = user_cannons.Find( x => x.cannon_id == select_cannon_id );
			return ( cannon != null ) ? cannon : user_cannons[0];
		}
	}

	/// <summary>
	/// 砲艦情報の書き込み
	/// The ship with the same cannon_id is replaced; a new one is added.
	/// </summary>
	public void Write( UserCannon _cannon )
	{
		if( user_cannons == null )
		{
			user_cannons = new List<UserCannon>();
		}
		int index = user_cannons.FindIndex( x => x.cannon_id == _cannon.cannon_id );
		if( index < 0 )
		{
			user_cannons.Add( _cannon );
		}
		else
		{
			user_cannons[index] = _cannon;
		}
	}

	/// <summary>
	/// 砲艦のレベルの書き込み
	/// Only a ship the list already holds is changed.
	/// </summary>
	public void Write( ServerCache.VariableCannon _cannon )
	{
		if( user_cannons == null )
		{
			return;
		}
		UserCannon cannon = user_cannons.Find( x => x.cannon_id == _cannon.cannon_id );
		if( cannon != null )
		{
			cannon.level = _cannon.level;
			cannon.level_up_effect = _cannon.level_up_effect;
		}
	}
}
