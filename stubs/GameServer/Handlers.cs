// Stands in for the game's server: the answer to each path the client posts to. Plain answers
// computed from the request's fields, the user's state and the master data; not the game's rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class Handlers
	{
		private const string SUCCESS = "SUCCESS";
		private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// One request: its form fields and, when the uid names a user made here, that user's state.
		/// </summary>
		private class Call
		{
			public string Path;
			public Dictionary<string, string> Form;
			public string Guid;
			public JsonObject State;

			public string Str( string key )
			{
				return Form.TryGetValue( key, out string value ) ? value : string.Empty;
			}

			public int Int( string key )
			{
				int.TryParse( Str( key ), out int value );
				return value;
			}

			public bool Flag( string key )
			{
				string value = Str( key );
				return value == "1" || string.Equals( value, "true", StringComparison.OrdinalIgnoreCase );
			}

			public JsonObject User { get { return (JsonObject)State[ "user" ]; } }
		}

		private readonly MasterData m_master;
		private readonly UserStore m_store;
		private readonly Dictionary<string, Func<Call, JsonObject>> m_routes;
		/// <summary>
		/// Paths that need no user (the first login).
		/// </summary>
		private readonly HashSet<string> m_no_user = new HashSet<string> { "user/initialize" };

		public Handlers( MasterData master, UserStore store )
		{
			m_master = master;
			m_store = store;
			m_routes = new Dictionary<string, Func<Call, JsonObject>>
			{
				// boot
				{ "user/initialize", CreateUser },
				{ "user/get_user_data", GetUser },
				{ "user/get_game_datas", GetGameDatas },
				{ "game_time/get_game_time", c => Ok( "server_time", Now() ) },
				{ "user/get_stamina_elapsed_time", GetStaminaElapsedTime },
				{ "user/get_game_version_data", c => Ok( "server_app_version", (int)m_master.Get( "game" )[ "server_app_ver" ], "ab_versions", new JsonArray(), "event_times", new JsonArray() ) },
				{ "town/town_parameters", c => Merge( Ok(), (JsonObject)m_master.Get( "town" )[ "static" ] ) },
				{ "town/town_user", TownUser },
				{ "town/worldmap_town_user", TownWorldMapUser },
				{ "login_bonus/get_login_bonus", c => Ok( "loginBonusDatas", new JsonArray() ) },
				{ "login_bonus/receive_login_bonus", ReceiveLoginBonus },
				// world map
				{ "worldmap/get_stage_datas", GetStageDatas },
				{ "worldmap/get_quest_datas", GetQuestDatas },
				{ "worldmap/find_quest_data", FindQuestData },
				{ "worldmap/get_quest_counter_data", c => Ok( "quests", new JsonArray(), "stage_ids", new JsonArray() ) },
				{ "worldmap/open_lock_stage", c => Error( "CAN_NOT_PLAY_QUEST", "Locked", "This stage can't be opened." ) },
				{ "friend/get_battle_user_info", c => Ok( "battle_help_users", Array( m_store.All.Where( _s => _s != c.State ).Take( 10 ).Select( _s => FriendData( c, _s ) ) ) ) },
				// battle
				{ "battle_worldmap/start_worldmap_battle", StartWorldMapBattle },
				{ "battle_worldmap/result_worldmap_battle", WorldMapBattleResult },
				{ "battle_resume/get_battle", ResumeBattle },
				{ "battle_scenario/worldmap_scenario_result", WorldMapScenarioResult },
				{ "battle_weapon_quest/start_weapon_quest_battle", StartWeaponQuestBattle },
				{ "battle_weapon_quest/result_weapon_quest_battle", WeaponQuestBattleResult },
				{ "battle_scenario/weapon_quest_scenario_result", c => Error( "CAN_NOT_PLAY_QUEST", "Quest", "No weapon quest is open." ) },
				{ "battle_flashback/get_battle_data", FlashbackBattle },
				{ "battle_debug/debug_quest_battle", DebugQuestBattle },
				{ "battle_debug/result_debug_battle", DebugBattleResult },
				{ "user/battle_continue", BattleContinue },
				// user
				{ "user/recovery_stamina_max", RecoveryStaminaMax },
				{ "user/set_nickname", c => { c.User[ "nickname" ] = c.Str( "nickname" ); return Ok( "nickname", c.Str( "nickname" ) ); } },
				{ "user/set_profile_info", SetProfileInfo },
				{ "user/set_tutorial_flag", SetTutorialFlag },
				{ "user/set_user_pass", c => { c.User[ "export_user_pass" ] = c.Str( "set_user_password" ); return Ok( "export_user_pass", c.Str( "set_user_password" ) ); } },
				{ "user/get_user_pass", GetUserPass },
				{ "user/export_user_check", ExportUserCheck },
				{ "user/export_excute", ExportExecute },
				{ "user/sns_share", c => Ok( "reward_data", new JsonObject() ) },
				{ "user/open_sale", c => Ok() },
				{ "user/check_serial_code", CheckSerialCode },
				{ "user_deck/set_decks", SetDecks },
				// units and weapons
				{ "unit/get_weapon_levelup_material_datas", c => Ok( "weaponLevelTable", m_master.Get( "game" )[ "weaponLevelTable" ], "weaponSoulMaterials", WeaponSoulMaterials() ) },
				{ "weapon_reinforce/level_up", WeaponLevelUp },
				{ "weapon_reinforce/tutorial_level_up", WeaponLevelUp },
				{ "weapon/check_newmark", c => { JsonObject w = FindUserWeaponByMaster( c, c.Int( "weapon_id" ) ); if( w != null ) w[ c.Str( "target" ) == "town" ? "is_checked_town" : "is_checked" ] = true; return Ok(); } },
				{ "weapon/get_weapon_quests", c => Ok( "weaponQuestInfo", m_master.Get( "game" )[ "weaponQuestInfo" ] ) },
				{ "weapon_reinforce/evolution", WeaponEvolution },
				{ "weapon_reinforce/style_change", WeaponStyleChange },
				{ "weapon_reinforce/request_red_star", WeaponRequestRedStar },
				{ "weapon_reinforce/cost_liberation", CostLiberation },
				{ "weapon_reinforce/kizuna_level_up", KizunaLevelUp },
				{ "unit/hero_level_limit_break", HeroLevelLimitBreak },
				{ "unit/set_unit_option", SetUnitOption },
				// items, shop, payment
				{ "item/sale_item", SaleItem },
				{ "payment/buy_jewel_before", c => Ok() },
				{ "payment/buy_jewel", BuyJewel },
				{ "gacha/get_gacha_info", c => Ok( "once_gacha_price", I( Gacha()[ "once_gacha_price" ] ), "main_gacha", Gacha()[ "main_gacha" ], "event_gacha", null ) },
				{ "gacha/draw", DrawGacha },
				{ "gacha/tutorial_draw", DrawGacha },
				{ "gacha_exchange_shop/get_main_shop_info", c => Ok( "exchange_item_list", CapsulePrizes( c ) ) },
				{ "gacha_exchange_shop/exchange_prize", ExchangePrize },
				// home
				{ "home_present/get_present_info", c => Ok( "present_info", new JsonObject { [ "presentData" ] = Presents( c ).DeepClone() } ) },
				{ "home_present/receive_present", ReceivePresent },
				{ "home_present/received_present_delete", ReceivedPresentDelete },
				{ "home_present/reward_recieved_confirm", c => Ok() },
				{ "home_present/receive_follow_present", c => Ok( "user_data", c.User, "item", new JsonArray(), "overflow_sale_value", 0 ) },
				{ "home_notice/get_notice_info", c => Ok( "notice_info_simple", Array( Home()[ "notices" ].AsArray().Select( _n => { _n.AsObject().Remove( "description" ); return _n; } ) ) ) },
				{ "home_notice/get_notice", GetNotice },
				{ "home_achievement/get_achievement_info", c => Ok( "achievement_info", AchievementInfo( c ), "weekly_limit_date", DateTime.Now.Date.AddDays( 7 ).ToString( DATE_FORMAT ) ) },
				{ "home_achievement/receive_achievement_reward", ReceiveAchievementReward },
				// friends
				{ "friend/get_follower", c => FriendLists( c, Ok() ) },
				{ "friend/search_user", SearchUser },
				{ "friend/apply", FriendApply },
				{ "friend/refuse", c => FriendRemove( c, FindUserById( c.Int( "target_user_id" ) ), c.State ) },
				{ "friend/dissolve", c => FriendRemove( c, c.State, FindUserById( c.Int( "target_user_id" ) ) ) },
				// cannon ship
				{ "cannon_ship/update_cannon_ship_view", CannonViewUpdate },
				{ "cannon_ship/unlock_ship_slot", UnlockShipSlot },
				// town
				{ "town/collect_created_material", TownCollectCreatedMaterial },
				{ "town/levelup_building", TownLevelupBuilding },
				{ "town/set_town_area_add_check", SetTownAreaAddCheck },
				{ "town/set_town_medal_object", c => Ok( "user_town_medal_objects", Town( c )[ "user_town_medal_objects" ].DeepClone() ) },
				{ "town_shop/update_list", c => { FillOrders( c ); return Ok( "user_town", Town( c )[ "user_town" ].DeepClone(), "user_town_import_items", Town( c )[ "user_town_import_items" ].DeepClone() ); } },
				{ "town_shop/buy_item", BuyTownImportItem },
				{ "town_shop/change_item", ChangeTownImportItem },
				{ "town/add_tutorial_building", AddTutorialBuilding },
				{ "town/check_quest", TownCheckQuest },
				{ "town/start_proc_item", TownStartProcItem },
				{ "town/collect_proc_item", TownCollectProcItem },
				{ "town/town_time_cut", TownTimeCut },
				{ "town/collect_unit_medal", TownCollectUnitMedal },
				{ "town_exchange/trade_exchange_item_reserved", TradeExchangeItemReserved },
				{ "town_exchange/trade_exchange_item", TradeExchangeItem },
				{ "town_exchange/set_exchange_item_flag", c => ReplaceExchangeOrder( c, 0 ) },
				{ "town_exchange/get_exchange_item_use_funditem", c => ReplaceExchangeOrder( c, I( Town( c )[ "user_town" ][ "exchange_update_item_count" ] ) ) },
				{ "town_exchange/execute_exchange_arcana", ExchangeArcana },
			};
		}

		/// <summary>
		/// The answer to one request: the path's handler, or the client's error format for a path
		/// not answered here (logged).
		/// </summary>
		public JsonObject Handle( string path, Dictionary<string, string> form )
		{
			if( !m_routes.TryGetValue( path, out Func<Call, JsonObject> handler ) )
			{
				Server.Log.WriteLine( "[GameServer] not answered: " + path + " (" + string.Join( ", ", form.Keys ) + ")" );
				return Error( "FAILED", "Not available", "This request isn't answered by the stand-in server: " + path );
			}
			Call call = new Call { Path = path, Form = form, Guid = form.TryGetValue( "uid", out string uid ) ? uid : null };
			call.State = m_store.Find( call.Guid );
			if( call.State == null && !m_no_user.Contains( path ) )
			{
				return Error( "FAILED", "Unknown user", "No user has this id. Start again from the title." );
			}
			if( call.State != null && I( call.User[ "is_export" ] ) != 0 )
			{
				return Error( "USER_EXPORT_COMPLETE", "Moved", "This user has moved to another device." );
			}
			JsonObject answer = handler( call );
			if( call.State != null && call.Guid != null && (string)answer[ "result" ] == SUCCESS )
			{
				m_store.Save( call.Guid );
			}
			return answer;
		}

		#region answers

		private static JsonObject Ok( params object[] pairs )
		{
			JsonObject answer = new JsonObject { [ "result" ] = SUCCESS };
			for( int i = 0; i + 1 < pairs.Length; i += 2 )
			{
				answer[ (string)pairs[ i ] ] = ToNode( pairs[ i + 1 ] );
			}
			return answer;
		}

		private static JsonNode ToNode( object value )
		{
			switch( value )
			{
				case null: return null;
				case JsonNode node: return node.Parent != null ? node.DeepClone() : node;
				case int i: return JsonValue.Create( i );
				case long l: return JsonValue.Create( l );
				case bool b: return JsonValue.Create( b );
				case float f: return JsonValue.Create( f );
				case double d: return JsonValue.Create( d );
				default: return JsonValue.Create( value.ToString() );
			}
		}

		/// <summary>
		/// The client's error format: result = the error code (ServerResult's constants), title and
		/// message URL-escaped.
		/// </summary>
		public static JsonObject Error( string code, string title, string message )
		{
			return new JsonObject
			{
				[ "result" ] = code,
				[ "error_title" ] = Uri.EscapeDataString( title ),
				[ "error_message" ] = Uri.EscapeDataString( message ),
			};
		}

		private static JsonObject Merge( JsonObject into, JsonObject from )
		{
			foreach( KeyValuePair<string, JsonNode> pair in from.ToList() )
			{
				from.Remove( pair.Key );
				into[ pair.Key ] = pair.Value;
			}
			return into;
		}

		private static string Now()
		{
			return DateTime.Now.ToString( DATE_FORMAT );
		}

		private static long UnixNow()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		/// <summary>
		/// A number of a node whatever its JSON kind (absent = 0).
		/// </summary>
		private static int I( JsonNode node )
		{
			if( node == null ) return 0;
			JsonValue value = node.AsValue();
			if( value.TryGetValue( out int i ) ) return i;
			if( value.TryGetValue( out long l ) ) return (int)l;
			if( value.TryGetValue( out double d ) ) return (int)d;
			if( value.TryGetValue( out bool b ) ) return b ? 1 : 0;
			if( value.TryGetValue( out string s ) && int.TryParse( s, out i ) ) return i;
			return 0;
		}

		private static int[] IntList( string json )
		{
			try
			{
				JsonArray list = JsonNode.Parse( json ) as JsonArray;
				return list != null ? list.Select( I ).ToArray() : new int[ 0 ];
			}
			catch( Exception )
			{
				return new int[ 0 ];
			}
		}

		private static JsonArray Array( IEnumerable<JsonNode> nodes )
		{
			return new JsonArray( nodes.Select( _node => _node != null && _node.Parent != null ? _node.DeepClone() : _node ).ToArray() );
		}

		#endregion

		#region the user's state

		private int NextId( JsonObject state, string kind )
		{
			JsonObject ids = (JsonObject)state[ "next_ids" ];
			int id = I( ids[ kind ] ) + 1;
			ids[ kind ] = id;
			return id;
		}

		/// <summary>
		/// user/initialize: a new user with the new user's belongings (Data/new_user.json).
		/// </summary>
		private JsonObject NewUserState( string guid )
		{
			JsonObject start = (JsonObject)m_master.Get( "new_user" );
			int number = m_store.Count + 1;
			JsonObject state = new JsonObject
			{
				[ "guid" ] = guid,
				[ "next_ids" ] = new JsonObject(),
				[ "genki_time" ] = UnixNow(),
				[ "tutorial" ] = new JsonObject { [ "flag" ] = (long)I( start[ "tutorial_flag" ] ) },
				[ "quests" ] = new JsonObject(),
				[ "battle" ] = null,
			};
			JsonObject user = (JsonObject)start[ "user" ].DeepClone();
			user[ "id" ] = number;
			user[ "user_code" ] = 100000000 + number * 7919 % 900000000;
			if( string.IsNullOrEmpty( (string)user[ "nickname" ] ) ) user[ "nickname" ] = "Player" + number;
			state[ "user" ] = user;

			JsonArray units = new JsonArray();
			foreach( int unit_id in ( (JsonArray)start[ "units" ] ).Select( I ) )
			{
				JsonObject unit = m_master.Unit( unit_id );
				unit[ "id" ] = NextId( state, "unit" );
				unit[ "level" ] = 1;
				unit[ "exp" ] = 0;
				units.Add( unit );
			}
			state[ "units" ] = units;

			JsonArray weapons = new JsonArray();
			foreach( int weapon_id in ( (JsonArray)start[ "weapons" ] ).Select( I ) )
			{
				weapons.Add( NewWeapon( state, weapon_id ) );
			}
			state[ "weapons" ] = weapons;

			JsonArray decks = new JsonArray();
			for( int i = 1; i <= I( start[ "deck_count" ] ); i++ )
			{
				JsonObject deck = new JsonObject { [ "id" ] = NextId( state, "deck" ), [ "deck_id" ] = i };
				JsonObject layout = (JsonObject)( start[ "decks" ]?[ i.ToString() ] ?? start[ "deck" ] );
				deck[ "cannon_user_weapon_ids" ] = DeckSlots( weapons, layout != null ? (JsonArray)layout[ "cannon" ] : null, 2 );
				deck[ "ground_user_weapon_ids" ] = DeckSlots( weapons, layout != null ? (JsonArray)layout[ "ground" ] : null, 5 );
				decks.Add( deck );
			}
			state[ "decks" ] = decks;
			user[ "active_deck_id" ] = I( decks[ 0 ][ "id" ] );
			user[ "favorite_unit_id" ] = I( units[ 0 ][ "id" ] );
			user[ "favorite_weapon_id" ] = I( weapons[ 0 ][ "id" ] );

			state[ "items" ] = new JsonArray();
			foreach( JsonNode item in (JsonArray)start[ "items" ] )
			{
				AddItem( state, I( item[ "item_id" ] ), I( item[ "count" ] ) );
			}
			JsonObject cannon = (JsonObject)start[ "cannon" ];
			state[ "cannons" ] = new JsonObject { [ "select_cannon_id" ] = I( cannon[ "cannon_id" ] ), [ "user_cannons" ] = new JsonArray( cannon.DeepClone() ) };
			state[ "town" ] = m_master.Get( "town" )[ "new_user" ].DeepClone();
			( (JsonObject)state[ "town" ][ "user_town" ] )[ "shop_register_time" ] = DateTime.Now.AddHours( 6 ).ToString( DATE_FORMAT );
			return state;
		}

		private JsonObject NewWeapon( JsonObject state, int weapon_id )
		{
			JsonObject weapon = m_master.Weapon( weapon_id );
			weapon.Remove( "battle" );
			weapon[ "id" ] = NextId( state, "weapon" );
			weapon[ "level" ] = 1;
			return weapon;
		}

		/// <summary>
		/// Deck slots from master weapon ids (0 = empty) to the user's weapon ids.
		/// </summary>
		private static JsonArray DeckSlots( JsonArray weapons, JsonArray master_ids, int count )
		{
			JsonArray slots = new JsonArray();
			for( int i = 0; i < count; i++ )
			{
				int weapon_id = master_ids != null && i < master_ids.Count ? I( master_ids[ i ] ) : 0;
				JsonNode weapon = weapons.FirstOrDefault( _w => weapon_id != 0 && I( _w[ "weapon_id" ] ) == weapon_id );
				slots.Add( weapon != null ? I( weapon[ "id" ] ) : 0 );
			}
			return slots;
		}

		private JsonObject AddItem( JsonObject state, int item_id, int count )
		{
			JsonArray items = (JsonArray)state[ "items" ];
			JsonObject item = (JsonObject)items.FirstOrDefault( _i => I( _i[ "item_id" ] ) == item_id );
			if( item == null )
			{
				item = m_master.Item( item_id );
				if( item == null ) return null;
				item[ "id" ] = NextId( state, "item" );
				item[ "count" ] = 0;
				items.Add( item );
			}
			item[ "count" ] = Math.Max( 0, I( item[ "count" ] ) + count );
			return item;
		}

		private static JsonObject Town( Call c )
		{
			return (JsonObject)c.State[ "town" ];
		}

		private static JsonObject FindUserWeapon( Call c, int user_weapon_id )
		{
			return (JsonObject)( (JsonArray)c.State[ "weapons" ] ).FirstOrDefault( _w => I( _w[ "id" ] ) == user_weapon_id );
		}

		private static JsonObject FindUserWeaponByMaster( Call c, int weapon_id )
		{
			return (JsonObject)( (JsonArray)c.State[ "weapons" ] ).FirstOrDefault( _w => I( _w[ "weapon_id" ] ) == weapon_id );
		}

		private static JsonObject FindUserUnit( Call c, int unit_id )
		{
			return (JsonObject)( (JsonArray)c.State[ "units" ] ).FirstOrDefault( _u => I( _u[ "unit_id" ] ) == unit_id );
		}

		/// <summary>
		/// Stamina recovers one point each genki_interval seconds up to the maximum; genki_time is
		/// when the count last changed.
		/// </summary>
		private void UpdateGenki( Call c )
		{
			int interval = Math.Max( 1, I( m_master.Get( "game" )[ "serverParam" ][ "genki_interval" ] ) );
			JsonObject user = c.User;
			long now = UnixNow();
			long since = now - (long)c.State[ "genki_time" ];
			int genki = I( user[ "genki_point" ] );
			int max = I( user[ "genki_point_max" ] );
			if( genki >= max )
			{
				c.State[ "genki_time" ] = now;
				user[ "genki_elapsed_time" ] = 0;
				return;
			}
			int gained = (int)( since / interval );
			if( gained > 0 )
			{
				user[ "genki_point" ] = Math.Min( max, genki + gained );
				c.State[ "genki_time" ] = (long)c.State[ "genki_time" ] + (long)gained * interval;
				since = now - (long)c.State[ "genki_time" ];
			}
			user[ "genki_elapsed_time" ] = (int)since;
		}

		private static JsonObject VariableUser( Call c )
		{
			JsonObject user = c.User;
			return new JsonObject
			{
				[ "present_orb" ] = I( user[ "present_jewel" ] ),
				[ "purchase_orb" ] = I( user[ "purchase_jewel" ] ),
				[ "coin" ] = I( user[ "money" ] ),
				[ "ring" ] = I( user[ "ring" ] ),
				[ "active_deck_id" ] = I( user[ "active_deck_id" ] ),
				[ "favorite_weapon_id" ] = I( user[ "favorite_weapon_id" ] ),
				[ "favorite_unit_id" ] = I( user[ "favorite_unit_id" ] ),
			};
		}

		/// <summary>
		/// Jewels are spent free ones first; false (nothing spent) when there are too few.
		/// </summary>
		private static bool SpendJewel( Call c, int cost )
		{
			JsonObject user = c.User;
			int present = I( user[ "present_jewel" ] ), purchase = I( user[ "purchase_jewel" ] );
			if( present + purchase < cost ) return false;
			int from_present = Math.Min( present, cost );
			user[ "present_jewel" ] = present - from_present;
			user[ "purchase_jewel" ] = purchase - ( cost - from_present );
			return true;
		}

		#endregion

		#region boot and town

		private JsonObject UserAnswer( Call c )
		{
			JsonObject game = (JsonObject)m_master.Get( "game" );
			UpdateGenki( c );
			return Ok( "user", c.User, "user_guid", c.Guid, "server_app_ver", I( game[ "server_app_ver" ] ),
				"app_store_url", string.Empty, "dev_ab_dl_url", string.Empty, "dev_banner_url", string.Empty, "ab_dl_url", string.Empty, "banner_url", string.Empty );
		}

		private JsonObject CreateUser( Call c )
		{
			c.Guid = System.Guid.NewGuid().ToString( "N" );
			c.State = NewUserState( c.Guid );
			m_store.Add( c.Guid, c.State );
			Server.Log.WriteLine( "[GameServer] new user " + c.Guid );
			return UserAnswer( c );
		}

		private JsonObject GetUser( Call c )
		{
			return UserAnswer( c );
		}

		private JsonObject GetGameDatas( Call c )
		{
			JsonObject game = (JsonObject)m_master.Get( "game" );
			JsonObject answer = Ok(
				"tutorial", c.State[ "tutorial" ],
				"userUnits", Catalogue( c, m_master.Units, "units", "unit_id" ),
				"userWeapons", Catalogue( c, m_master.Weapons, "weapons", "weapon_id" ),
				"decks", c.State[ "decks" ],
				"userCannonList", c.State[ "cannons" ],
				"itemInfo", new JsonObject { [ "userItems" ] = Catalogue( c, m_master.Items, "items", "item_id" ) },
				"userPresents", new JsonObject { [ "presentData" ] = Presents( c ).DeepClone() },
				"worldMapQuestInfo", new JsonObject { [ "stages" ] = new JsonArray(), [ "quests" ] = new JsonArray(), [ "bannerInfo" ] = new JsonArray(), [ "stage_datas_version" ] = -1 },
				"loginBonus", new JsonObject { [ "loginBonusGetTime" ] = Now(), [ "loginBonusIntervalSec" ] = I( game[ "loginBonusIntervalSec" ] ) } );
			foreach( string key in new[] { "server_app_ver", "loginBonusIntervalSec", "stage_datas_version", "banner_info", "gacha" } )
			{
				game.Remove( key );
			}
			return Merge( answer, game );
		}

		/// <summary>
		/// Every unit (weapon) of the master: the user's own with their state, the others with id 0
		/// (the client keeps the whole list and marks what is owned by id).
		/// </summary>
		private static JsonArray Catalogue( Call c, JsonArray master, string owned_key, string id_key )
		{
			JsonArray owned = (JsonArray)c.State[ owned_key ];
			return Array( master.Cast<JsonObject>().Select( _m =>
			{
				JsonNode mine = owned.FirstOrDefault( _o => I( _o[ id_key ] ) == I( _m[ id_key ] ) );
				if( mine != null ) return mine.DeepClone();
				JsonObject other = (JsonObject)_m.DeepClone();
				other.Remove( "battle" );
				other[ "id" ] = 0;
				other[ "level" ] = 1;
				return other;
			} ) );
		}

		private JsonObject GetStaminaElapsedTime( Call c )
		{
			UpdateGenki( c );
			return Ok( "elapsed_time", I( c.User[ "genki_elapsed_time" ] ), "genki", I( c.User[ "genki_point" ] ) );
		}

		private JsonObject TownStatic()
		{
			return (JsonObject)m_master.Get( "town" )[ "static" ];
		}

		/// <summary>
		/// Each material building (type 1) the town has makes its material of the master, one at a
		/// time: an entry of user_town_create_materials that finishes create_time seconds after it
		/// starts.
		/// </summary>
		private void StartProduction( Call c )
		{
			JsonObject town = Town( c ), statics = TownStatic();
			JsonArray producing = (JsonArray)town[ "user_town_create_materials" ];
			int town_level = I( town[ "user_town" ][ "level" ] );
			foreach( JsonNode building in (JsonArray)town[ "user_town_buildings" ] )
			{
				int building_id = I( building[ "building_id" ] );
				JsonNode master = ( (JsonArray)statics[ "town_buildings" ] ).FirstOrDefault( _b => I( _b[ "id" ] ) == building_id );
				JsonNode material = ( (JsonArray)statics[ "town_create_materials" ] ).FirstOrDefault( _m => I( _m[ "building_id" ] ) == building_id && I( _m[ "release_town_level" ] ) <= town_level );
				if( master == null || I( master[ "type" ] ) != 1 || material == null || producing.Any( _p => I( _p[ "building_id" ] ) == building_id ) )
				{
					continue;
				}
				producing.Add( new JsonObject { [ "building_id" ] = building_id, [ "finish_date" ] = DateTime.Now.AddSeconds( I( material[ "create_time" ] ) ).ToString( DATE_FORMAT ) } );
			}
		}

		private JsonObject TownCollectCreatedMaterial( Call c )
		{
			JsonObject town = Town( c ), statics = TownStatic();
			int building_id = c.Int( "building_id" );
			JsonArray producing = (JsonArray)town[ "user_town_create_materials" ];
			List<JsonNode> done = producing.Where( _p => I( _p[ "building_id" ] ) == building_id
				&& DateTime.ParseExact( (string)_p[ "finish_date" ], DATE_FORMAT, null ) <= DateTime.Now ).ToList();
			JsonNode material = ( (JsonArray)statics[ "town_create_materials" ] ).FirstOrDefault( _m => I( _m[ "building_id" ] ) == building_id );
			if( done.Count == 0 || material == null )
			{
				return Error( "FAILED", "Town", "Nothing is ready yet." );
			}
			AddStorage( c, I( material[ "item_id" ] ), done.Count, 2 );
			JsonArray storage = (JsonArray)town[ "user_town_storage_items" ];
			foreach( JsonNode entry in done )
			{
				producing.Remove( entry );
			}
			AddTownExp( c, done.Count );
			StartProduction( c );
			return Ok( "user_town", town[ "user_town" ], "user_town_storage_items", storage, "user_town_create_materials", producing,
				"user_town_resident_count", I( town[ "user_town_resident_count" ] ), "levelup_info", null );
		}

		/// <summary>
		/// The port's exp; its level is the highest of town_params whose total_exp is reached.
		/// </summary>
		private void AddTownExp( Call c, int exp )
		{
			JsonObject user_town = (JsonObject)Town( c )[ "user_town" ];
			user_town[ "exp" ] = I( user_town[ "exp" ] ) + exp;
			user_town[ "level" ] = ( (JsonArray)TownStatic()[ "town_params" ] ).Where( _p => I( _p[ "total_exp" ] ) <= I( user_town[ "exp" ] ) )
				.Select( _p => I( _p[ "level" ] ) ).DefaultIfEmpty( 1 ).Max();
		}

		private JsonObject TownLevelupBuilding( Call c )
		{
			JsonObject town = Town( c );
			int building_id = c.Int( "building_id" );
			JsonObject building = (JsonObject)( (JsonArray)town[ "user_town_buildings" ] ).FirstOrDefault( _b => I( _b[ "building_id" ] ) == building_id );
			if( building == null || I( building[ "level" ] ) != c.Int( "building_level" ) )
			{
				return Error( "FAILED", "Town", "The building is not as the client thinks." );
			}
			bool is_sub = c.Flag( "is_sub" );
			int level = I( building[ "level" ] ), level_sub = I( building[ "level_sub" ] );
			int town_level = I( town[ "user_town" ][ "level" ] );
			int type = I( TownStatic()[ "town_buildings" ].AsArray().FirstOrDefault( _b => I( _b[ "id" ] ) == building_id )?[ "type" ] );
			// A production building (type 1) raises its speed and count together: its popup shows the
			// row of the next level_sub and its sub_need_exp.
			bool by_sub = is_sub || type == 1;
			JsonNode next = ( (JsonArray)TownStatic()[ "town_buildings_level_params" ] ).FirstOrDefault( _p => I( _p[ "building_id" ] ) == building_id
				&& I( _p[ "level" ] ) == ( is_sub ? level : level + 1 ) && I( _p[ "level_sub" ] ) == ( by_sub ? level_sub + 1 : 0 ) );
			if( next == null || I( next[ is_sub ? "sub_release_town_level" : "release_town_level" ] ) > town_level )
			{
				return Error( "LIMIT_OVER", "Town", "The building can't be raised further yet." );
			}
			// The level's need is paid as the client's levelup popup shows it: rings for a workshop
			// (type 2), else the warehouse's materials (flowers for a type 1 building other than 1).
			int need = I( next[ by_sub ? "sub_need_exp" : "need_exp" ] );
			List<JsonNode> stored = type == 2 ? new List<JsonNode>() : town[ "user_town_storage_items" ].AsArray()
				.Where( _s => I( _s[ "item_production_type" ] ) == ( type == 1 && building_id != 1 ? 1 : 2 ) ).ToList();
			if( ( type == 2 ? I( c.User[ "ring" ] ) : stored.Sum( _s => I( _s[ "item_count" ] ) ) ) < need )
			{
				return Error( "FAILED", "Town", "Not enough materials for this level." );
			}
			if( type == 2 )
			{
				c.User[ "ring" ] = I( c.User[ "ring" ] ) - need;
			}
			foreach( JsonNode item in stored )
			{
				int taken = Math.Min( need, I( item[ "item_count" ] ) );
				item[ "item_count" ] = I( item[ "item_count" ] ) - taken;
				need -= taken;
			}
			building[ "level" ] = I( next[ "level" ] );
			building[ "level_sub" ] = I( next[ "level_sub" ] );
			return Ok( "user", c.User, "user_town", town[ "user_town" ], "user_town_buildings", town[ "user_town_buildings" ],
				"user_town_create_materials", town[ "user_town_create_materials" ], "user_town_proc_items", town[ "user_town_proc_items" ],
				"user_town_storage_items", town[ "user_town_storage_items" ], "user_town_resident_count", I( town[ "user_town_resident_count" ] ) );
		}

		/// <summary>
		/// The area's reveal has been shown: it is no longer new.
		/// </summary>
		private JsonObject SetTownAreaAddCheck( Call c )
		{
			JsonNode area = Town( c )[ "user_town_areas" ].AsArray().FirstOrDefault( _a => I( _a[ "area_id" ] ) == c.Int( "area_id" ) );
			if( area != null ) area[ "is_new" ] = false;
			return Ok();
		}

		private JsonObject TownUser( Call c )
		{
			StartProduction( c );
			FillOrders( c );
			return Ok( "town_dynamic_datas", Town( c ), "town_params", TownStatic()[ "town_params" ] );
		}

		private JsonObject TownWorldMapUser( Call c )
		{
			StartProduction( c );
			FillOrders( c );
			JsonObject town = Town( c );
			return Ok( "user_town", town[ "user_town" ], "user_town_create_materials", town[ "user_town_create_materials" ],
				"user_town_proc_items", town[ "user_town_proc_items" ], "user_town_exchange_items", town[ "user_town_exchange_items" ] );
		}

		#endregion

		#region world map

		private JsonObject Progress( Call c, int quest_ui_id )
		{
			return (JsonObject)c.State[ "quests" ][ quest_ui_id.ToString() ];
		}

		private bool IsQuestCleared( Call c, int quest_ui_id )
		{
			JsonObject progress = Progress( c, quest_ui_id );
			return progress != null && I( progress[ "is_cleared" ] ) > 0;
		}

		private IEnumerable<JsonObject> StageQuests( int stage_id, int mode )
		{
			return m_master.Quests.Cast<JsonObject>()
				.Where( _q => I( _q[ "stage_id" ] ) == stage_id && I( _q[ "mode" ] ) == mode )
				.OrderBy( _q => I( _q[ "priority" ] ) );
		}

		/// <summary>
		/// A stage is NEW when it opens at the start or a cleared stage releases it, CLEAR once all
		/// its quests of the difficulty are cleared, COMPLETE when all their missions are too.
		/// </summary>
		private int StageClearFlag( Call c, JsonObject stage, int mode )
		{
			int stage_id = I( stage[ "id" ] );
			List<JsonObject> quests = StageQuests( stage_id, mode ).ToList();
			if( quests.Count == 0 ) return 0;
			bool open = (bool?)stage[ "open" ] == true;
			if( !open )
			{
				open = m_master.Stages.Cast<JsonObject>()
					.Where( _s => ( (JsonArray)_s[ "release_stage_ids" ] ).Select( I ).Contains( stage_id ) )
					.Any( _s => StageClearFlag( c, _s, mode ) >= 2 );
			}
			if( !open ) return 0;
			if( !quests.All( _q => IsQuestCleared( c, I( _q[ "quest_ui_id" ] ) ) ) ) return 1;
			bool complete = quests.All( _q =>
			{
				JsonObject p = Progress( c, I( _q[ "quest_ui_id" ] ) );
				return (bool)p[ "is_cleared_mission1" ] && (bool)p[ "is_cleared_mission2" ] && (bool)p[ "is_cleared_mission3" ];
			} );
			return complete ? 3 : 2;
		}

		private JsonObject StageAnswer( Call c, JsonObject stage )
		{
			JsonObject answer = (JsonObject)stage.DeepClone();
			answer.Remove( "open" );
			answer[ "clear_flag" ] = new JsonArray( StageClearFlag( c, stage, 0 ), StageClearFlag( c, stage, 1 ), StageClearFlag( c, stage, 2 ) );
			return answer;
		}

		private JsonObject GetStageDatas( Call c )
		{
			JsonObject game = (JsonObject)m_master.Get( "game" );
			int world_id = c.Int( "world_id" );
			JsonArray stages = Array( m_master.Stages.Cast<JsonObject>().Where( _s => I( _s[ "world_id" ] ) == world_id ).Select( _s => StageAnswer( c, _s ) ) );
			int cleared = ( (JsonObject)c.State[ "quests" ] ).Count( _p => I( _p.Value[ "is_cleared" ] ) > 0 );
			return Ok( "version", I( game[ "stage_datas_version" ] ), "stages", stages, "achievementClearCount", 0, "banner_info", game[ "banner_info" ],
				"guardrank_clear_count", cleared, "is_update_end_point", false, "is_update_end_point_hard", false );
		}

		/// <summary>
		/// A quest is playable when its stage is open and the quest before it in the stage is cleared.
		/// </summary>
		private JsonObject QuestAnswer( Call c, JsonObject quest )
		{
			int quest_ui_id = I( quest[ "quest_ui_id" ] );
			int stage_id = I( quest[ "stage_id" ] );
			int mode = I( quest[ "mode" ] );
			JsonObject stage = m_master.Stage( stage_id );
			List<JsonObject> siblings = StageQuests( stage_id, mode ).ToList();
			int index = siblings.FindIndex( _q => I( _q[ "quest_ui_id" ] ) == quest_ui_id );
			bool playable = stage != null && StageClearFlag( c, stage, mode ) > 0
				&& ( index <= 0 || IsQuestCleared( c, I( siblings[ index - 1 ][ "quest_ui_id" ] ) ) );
			JsonObject answer = (JsonObject)quest.DeepClone();
			foreach( string key in new[] { "mode", "reward_money", "drop_item_id" } ) answer.Remove( key );
			JsonObject progress = Progress( c, quest_ui_id );
			answer[ "is_playable" ] = playable;
			answer[ "is_cleared" ] = progress != null ? I( progress[ "is_cleared" ] ) : 0;
			answer[ "win_play_count" ] = progress != null ? I( progress[ "win_play_count" ] ) : 0;
			for( int m = 1; m <= 3; m++ )
			{
				answer[ "is_cleared_mission" + m ] = progress != null && (bool)progress[ "is_cleared_mission" + m ];
			}
			return answer;
		}

		private JsonObject GetQuestDatas( Call c )
		{
			int[] stage_ids = IntList( c.Str( "stage_ids" ) );
			int mode = c.Int( "battle_difficulty_mode" );
			JsonArray quests = Array( stage_ids.SelectMany( _id => StageQuests( _id, mode ) ).Select( _q => QuestAnswer( c, _q ) ) );
			JsonArray common = mode == 0 ? new JsonArray() : Array( stage_ids.SelectMany( _id => StageQuests( _id, 0 ) ).Select( _q => QuestAnswer( c, _q ) ) );
			return Ok( "quests", quests, "common_quests", common );
		}

		private JsonObject FindQuestData( Call c )
		{
			List<JsonObject> found = IntList( c.Str( "quest_ui_ids" ) ).Select( m_master.Quest ).Where( _q => _q != null ).ToList();
			return Ok( "quests", Array( found.Select( _q => QuestAnswer( c, _q ) ) ),
				"stage_ids", new JsonArray( found.Select( _q => (JsonNode)I( _q[ "stage_id" ] ) ).ToArray() ),
				"difficulties", new JsonArray( found.Select( _q => (JsonNode)I( _q[ "mode" ] ) ).ToArray() ) );
		}

		#endregion

		#region battle

		/// <summary>
		/// The player's side of a battle: one BattlePlayerUnit for each weapon in the deck.
		/// </summary>
		private JsonArray PlayerUnits( Call c, JsonObject deck )
		{
			JsonArray units = new JsonArray();
			IEnumerable<int> ids = ( (JsonArray)deck[ "cannon_user_weapon_ids" ] ).Concat( (JsonArray)deck[ "ground_user_weapon_ids" ] ).Select( I );
			foreach( int user_weapon_id in ids.Where( _id => _id != 0 ) )
			{
				JsonObject weapon = FindUserWeapon( c, user_weapon_id );
				if( weapon == null ) continue;
				units.Add( PlayerUnit( weapon, FindUserUnit( c, I( weapon[ "unit_id" ] ) ) ) );
			}
			return units;
		}

		/// <summary>
		/// GameClass.BattlePlayerUnit of a weapon and its unit (hp, attack and defence in thousandths); the
		/// master weapon's "battle" part adds the moves (speed, range, special motion).
		/// </summary>
		private JsonObject PlayerUnit( JsonObject weapon, JsonObject unit )
		{
			int user_weapon_id = I( weapon[ "id" ] );
			JsonObject master = m_master.Weapon( I( weapon[ "weapon_id" ] ) );
			JsonObject player = new JsonObject
			{
				[ "id" ] = unit != null ? I( unit[ "id" ] ) : 0,
				[ "unit_id" ] = I( weapon[ "unit_id" ] ),
				[ "user_weapon_id" ] = user_weapon_id,
				[ "weapon_id" ] = I( weapon[ "weapon_id" ] ),
				[ "weapon_level" ] = I( weapon[ "level" ] ),
				[ "weapon_type" ] = I( weapon[ "weapon_type" ] ),
				[ "level" ] = unit != null ? I( unit[ "level" ] ) : 1,
				[ "rarity" ] = I( weapon[ "rarity" ] ),
				[ "data_name" ] = (string)weapon[ "data_name" ],
				[ "job_type" ] = I( weapon[ "job_type" ] ),
				[ "category" ] = I( weapon[ "category" ] ),
				[ "gender" ] = I( weapon[ "gender" ] ),
				[ "arcana_type" ] = I( weapon[ "arcana_type" ] ),
				[ "hp" ] = I( weapon[ "hp_max" ] ) * 1000,
				[ "attack" ] = I( weapon[ "atk_max" ] ) * 1000,
				[ "defence" ] = I( weapon[ "def_max" ] ) * 1000,
				[ "anima_cost" ] = I( weapon[ "anima_cost" ] ),
				[ "search_target_type" ] = I( weapon[ "search_target_type" ] ),
				[ "atk_element_type" ] = I( weapon[ "atk_element_type" ] ),
				[ "atk_element_rate" ] = weapon[ "atk_element_rate" ]?.DeepClone(),
				[ "weaponPrefabPath" ] = "Units/" + (string)weapon[ "data_name" ] + "/" + (string)weapon[ "data_name" ],
				[ "weaponPrefabABPath" ] = "Units/" + (string)weapon[ "data_name" ],
				[ "weaponPrefabABName" ] = (string)weapon[ "data_name" ],
				[ "weaponIconABPath" ] = "IconUnit/Weapon/NAtlas/" + (string)weapon[ "data_name" ],
				[ "weaponIconABName" ] = (string)weapon[ "data_name" ],
				[ "unitIconABPath" ] = unit != null ? "IconUnit/Hero/NAtlas/" + (string)unit[ "data_name" ] : string.Empty,
				[ "unitIconABName" ] = unit != null ? (string)unit[ "data_name" ] : string.Empty,
			};
			if( master != null && master[ "battle" ] is JsonObject battle )
			{
				Merge( player, (JsonObject)battle.DeepClone() );
			}
			return player;
		}

		private JsonObject FindDeck( Call c, int deck_id )
		{
			JsonArray decks = (JsonArray)c.State[ "decks" ];
			return (JsonObject)( decks.FirstOrDefault( _d => I( _d[ "id" ] ) == deck_id )
				?? decks.FirstOrDefault( _d => I( _d[ "deck_id" ] ) == deck_id )
				?? decks.FirstOrDefault( _d => I( _d[ "id" ] ) == I( c.User[ "active_deck_id" ] ) ) );
		}

		/// <summary>
		/// Takes a quest's stamina (its recovery time starts when it was full): null, or the refusal to answer.
		/// </summary>
		private JsonObject SpendStamina( Call c, int need )
		{
			UpdateGenki( c );
			int genki = I( c.User[ "genki_point" ] );
			if( genki < need )
			{
				return Error( "STAMINA_SHORTAGE", "Stamina", "Not enough stamina." );
			}
			if( genki >= I( c.User[ "genki_point_max" ] ) )
			{
				c.State[ "genki_time" ] = UnixNow();
			}
			c.User[ "genki_point" ] = genki - need;
			UpdateGenki( c );
			return null;
		}

		private JsonObject StartWorldMapBattle( Call c )
		{
			int quest_ui_id = c.Int( "quest_ui_id" );
			JsonObject quest = m_master.Quest( quest_ui_id );
			if( quest == null || !(bool)QuestAnswer( c, quest )[ "is_playable" ] )
			{
				return Error( "CAN_NOT_PLAY_QUEST", "Quest", "This quest can't be played yet." );
			}
			JsonObject refused = SpendStamina( c, I( quest[ "need_stamina" ] ) );
			if( refused != null )
			{
				return refused;
			}

			int quest_battle_id = I( quest[ "quest_battle_id" ] );
			JsonObject battle = NewBattle( c, quest_ui_id, quest_battle_id, m_master.Battle( quest_battle_id.ToString() ) ?? new JsonObject() );
			battle[ "is_cleared" ] = IsQuestCleared( c, quest_ui_id ) ? 1 : 0;
			return Ok( "deck_id", c.State[ "battle" ][ "deck_id" ], "helper_user_id", c.Int( "helper_user_id" ), "quest_battle_id", quest_battle_id,
				"quest_ui_id", quest_ui_id, "genki", I( c.User[ "genki_point" ] ), "genki_time", I( c.User[ "genki_elapsed_time" ] ),
				"lockStageState", null, "battle_data", battle, "continue_cost", ContinueCost() );
		}

		/// <summary>
		/// Completes a battle of the master with the deck's units and the user's ship, and keeps it
		/// as the user's battle under way (state "battle").
		/// </summary>
		private JsonObject NewBattle( Call c, int quest_ui_id, int quest_battle_id, JsonObject battle )
		{
			JsonObject deck = FindDeck( c, battle[ "deck_id" ] != null ? I( battle[ "deck_id" ] ) : c.Int( "deck_id" ) );
			JsonObject cannon = (JsonObject)( (JsonArray)c.State[ "cannons" ][ "user_cannons" ] )[ 0 ];
			battle[ "cannonShip" ] = cannon[ "cannonShip" ]?.DeepClone();
			battle[ "cannonShipParam" ] = cannon[ "cannonShipLevel" ]?.DeepClone();
			battle[ "playerUnits" ] = deck != null ? PlayerUnits( c, deck ) : new JsonArray();
			battle[ "helperUnit" ] = null;
			c.State[ "battle" ] = new JsonObject
			{
				[ "quest_type" ] = c.Int( "quest_type" ),
				[ "quest_ui_id" ] = quest_ui_id,
				[ "quest_battle_id" ] = quest_battle_id,
				[ "deck_id" ] = deck != null ? I( deck[ "id" ] ) : 0,
				[ "helper_user_id" ] = c.Int( "helper_user_id" ),
				[ "battle_data" ] = battle,
			};
			return battle;
		}

		/// <summary>
		/// The opening's battle: the flashback battle of Data/battles.json with player_unit_count
		/// units made from the master weapons in turn (the opening plays them whoever owns them).
		/// </summary>
		private JsonObject FlashbackBattle( Call c )
		{
			JsonObject battle = m_master.Battle( "flashback" );
			if( battle == null )
			{
				return Error( "FAILED", "Battle", "No battle to replay." );
			}
			int count = I( battle[ "player_unit_count" ] );
			battle.Remove( "player_unit_count" );
			JsonArray units = new JsonArray();
			JsonArray weapons = m_master.Weapons;
			for( int i = 0; i < count; i++ )
			{
				JsonObject weapon = (JsonObject)weapons[ i % weapons.Count ].DeepClone();
				weapon[ "id" ] = 0;
				weapon[ "level" ] = I( weapon[ "level_max" ] );
				units.Add( PlayerUnit( weapon, m_master.Unit( I( weapon[ "unit_id" ] ) ) ) );
			}
			battle[ "playerUnits" ] = units;
			return Ok( "battle_data", battle );
		}

		private int ContinueCost()
		{
			return Math.Max( 1, I( m_master.Get( "game" )[ "serverParam" ][ "genki_cost" ] ) );
		}

		private JsonObject ResumeBattle( Call c )
		{
			JsonObject battle = c.State[ "battle" ] as JsonObject;
			if( battle == null )
			{
				return Error( "FAILED", "Battle", "No battle to resume." );
			}
			return Ok( "quest_type", battle[ "quest_type" ], "deck_id", battle[ "deck_id" ], "helper_user_id", battle[ "helper_user_id" ],
				"quest_battle_id", battle[ "quest_battle_id" ], "quest_ui_id", battle[ "quest_ui_id" ], "weapon_quest_id", 0,
				"battle_data", battle[ "battle_data" ], "continue_cost", ContinueCost() );
		}

		private JsonObject BattleContinue( Call c )
		{
			if( c.State[ "battle" ] == null )
			{
				return Error( "FAILED", "Battle", "No battle to continue." );
			}
			if( !SpendJewel( c, ContinueCost() ) )
			{
				return Error( "JEWEL_SHORTAGE", "Jewels", "Not enough jewels." );
			}
			return Ok( "present_jewel", I( c.User[ "present_jewel" ] ), "purchase_jewel", I( c.User[ "purchase_jewel" ] ) );
		}

		/// <summary>
		/// A won quest's progress and its Variable answer: each mission kept once cleared, else as
		/// reported; cleared (2 with every mission) and one more win.
		/// </summary>
		private static void CountWin( JsonObject progress, JsonObject variable, Func<int, bool> reported )
		{
			bool all = true;
			for( int m = 1; m <= 3; m++ )
			{
				bool before = (bool?)progress[ "is_cleared_mission" + m ] == true;
				bool done = before || reported( m );
				variable[ "is_cleared_mission" + m + "_before" ] = before;
				variable[ "is_cleared_mission" + m ] = done;
				progress[ "is_cleared_mission" + m ] = done;
				all &= done;
			}
			progress[ "is_cleared" ] = all ? 2 : 1;
			progress[ "win_play_count" ] = I( progress[ "win_play_count" ] ) + 1;
			variable[ "is_cleared" ] = I( progress[ "is_cleared" ] );
			variable[ "win_play_count" ] = I( progress[ "win_play_count" ] );
		}

		/// <summary>
		/// Marks the quest cleared (missions as reported) and returns the VariableWorldMapQuest and
		/// the stages whose flags changed.
		/// </summary>
		private JsonObject ClearQuest( Call c, int quest_ui_id, bool[] missions, out JsonArray changed_stages, out bool first_clear )
		{
			JsonObject quest = m_master.Quest( quest_ui_id );
			int mode = I( quest[ "mode" ] );
			Dictionary<int, int> before = m_master.Stages.Cast<JsonObject>().ToDictionary( _s => I( _s[ "id" ] ), _s => StageClearFlag( c, _s, mode ) );
			JsonObject progress = Progress( c, quest_ui_id );
			first_clear = progress == null || I( progress[ "is_cleared" ] ) == 0;
			if( progress == null )
			{
				progress = new JsonObject { [ "is_cleared" ] = 0, [ "win_play_count" ] = 0, [ "is_cleared_mission1" ] = false, [ "is_cleared_mission2" ] = false, [ "is_cleared_mission3" ] = false };
				c.State[ "quests" ][ quest_ui_id.ToString() ] = progress;
			}
			JsonObject variable = new JsonObject
			{
				[ "quest_ui_id" ] = quest_ui_id,
				[ "is_cleared_before" ] = I( progress[ "is_cleared" ] ),
				[ "is_first_clear" ] = first_clear,
			};
			CountWin( progress, variable, _m => missions != null && missions[ _m - 1 ] );

			changed_stages = new JsonArray();
			foreach( JsonObject stage in m_master.Stages.Cast<JsonObject>() )
			{
				int flag = StageClearFlag( c, stage, mode );
				if( flag != before[ I( stage[ "id" ] ) ] )
				{
					changed_stages.Add( new JsonObject { [ "stage_id" ] = I( stage[ "id" ] ), [ "clear_flag" ] = flag, [ "diffuculuty" ] = mode } );
				}
			}
			return variable;
		}

		/// <summary>
		/// The next quest of the same difficulty that is playable and not cleared (0 = none).
		/// </summary>
		private int NextPlayableQuest( Call c, int mode )
		{
			JsonObject next = m_master.Quests.Cast<JsonObject>()
				.Where( _q => I( _q[ "mode" ] ) == mode && !IsQuestCleared( c, I( _q[ "quest_ui_id" ] ) ) )
				.FirstOrDefault( _q => (bool)QuestAnswer( c, _q )[ "is_playable" ] );
			return next != null ? I( next[ "quest_ui_id" ] ) : 0;
		}

		private JsonObject WorldMapBattleResult( Call c )
		{
			JsonObject battle = c.State[ "battle" ] as JsonObject;
			int quest_ui_id = c.Int( "quest_ui_id" );
			if( battle == null || I( battle[ "quest_ui_id" ] ) != quest_ui_id )
			{
				return Error( "FAILED", "Battle", "This battle was not started." );
			}
			c.State[ "battle" ] = null;
			JsonObject quest = m_master.Quest( quest_ui_id );
			bool win = c.Flag( "is_win" );
			int[] unit_ids = IntList( c.Str( "user_unit_ids" ) );
			int unit_exp = win ? I( quest[ "add_unit_exp" ] ) : 0;
			int gold = win ? I( quest[ "reward_money" ] ) : 0;

			JsonArray result_units = AddUnitExp( c, unit_ids, unit_exp );
			c.User[ "money" ] = I( c.User[ "money" ] ) + gold;

			JsonArray drops = new JsonArray();
			JsonArray new_items = new JsonArray();
			JsonObject variable = null;
			JsonArray stages = new JsonArray();
			bool first_clear = false;
			int mode = I( quest[ "mode" ] );
			if( win )
			{
				int drop_id = I( quest[ "drop_item_id" ] );
				if( drop_id != 0 )
				{
					bool first_get = ( (JsonArray)c.State[ "items" ] ).All( _i => I( _i[ "item_id" ] ) != drop_id );
					JsonObject item = AddItem( c.State, drop_id, 1 );
					if( item != null )
					{
						drops.Add( new JsonObject { [ "item_id" ] = drop_id, [ "get_count" ] = 1, [ "treasure_box" ] = 1, [ "enemy_id" ] = 0, [ "drop_index" ] = 0, [ "is_first_get" ] = first_get } );
						new_items.Add( item.DeepClone() );
					}
				}
				bool[] missions = { c.Flag( "is_clear_mission1" ), c.Flag( "is_clear_mission2" ), c.Flag( "is_clear_mission3" ) };
				variable = ClearQuest( c, quest_ui_id, missions, out stages, out first_clear );
			}
			UpdateGenki( c );
			return Ok( "battleResultUser", c.User, "battleResultUnits", result_units, "dropItemInfo", drops, "unitExp", unit_exp,
				"difficultyBonusPer", 0, "userGold", gold, "new_item_list", new JsonObject { [ "userItems" ] = new_items }, "selled_money", 0,
				"new_quest_data", variable, "new_stage_data", stages, "cannon_data", new JsonArray(),
				"next_playable_quest_ui_id", win ? NextPlayableQuest( c, mode ) : quest_ui_id,
				"join_unit", new JsonArray(), "join_weapon", new JsonArray(), "scenario", null, "review_display_count", 0,
				"weaponLevelTable", m_master.Get( "game" )[ "weaponLevelTable" ], "weaponSoulMaterials", WeaponSoulMaterials() );
		}

		/// <summary>
		/// The level table's soul materials (WeaponLevelTable.WeaponMaterials rows), which the client
		/// puts in place of the table's own.
		/// </summary>
		private JsonNode WeaponSoulMaterials()
		{
			return m_master.Get( "game" )[ "weaponLevelTable" ][ "levels" ][ "weapon_materials" ];
		}

		/// <summary>
		/// The sortied units gain the exp: GameClass.BattleResultUnit (before and after) of each.
		/// </summary>
		private JsonArray AddUnitExp( Call c, int[] unit_ids, int unit_exp )
		{
			JsonArray result_units = new JsonArray();
			JsonArray units = (JsonArray)c.State[ "units" ];
			foreach( JsonObject unit in units.Cast<JsonObject>().Where( _u => unit_ids.Contains( I( _u[ "id" ] ) ) ) )
			{
				JsonObject before = (JsonObject)unit.DeepClone();
				unit[ "exp" ] = I( unit[ "exp" ] ) + unit_exp;
				unit[ "level" ] = Math.Min( Math.Max( 1, I( unit[ "level_max" ] ) ), UnitLevel( I( unit[ "exp" ] ) ) );
				result_units.Add( new JsonObject { [ "before" ] = before, [ "after" ] = unit.DeepClone(), [ "before_exp_bar_rate" ] = 0 } );
			}
			return result_units;
		}

		/// <summary>
		/// The level reached with a total exp, from the unit level table of Data/game.json.
		/// </summary>
		private int UnitLevel( int exp )
		{
			JsonArray rates = (JsonArray)m_master.Get( "game" )[ "unitParamRateTabel" ][ "param_rates" ];
			return rates.Where( _r => I( _r[ "need_total_exp" ] ) <= exp ).Select( _r => I( _r[ "level" ] ) ).DefaultIfEmpty( 1 ).Max();
		}

		private JsonObject WorldMapScenarioResult( Call c )
		{
			int quest_ui_id = c.Int( "quest_ui_id" );
			JsonObject quest = m_master.Quest( quest_ui_id );
			if( quest == null || I( quest[ "quest_battle_id" ] ) > 0 || !(bool)QuestAnswer( c, quest )[ "is_playable" ] )
			{
				return Error( "CAN_NOT_PLAY_QUEST", "Quest", "This quest can't be played yet." );
			}
			JsonObject variable = ClearQuest( c, quest_ui_id, new[] { true, true, true }, out JsonArray stages, out bool first_clear );
			return Ok( "user_belongings", VariableUser( c ), "new_quest_data", variable, "firstClearRewardFlag", first_clear,
				"next_playable_quest_ui_id", NextPlayableQuest( c, I( quest[ "mode" ] ) ), "new_stage_data", stages,
				"join_unit", new JsonArray(), "join_weapon", new JsonArray() );
		}

		/// <summary>
		/// A weapon quest of Data/game.json (GameClass.WeaponQuestInfo.WeaponQuest keys); its progress
		/// is kept with the world map's, by weapon_quest_id.
		/// </summary>
		private JsonObject WeaponQuest( int weapon_quest_id )
		{
			JsonArray quests = (JsonArray)m_master.Get( "game" )[ "weaponQuestInfo" ][ "weaponQuests" ];
			return (JsonObject)quests.FirstOrDefault( _q => I( _q[ "weapon_quest_id" ] ) == weapon_quest_id );
		}

		private JsonObject StartWeaponQuestBattle( Call c )
		{
			int weapon_quest_id = c.Int( "weapon_quest_id" );
			JsonObject quest = WeaponQuest( weapon_quest_id );
			if( quest == null || I( quest[ "quest_battle_id" ] ) == 0 || !(bool)quest[ "enable_flag" ] )
			{
				return Error( "CAN_NOT_PLAY_QUEST", "Quest", "This quest can't be played." );
			}
			JsonObject refused = SpendStamina( c, I( quest[ "need_stamina" ] ) );
			if( refused != null )
			{
				return refused;
			}

			int quest_battle_id = I( quest[ "quest_battle_id" ] );
			JsonObject battle = NewBattle( c, 0, quest_battle_id, m_master.Battle( quest_battle_id.ToString() ) ?? new JsonObject() );
			c.State[ "battle" ][ "weapon_quest_id" ] = weapon_quest_id;
			battle[ "is_cleared" ] = IsQuestCleared( c, weapon_quest_id ) ? 1 : 0;
			return Ok( "deck_id", c.State[ "battle" ][ "deck_id" ], "helper_user_id", c.Int( "helper_user_id" ), "quest_battle_id", quest_battle_id,
				"weapon_quest_id", weapon_quest_id, "genki", I( c.User[ "genki_point" ] ), "genki_time", I( c.User[ "genki_elapsed_time" ] ),
				"battle_data", battle, "continue_cost", ContinueCost() );
		}

		/// <summary>
		/// Ends the weapon quest's battle: a win gives the units exp, the quest's gold and clears it
		/// (missions as reported), returned as a ServerCache.VariableWeaponQuest.
		/// </summary>
		private JsonObject WeaponQuestBattleResult( Call c )
		{
			JsonObject battle = c.State[ "battle" ] as JsonObject;
			int weapon_quest_id = c.Int( "weapon_quest_id" );
			JsonObject quest = WeaponQuest( weapon_quest_id );
			if( battle == null || quest == null || I( battle[ "weapon_quest_id" ] ) != weapon_quest_id )
			{
				return Error( "FAILED", "Battle", "This battle was not started." );
			}
			c.State[ "battle" ] = null;
			bool win = c.Flag( "is_win" );
			int unit_exp = win ? I( quest[ "add_unit_exp" ] ) : 0;
			int gold = win ? I( quest[ "reward_money" ] ) : 0;
			JsonArray result_units = AddUnitExp( c, IntList( c.Str( "user_unit_ids" ) ), unit_exp );
			c.User[ "money" ] = I( c.User[ "money" ] ) + gold;

			JsonObject variable = null;
			if( win )
			{
				JsonObject progress = Progress( c, weapon_quest_id );
				if( progress == null )
				{
					progress = new JsonObject { [ "is_cleared" ] = 0, [ "win_play_count" ] = 0 };
					c.State[ "quests" ][ weapon_quest_id.ToString() ] = progress;
				}
				variable = new JsonObject { [ "weapon_quest_id" ] = weapon_quest_id, [ "is_cleared_before" ] = I( progress[ "is_cleared" ] ), [ "is_first_clear" ] = I( progress[ "is_cleared" ] ) == 0 };
				CountWin( progress, variable, _m => c.Flag( "is_clear_mission" + _m ) );
			}
			UpdateGenki( c );
			return Ok( "battleResultUser", c.User, "battleResultUnits", result_units, "dropItemInfo", new JsonArray(), "unitExp", unit_exp,
				"userGold", gold, "new_item_list", new JsonObject { [ "userItems" ] = new JsonArray() }, "selled_money", 0,
				"new_weapon_quest_data", variable, "scenario", null );
		}

		#endregion

		#region user

		private JsonObject RecoveryStaminaMax( Call c )
		{
			UpdateGenki( c );
			if( I( c.User[ "genki_point" ] ) >= I( c.User[ "genki_point_max" ] ) )
			{
				return Error( "LIMIT_OVER", "Stamina", "Stamina is already full." );
			}
			if( !SpendJewel( c, ContinueCost() ) )
			{
				return Error( "JEWEL_SHORTAGE", "Jewels", "Not enough jewels." );
			}
			c.User[ "genki_point" ] = I( c.User[ "genki_point" ] ) + I( c.User[ "genki_point_max" ] );
			UpdateGenki( c );
			return Ok( "stamina", I( c.User[ "genki_point" ] ), "purchase_jewel", I( c.User[ "purchase_jewel" ] ), "present_jewel", I( c.User[ "present_jewel" ] ) );
		}

		private JsonObject SetProfileInfo( Call c )
		{
			c.User[ "favorite_unit_id" ] = c.Int( "unit_user_id" );
			c.User[ "favorite_weapon_id" ] = c.Int( "weapon_user_id" );
			c.User[ "nickname" ] = c.Str( "nickname" );
			return Ok( "unit_user_id", c.Int( "unit_user_id" ), "weapon_user_id", c.Int( "weapon_user_id" ), "nickname", c.Str( "nickname" ) );
		}

		private JsonObject SetTutorialFlag( Call c )
		{
			int id = c.Int( "tutorial_id" );
			if( id <= 0 || id >= 63 )
			{
				return Error( "TUTORIAL_ERROR", "Tutorial", "Unknown tutorial." );
			}
			JsonObject tutorial = (JsonObject)c.State[ "tutorial" ];
			tutorial[ "flag" ] = (long)tutorial[ "flag" ] | ( 1L << id );
			return Ok( "tutorial_flag", tutorial );
		}

		private JsonObject GetUserPass( Call c )
		{
			string pass = Convert.ToHexString( System.Security.Cryptography.RandomNumberGenerator.GetBytes( 6 ) );
			c.User[ "export_pass" ] = pass;
			return Ok( "export_pass", pass );
		}

		/// <summary>
		/// The user a hand-over (export pass + user pass) names, other than the asking one.
		/// </summary>
		private JsonObject ExportTarget( Call c )
		{
			string export_pass = c.Str( "export_pass" ), user_pass = c.Str( "user_pass" );
			if( export_pass.Length == 0 ) return null;
			return m_store.All.FirstOrDefault( _s => _s != c.State && (string)_s[ "user" ][ "export_pass" ] == export_pass
				&& (string)_s[ "user" ][ "export_user_pass" ] == user_pass && I( _s[ "user" ][ "is_export" ] ) == 0 );
		}

		private JsonObject ExportUserCheck( Call c )
		{
			JsonObject target = ExportTarget( c );
			return target == null ? Error( "FAILED", "Hand-over", "The passwords don't match a user." ) : Ok( "export_user", target[ "user" ] );
		}

		/// <summary>
		/// The client keeps its own uid and restarts on it, so the moved user's state is bound to the
		/// asking uid (its move password used up); the old uid is marked exported.
		/// </summary>
		private JsonObject ExportExecute( Call c )
		{
			JsonObject target = ExportTarget( c );
			if( target == null )
			{
				return Error( "FAILED", "Hand-over", "The passwords don't match a user." );
			}
			JsonObject moved = (JsonObject)target.DeepClone();
			moved[ "guid" ] = c.Guid;
			moved[ "user" ][ "export_pass" ] = string.Empty;
			m_store.Add( c.Guid, moved );
			target[ "user" ][ "is_export" ] = 1;
			m_store.Save( (string)target[ "guid" ] );
			return Ok( "user", moved[ "user" ], "user_guid", c.Guid, "server_app_ver", I( m_master.Get( "game" )[ "server_app_ver" ] ) );
		}

		private JsonObject SetDecks( Call c )
		{
			JsonArray sent;
			try
			{
				sent = JsonNode.Parse( c.Str( "decks" ) ) as JsonArray;
			}
			catch( Exception )
			{
				sent = null;
			}
			if( sent == null )
			{
				return Error( "FAILED", "Deck", "The decks could not be read." );
			}
			JsonArray decks = (JsonArray)c.State[ "decks" ];
			foreach( JsonObject deck in sent.OfType<JsonObject>() )
			{
				JsonObject mine = (JsonObject)decks.FirstOrDefault( _d => I( _d[ "id" ] ) == I( deck[ "id" ] ) );
				if( mine == null ) continue;
				foreach( string key in new[] { "cannon_user_weapon_ids", "ground_user_weapon_ids" } )
				{
					JsonArray ids = deck[ key ] as JsonArray;
					if( ids != null && ids.Select( I ).All( _id => _id == 0 || FindUserWeapon( c, _id ) != null ) )
					{
						mine[ key ] = new JsonArray( ids.Select( _id => (JsonNode)I( _id ) ).ToArray() );
					}
				}
			}
			int selected = c.Int( "selected_user_deck_id" );
			if( decks.Any( _d => I( _d[ "id" ] ) == selected ) )
			{
				c.User[ "active_deck_id" ] = selected;
			}
			return Ok( "active_deck_id", I( c.User[ "active_deck_id" ] ), "decks", decks );
		}

		#endregion

		#region weapons, items, shop

		private JsonObject WeaponLevelUp( Call c )
		{
			JsonObject weapon = FindUserWeapon( c, c.Int( "id" ) );
			if( weapon == null || I( weapon[ "level" ] ) != c.Int( "now_level" ) )
			{
				return Error( "FAILED", "Weapon", "The weapon is not as the client thinks." );
			}
			if( I( weapon[ "level" ] ) >= I( weapon[ "level_max" ] ) )
			{
				return Error( "LIMIT_OVER", "Weapon", "The weapon is at its highest level." );
			}
			int next = I( weapon[ "level" ] ) + 1;
			JsonObject refused = SpendLevelCost( c, weapon, next, out JsonArray used );
			if( refused != null )
			{
				return refused;
			}
			weapon[ "level" ] = next;
			JsonObject answer = Ok( "user_belongings", VariableUser( c ), "use_item", used, "weapon", VariableWeapon( weapon ) );
			if( c.Path == "weapon_reinforce/tutorial_level_up" )
			{
				JsonObject tutorial = (JsonObject)c.State[ "tutorial" ];
				tutorial[ "flag" ] = (long)tutorial[ "flag" ] | ( 1L << 7 ); // Tutorial.eFlags.CLASS_POWERUP
				answer[ "tutorial_flag" ] = tutorial.DeepClone();
			}
			return answer;
		}

		private JsonObject SaleItem( Call c )
		{
			int item_id = c.Int( "item_id" ), count = c.Int( "sale_coutn" );
			JsonArray items = (JsonArray)c.State[ "items" ];
			JsonNode item = items.FirstOrDefault( _i => I( _i[ "item_id" ] ) == item_id );
			if( item == null || count <= 0 || I( item[ "count" ] ) < count )
			{
				return Error( "FAILED", "Sale", "You don't have that many." );
			}
			AddItem( c.State, item_id, -count );
			c.User[ "money" ] = I( c.User[ "money" ] ) + I( item[ "sale_price" ] ) * count;
			return Ok( "money", I( c.User[ "money" ] ), "user_items", new JsonArray( new JsonObject { [ "id" ] = item_id, [ "count" ] = I( item[ "count" ] ) } ),
				"user_town_storage_items", Town( c )[ "user_town_storage_items" ] );
		}

		/// <summary>
		/// No store can vouch for a receipt here, so no purchase is granted.
		/// </summary>
		private JsonObject BuyJewel( Call c )
		{
			Server.Log.WriteLine( "[GameServer] purchase refused (no store to check the receipt): " + c.Str( "product_id" ) );
			return Error( "FAILED", "Purchase", "The purchase could not be confirmed." );
		}

		#endregion

		#region gacha

		private JsonObject Gacha()
		{
			return (JsonObject)m_master.Get( "game" )[ "gacha" ];
		}

		/// <summary>
		/// One weapon from the gacha's list: the tutorial's draw is free and gives the first weapon
		/// not owned yet; a draw costs once_gacha_price jewels and gives one at random. A weapon
		/// already owned adds a capsule (ring) instead.
		/// </summary>
		private JsonObject DrawGacha( Call c )
		{
			JsonObject gacha = Gacha();
			int[] pool = ( (JsonArray)gacha[ "weapon_ids" ] ).Select( I ).Where( _id => m_master.Weapon( _id ) != null ).ToArray();
			if( pool.Length == 0 )
			{
				return Error( "FAILED", "Gacha", "Nothing to draw." );
			}
			int weapon_id;
			if( c.Path == "gacha/tutorial_draw" )
			{
				JsonObject tutorial = (JsonObject)c.State[ "tutorial" ];
				if( ( (long)tutorial[ "flag" ] & ( 1L << 3 ) ) != 0 ) // Tutorial.eFlags.GACHA
				{
					return Error( "TUTORIAL_ERROR", "Gacha", "The tutorial's draw was already made." );
				}
				tutorial[ "flag" ] = (long)tutorial[ "flag" ] | ( 1L << 3 );
				weapon_id = pool.Where( _id => FindUserWeaponByMaster( c, _id ) == null ).DefaultIfEmpty( pool[ 0 ] ).First();
			}
			else
			{
				if( !SpendJewel( c, I( gacha[ "once_gacha_price" ] ) ) )
				{
					return Error( "JEWEL_SHORTAGE", "Jewels", "Not enough jewels." );
				}
				weapon_id = pool[ Random.Shared.Next( pool.Length ) ];
			}
			JsonObject weapon = FindUserWeaponByMaster( c, weapon_id );
			bool overlap = weapon != null;
			JsonArray units = new JsonArray();
			if( overlap )
			{
				c.User[ "ring" ] = I( c.User[ "ring" ] ) + 1;
			}
			else
			{
				weapon = GiveWeapon( c, weapon_id, out JsonObject unit );
				if( unit != null )
				{
					units.Add( VariableUnit( unit ) );
				}
			}
			return Ok( "draw_weapons", new JsonArray( new JsonObject
				{
					[ "weapon_id" ] = weapon_id, [ "red_star" ] = false, [ "overlap" ] = overlap, [ "kizuna_level_up_count" ] = 0,
					[ "unit_level_limit_up_count" ] = 0, [ "add_capsule_count" ] = overlap ? 1 : 0,
				} ),
				"units", units,
				"weapons", new JsonArray( VariableWeapon( weapon ) ),
				"user_belongings", VariableUser( c ), "decks", c.State[ "decks" ], "bookmark_types", new JsonArray( I( m_master.Weapon( weapon_id )[ "rarity" ] ) >= 4 ? 1 : 0 ) );
		}

		#endregion

		#region friends, cannon ship

		private JsonObject FindUserById( int user_id )
		{
			return m_store.All.FirstOrDefault( _s => I( _s[ "user" ][ "id" ] ) == user_id );
		}

		private static JsonArray Follows( JsonObject state )
		{
			if( state[ "follow" ] == null ) state[ "follow" ] = new JsonArray();
			return (JsonArray)state[ "follow" ];
		}

		private static bool IsFollowing( JsonObject state, JsonObject target )
		{
			return Follows( state ).Any( _id => I( _id ) == I( target[ "user" ][ "id" ] ) );
		}

		/// <summary>
		/// GameClass.FriendData of another user, as the asking user sees them.
		/// </summary>
		private JsonObject FriendData( Call c, JsonObject target )
		{
			JsonArray units = (JsonArray)target[ "units" ], weapons = (JsonArray)target[ "weapons" ];
			JsonObject user = (JsonObject)target[ "user" ];
			JsonNode leader_unit = units.FirstOrDefault( _u => I( _u[ "id" ] ) == I( user[ "favorite_unit_id" ] ) ) ?? units.FirstOrDefault();
			JsonNode leader_weapon = weapons.FirstOrDefault( _w => I( _w[ "id" ] ) == I( user[ "favorite_weapon_id" ] ) ) ?? weapons.FirstOrDefault();
			int state = ( IsFollowing( c.State, target ) ? 1 : 0 ) + ( IsFollowing( target, c.State ) ? 2 : 0 );
			return new JsonObject
			{
				[ "user" ] = user.DeepClone(), [ "leader_unit" ] = leader_unit?.DeepClone(), [ "leader_weapon" ] = leader_weapon?.DeepClone(),
				[ "friend_state" ] = state, [ "user_friend_flag" ] = state == 3, [ "user_login_time" ] = Now(), [ "server_time" ] = Now(),
			};
		}

		private JsonObject FriendLists( Call c, JsonObject answer )
		{
			List<JsonObject> follow = m_store.All.Where( _s => IsFollowing( c.State, _s ) ).ToList();
			List<JsonObject> follower = m_store.All.Where( _s => IsFollowing( _s, c.State ) ).ToList();
			answer[ "follow_count" ] = follow.Count;
			answer[ "follower_count" ] = follower.Count;
			answer[ "follow_list" ] = Array( follow.Select( _s => FriendData( c, _s ) ) );
			answer[ "follower_list" ] = Array( follower.Select( _s => FriendData( c, _s ) ) );
			return answer;
		}

		private JsonObject FriendApply( Call c )
		{
			JsonObject target = FindUserById( c.Int( "target_user_id" ) );
			if( target == c.State )
			{
				return Error( "FRIEND_APPLY_SELF", "Friends", "You can't follow yourself." );
			}
			if( target == null )
			{
				return Error( "FAILED", "Friends", "No such user." );
			}
			if( !IsFollowing( c.State, target ) )
			{
				if( Follows( c.State ).Count >= I( m_master.Get( "game" )[ "userFriends" ][ "follow_max" ] ) )
				{
					return Error( "ERROR_FOLLOW_MAX", "Friends", "You follow as many users as you can." );
				}
				Follows( c.State ).Add( I( target[ "user" ][ "id" ] ) );
				m_store.Save( (string)target[ "guid" ] );
			}
			JsonObject answer = FriendLists( c, Ok() );
			if( !c.Flag( "is_need_data" ) )
			{
				answer.Remove( "follow_list" );
				answer.Remove( "follower_list" );
			}
			return answer;
		}

		/// <summary>
		/// Ends follower's following of followed (refuse: a follower of mine; dissolve: one I follow).
		/// </summary>
		private JsonObject FriendRemove( Call c, JsonObject follower, JsonObject followed )
		{
			if( follower == null || followed == null )
			{
				return Error( "FAILED", "Friends", "No such user." );
			}
			JsonArray follows = Follows( follower );
			JsonNode entry = follows.FirstOrDefault( _id => I( _id ) == I( followed[ "user" ][ "id" ] ) );
			if( entry != null )
			{
				follows.Remove( entry );
			}
			m_store.Save( (string)follower[ "guid" ] );
			JsonObject answer = FriendLists( c, Ok() );
			answer.Remove( "follow_count" );
			answer.Remove( "follower_count" );
			return answer;
		}

		private JsonObject SearchUser( Call c )
		{
			int code = c.Int( "user_code" );
			JsonObject target = m_store.All.FirstOrDefault( _s => I( _s[ "user" ][ "user_code" ] ) == code );
			return Ok( "target_user", target == null ? new JsonArray() : new JsonArray( FriendData( c, target ) ) );
		}

		private JsonObject CannonViewUpdate( Call c )
		{
			JsonObject cannons = (JsonObject)c.State[ "cannons" ];
			JsonObject cannon = (JsonObject)( (JsonArray)cannons[ "user_cannons" ] ).FirstOrDefault( _s => I( _s[ "cannon_id" ] ) == c.Int( "cannon_ship_id" ) );
			if( cannon == null )
			{
				return Error( "FAILED", "Ship", "No such ship." );
			}
			cannon[ "view_level_body" ] = c.Int( "lv_body" );
			cannon[ "view_level_air_tank" ] = c.Int( "lv_air_tank" );
			cannon[ "view_level_air_generator" ] = c.Int( "lv_air_generator" );
			cannon[ "view_level_cannon" ] = c.Int( "lv_cannon" );
			return Ok( "userCannonList", cannons );
		}

		#endregion

		#region rewards

		private JsonObject Home()
		{
			return (JsonObject)m_master.Get( "home" );
		}

		private static JsonObject VariableWeapon( JsonObject weapon )
		{
			return new JsonObject
			{
				[ "user_weapon_id" ] = I( weapon[ "id" ] ), [ "weapon_id" ] = I( weapon[ "weapon_id" ] ), [ "level" ] = I( weapon[ "level" ] ),
				[ "kizuna_skill_level" ] = I( weapon[ "kizuna_skill_level" ] ), [ "red_star" ] = (bool?)weapon[ "red_star" ] == true, [ "red_star_use_flag" ] = (bool?)weapon[ "red_star_use_flag" ] == true,
			};
		}

		private static JsonObject VariableUnit( JsonObject unit )
		{
			return new JsonObject { [ "user_unit_id" ] = I( unit[ "id" ] ), [ "unit_id" ] = I( unit[ "unit_id" ] ), [ "level" ] = I( unit[ "level" ] ), [ "level_max" ] = I( unit[ "level_max" ] ), [ "exp" ] = I( unit[ "exp" ] ) };
		}

		/// <summary>
		/// A weapon not held yet joins the user, and its hero with it when the hero is new (unit,
		/// else null).
		/// </summary>
		private JsonObject GiveWeapon( Call c, int weapon_id, out JsonObject unit )
		{
			JsonObject weapon = NewWeapon( c.State, weapon_id );
			( (JsonArray)c.State[ "weapons" ] ).Add( weapon );
			unit = null;
			if( FindUserUnit( c, I( weapon[ "unit_id" ] ) ) == null && m_master.Unit( I( weapon[ "unit_id" ] ) ) != null )
			{
				unit = m_master.Unit( I( weapon[ "unit_id" ] ) );
				unit[ "id" ] = NextId( c.State, "unit" );
				unit[ "level" ] = 1;
				unit[ "exp" ] = 0;
				( (JsonArray)c.State[ "units" ] ).Add( unit );
			}
			return weapon;
		}

		/// <summary>
		/// Town storage (user_town_storage_items) gains count of an item; production_type as the
		/// client's eProductionItemType.
		/// </summary>
		private JsonObject AddStorage( Call c, int item_id, int count, int production_type )
		{
			JsonArray storage = (JsonArray)Town( c )[ "user_town_storage_items" ];
			JsonObject stored = (JsonObject)storage.FirstOrDefault( _s => I( _s[ "item_id" ] ) == item_id );
			if( stored == null )
			{
				JsonObject item = m_master.Item( item_id );
				stored = new JsonObject { [ "item_id" ] = item_id, [ "item_type" ] = item != null ? I( item[ "item_type" ] ) : 0, [ "item_production_type" ] = production_type, [ "item_count" ] = 0 };
				storage.Add( stored );
			}
			stored[ "item_count" ] = Math.Max( 0, I( stored[ "item_count" ] ) + count );
			return stored;
		}

		private static int StorageCount( Call c, int item_id )
		{
			return I( ( (JsonArray)Town( c )[ "user_town_storage_items" ] ).FirstOrDefault( _s => I( _s[ "item_id" ] ) == item_id )?[ "item_count" ] );
		}

		private static int ItemCount( Call c, int item_id )
		{
			return I( ( (JsonArray)c.State[ "items" ] ).FirstOrDefault( _i => I( _i[ "item_id" ] ) == item_id )?[ "count" ] );
		}

		/// <summary>
		/// An empty GameClass.ReceiveReward of a kind (eAssetType) for Grant to fill.
		/// </summary>
		private static JsonObject NewReward( int type )
		{
			return new JsonObject
			{
				[ "origine_content_type" ] = type, [ "present_data" ] = new JsonArray(), [ "overlap_weapons" ] = new JsonArray(), [ "overflow_value" ] = 0,
				[ "user_data" ] = null, [ "items" ] = new JsonArray(), [ "unit" ] = new JsonArray(), [ "weapon" ] = new JsonArray(),
			};
		}

		/// <summary>
		/// Gives one reward (type = eAssetType: 1 item, 2 weapon, 3 coins, 4 jewels, 6 capsules, 7 town
		/// item) and notes it in the ReceiveReward; a weapon already held turns into a capsule.
		/// </summary>
		private void Grant( Call c, JsonObject reward, int type, int id, int value )
		{
			JsonObject user = c.User;
			switch( type )
			{
				case 1:
					JsonObject item = AddItem( c.State, id, value );
					if( item != null ) ( (JsonArray)reward[ "items" ] ).Add( new JsonObject { [ "id" ] = id, [ "count" ] = I( item[ "count" ] ) } );
					break;
				case 2:
					if( m_master.Weapon( id ) == null ) break;
					JsonObject held = FindUserWeaponByMaster( c, id );
					if( held != null )
					{
						user[ "ring" ] = I( user[ "ring" ] ) + 1;
						( (JsonArray)reward[ "overlap_weapons" ] ).Add( new JsonObject { [ "weapon_id" ] = id, [ "weaponData" ] = held.DeepClone(), [ "overlap" ] = true, [ "add_capsule_count" ] = 1 } );
						break;
					}
					JsonObject weapon = GiveWeapon( c, id, out JsonObject unit );
					( (JsonArray)reward[ "weapon" ] ).Add( weapon.DeepClone() );
					( (JsonArray)reward[ "overlap_weapons" ] ).Add( new JsonObject { [ "weapon_id" ] = id, [ "weaponData" ] = weapon.DeepClone(), [ "overlap" ] = false, [ "add_capsule_count" ] = 0 } );
					if( unit != null ) ( (JsonArray)reward[ "unit" ] ).Add( unit.DeepClone() );
					break;
				case 3: user[ "money" ] = I( user[ "money" ] ) + value; break;
				case 4: user[ "present_jewel" ] = I( user[ "present_jewel" ] ) + value; break;
				case 6: user[ "ring" ] = I( user[ "ring" ] ) + value; break;
				case 7: AddStorage( c, id, value, 0 ); break;
			}
			reward[ "user_data" ] = user.DeepClone();
		}

		#endregion

		#region home: presents, notices, achievements, login bonus, capsule shop

		/// <summary>
		/// The user's presents (GameClass.PresentData); a user starts with the welcome presents of
		/// Data/home.json.
		/// </summary>
		private JsonArray Presents( Call c )
		{
			if( c.State[ "presents" ] == null )
			{
				JsonArray presents = new JsonArray();
				foreach( JsonObject present in Home()[ "welcome_presents" ].AsArray().Select( _p => (JsonObject)_p.DeepClone() ) )
				{
					present[ "id" ] = NextId( c.State, "present" );
					present[ "create_date" ] = Now();
					present[ "received" ] = false;
					present[ "is_reparation" ] = false;
					presents.Add( present );
				}
				c.State[ "presents" ] = presents;
			}
			return (JsonArray)c.State[ "presents" ];
		}

		/// <summary>
		/// A serial code of Data/home.json, taken once a user: its present goes to the present box.
		/// </summary>
		private JsonObject CheckSerialCode( Call c )
		{
			JsonNode code = Home()[ "serial_codes" ].AsArray().FirstOrDefault( _s => (string)_s[ "code" ] == c.Str( "serial_code" ) );
			if( code == null )
			{
				return Error( "DB_ERROR_NOT_SERIAL_CODE", "Serial code", "This code isn't known." );
			}
			if( c.State[ "serial_codes_used" ] == null ) c.State[ "serial_codes_used" ] = new JsonArray();
			JsonArray used = (JsonArray)c.State[ "serial_codes_used" ];
			if( used.Any( _u => (string)_u == c.Str( "serial_code" ) ) )
			{
				return Error( "DB_ERROR_REGISTERED_SERIAL_CODE", "Serial code", "This code was already used." );
			}
			used.Add( c.Str( "serial_code" ) );
			JsonObject present = (JsonObject)code.DeepClone();
			present.Remove( "code" );
			present[ "id" ] = NextId( c.State, "present" );
			present[ "create_date" ] = Now();
			present[ "received" ] = false;
			present[ "is_reparation" ] = false;
			Presents( c ).Add( present );
			return Ok();
		}

		private JsonObject ReceivePresent( Call c )
		{
			int present_id = c.Int( "present_id" );
			JsonObject present = (JsonObject)Presents( c ).FirstOrDefault( _p => I( _p[ "id" ] ) == present_id );
			if( present == null || (bool)present[ "received" ] )
			{
				return Error( "PRESENT_FAILURE_RECEIVE", "Presents", "This present can't be received." );
			}
			JsonObject reward = NewReward( I( present[ "content_type" ] ) );
			Grant( c, reward, I( present[ "content_type" ] ), I( present[ "content_id" ] ), I( present[ "content_value" ] ) );
			present[ "received" ] = true;
			( (JsonArray)reward[ "present_data" ] ).Add( present.DeepClone() );
			return Ok( "receive_present_id", present_id, "receive_data", reward );
		}

		private JsonObject ReceivedPresentDelete( Call c )
		{
			JsonArray presents = Presents( c );
			foreach( JsonNode received in presents.Where( _p => (bool)_p[ "received" ] ).ToList() )
			{
				presents.Remove( received );
			}
			return Ok( "present_info", new JsonObject { [ "presentData" ] = presents.DeepClone() } );
		}

		private JsonObject GetNotice( Call c )
		{
			JsonNode notice = Home()[ "notices" ].AsArray().FirstOrDefault( _n => I( _n[ "information_id" ] ) == c.Int( "notice_id" ) );
			return notice == null ? Error( "FAILED", "Notice", "This notice is no longer shown." ) : Ok( "notice", notice );
		}

		/// <summary>
		/// GameClass.AchievementInfo: each achievement of Data/home.json with progress = quests
		/// cleared; CLEAR (1) once the goal is reached, REWARD_RECEIVED (2) once taken.
		/// </summary>
		private JsonObject AchievementInfo( Call c )
		{
			int cleared = ( (JsonObject)c.State[ "quests" ] ).Count( _p => I( _p.Value[ "is_cleared" ] ) > 0 );
			JsonArray received = c.State[ "achievements_received" ] as JsonArray ?? new JsonArray();
			JsonArray list = new JsonArray();
			foreach( JsonObject achievement in Home()[ "achievements" ].AsArray().Select( _a => (JsonObject)_a.DeepClone() ) )
			{
				int goal = I( achievement[ "goal_value" ] );
				achievement[ "progress_value" ] = Math.Min( goal, cleared );
				achievement[ "clear_flag" ] = received.Any( _id => I( _id ) == I( achievement[ "achievement_id" ] ) ) ? 2 : cleared >= goal ? 1 : 0;
				list.Add( achievement );
			}
			return new JsonObject
			{
				[ "achievements" ] = Array( list.Where( _a => I( _a[ "achievement_type" ] ) == 0 ) ),
				[ "weekly_achievements" ] = Array( list.Where( _a => I( _a[ "achievement_type" ] ) == 1 ) ),
			};
		}

		private JsonObject ReceiveAchievementReward( Call c )
		{
			string list = c.Str( "achievement_type" ) == "weekly" ? "weekly_achievements" : "achievements";
			JsonNode achievement = AchievementInfo( c )[ list ].AsArray().FirstOrDefault( _a => I( _a[ "achievement_id" ] ) == c.Int( "achievement_id" ) );
			if( achievement == null || I( achievement[ "clear_flag" ] ) != 1 )
			{
				return Error( "NOT_CLEAR_ACHIEVEMENT", "Achievements", "This achievement's reward can't be received." );
			}
			JsonObject reward = NewReward( I( achievement[ "reward_type" ] ) );
			Grant( c, reward, I( achievement[ "reward_type" ] ), I( achievement[ "reward_id" ] ), I( achievement[ "reward_value" ] ) );
			( (JsonArray)reward[ "present_data" ] ).Add( new JsonObject { [ "title" ] = (string)achievement[ "title" ], [ "content_type" ] = I( achievement[ "reward_type" ] ), [ "content_id" ] = I( achievement[ "reward_id" ] ), [ "content_value" ] = I( achievement[ "reward_value" ] ) } );
			if( c.State[ "achievements_received" ] == null ) c.State[ "achievements_received" ] = new JsonArray();
			( (JsonArray)c.State[ "achievements_received" ] ).Add( c.Int( "achievement_id" ) );
			return Ok( "achievement_info", AchievementInfo( c ), "reward_data", reward );
		}

		/// <summary>
		/// One reward of Data/home.json's login_bonus_rewards (by select_index) once each
		/// loginBonusIntervalSec.
		/// </summary>
		private JsonObject ReceiveLoginBonus( Call c )
		{
			JsonArray rewards = Home()[ "login_bonus_rewards" ].AsArray();
			int index = c.Int( "select_index" );
			int interval = I( m_master.Get( "game" )[ "loginBonusIntervalSec" ] );
			if( index < 0 || index >= rewards.Count )
			{
				return Error( "FAILED", "Login bonus", "No such reward." );
			}
			if( UnixNow() - (long?)c.State[ "login_bonus_time" ] < interval )
			{
				return Error( "TODAY_LIMIT_OVER", "Login bonus", "Today's login bonus was already received." );
			}
			c.State[ "login_bonus_time" ] = UnixNow();
			JsonNode chosen = rewards[ index ];
			JsonObject reward = NewReward( I( chosen[ "type" ] ) );
			Grant( c, reward, I( chosen[ "type" ] ), I( chosen[ "id" ] ), I( chosen[ "value" ] ) );
			return Ok( "present_result", reward, "loginBonus", new JsonObject { [ "loginBonusGetTime" ] = Now(), [ "loginBonusIntervalSec" ] = interval } );
		}

		/// <summary>
		/// CapsuleShopManager.ExchangePrize of Data/home.json with what is left for this user.
		/// </summary>
		private JsonArray CapsulePrizes( Call c )
		{
			JsonObject taken = c.State[ "capsule_taken" ] as JsonObject ?? new JsonObject();
			return Array( Home()[ "capsule_shop" ].AsArray().Select( _p =>
			{
				JsonObject prize = (JsonObject)_p.DeepClone();
				int left = Math.Max( 0, I( prize[ "exchange_max" ] ) - I( taken[ I( prize[ "id" ] ).ToString() ] ) );
				prize.Remove( "exchange_max" );
				prize[ "exchange_count" ] = left;
				prize[ "complete" ] = left == 0;
				return (JsonNode)prize;
			} ) );
		}

		/// <summary>
		/// Pays a prize with capsules (payment_type 2), jewels (3) or an item (4).
		/// </summary>
		private JsonObject ExchangePrize( Call c )
		{
			JsonNode prize = CapsulePrizes( c ).FirstOrDefault( _p => I( _p[ "id" ] ) == c.Int( "exchange_id" ) );
			if( prize == null || (bool)prize[ "complete" ] )
			{
				return Error( "NOT_FOUND_EXCHANGE_DATA", "Capsule shop", "This prize can't be exchanged." );
			}
			int price = I( prize[ "price" ] ), payment = I( prize[ "payment_type" ] ), pay_item = I( prize[ "payment_item_id" ] );
			if( payment == 3 ? !SpendJewel( c, price ) : payment == 2 ? I( c.User[ "ring" ] ) < price : ItemCount( c, pay_item ) < price )
			{
				return Error( payment == 3 ? "JEWEL_SHORTAGE" : "FAILED", "Capsule shop", "Not enough to pay for this prize." );
			}
			if( payment == 2 ) c.User[ "ring" ] = I( c.User[ "ring" ] ) - price;
			if( payment == 4 ) AddItem( c.State, pay_item, -price );
			JsonObject reward = NewReward( I( prize[ "product_type" ] ) );
			Grant( c, reward, I( prize[ "product_type" ] ), I( prize[ "target_id" ] ), I( prize[ "value" ] ) );
			( (JsonArray)reward[ "present_data" ] ).Add( new JsonObject { [ "title" ] = "Capsule shop", [ "content_type" ] = I( prize[ "product_type" ] ), [ "content_id" ] = I( prize[ "target_id" ] ), [ "content_value" ] = I( prize[ "value" ] ) } );
			if( payment == 4 ) ( (JsonArray)reward[ "items" ] ).Add( new JsonObject { [ "id" ] = pay_item, [ "count" ] = ItemCount( c, pay_item ) } );
			if( c.State[ "capsule_taken" ] == null ) c.State[ "capsule_taken" ] = new JsonObject();
			string key = I( prize[ "id" ] ).ToString();
			c.State[ "capsule_taken" ][ key ] = I( c.State[ "capsule_taken" ][ key ] ) + 1;
			return Ok( "reward_datas", reward, "exchange_item_list", CapsulePrizes( c ) );
		}

		/// <summary>
		/// Opens one more slot of the ship for its price in jewels: slot_type 1 an aerial slot (at
		/// most 2), 2 a ground slot (at most 5).
		/// </summary>
		private JsonObject UnlockShipSlot( Call c )
		{
			JsonObject cannons = (JsonObject)c.State[ "cannons" ];
			JsonObject cannon = (JsonObject)( (JsonArray)cannons[ "user_cannons" ] ).FirstOrDefault( _s => I( _s[ "cannon_id" ] ) == c.Int( "cannon_ship_id" ) );
			string kind = c.Int( "slot_type" ) == 1 ? "aerial" : c.Int( "slot_type" ) == 2 ? "ground" : null;
			if( cannon == null || kind == null )
			{
				return Error( "FAILED", "Ship", "No such ship or slot." );
			}
			if( I( cannon[ "unlock_" + kind + "_slot" ] ) >= ( kind == "aerial" ? 2 : 5 ) )
			{
				return Error( "LIMIT_OVER", "Ship", "Every slot is already open." );
			}
			if( !SpendJewel( c, I( cannon[ "unlock_" + kind + "_slot_price" ] ) ) )
			{
				return Error( "JEWEL_SHORTAGE", "Jewels", "Not enough jewels." );
			}
			cannon[ "unlock_" + kind + "_slot" ] = I( cannon[ "unlock_" + kind + "_slot" ] ) + 1;
			return Ok( "user_data", c.User, "userCannonList", cannons );
		}

		#endregion

		#region weapons and heroes: evolution, red star, cost liberation, bond, level cap

		/// <summary>
		/// Spends a level's coins and materials (the level's own and the weapon series' soul
		/// materials of weaponLevelTable); the error answer, nothing spent, when short.
		/// </summary>
		private JsonObject SpendLevelCost( Call c, JsonObject weapon, int next, out JsonArray used )
		{
			used = new JsonArray();
			JsonObject table = (JsonObject)m_master.Get( "game" )[ "weaponLevelTable" ];
			JsonNode level = ( (JsonArray)table[ "levels" ][ "level_datas" ] ).FirstOrDefault( _l => I( _l[ "level" ] ) == next );
			int coin = level != null ? I( level[ "need_coin" ] ) : 0;
			List<JsonNode> need = level != null ? ( (JsonArray)level[ "items" ] ).ToList() : new List<JsonNode>();
			need.AddRange( ( (JsonArray)table[ "levels" ][ "weapon_materials" ] ).Where( _m => I( _m[ "base_weapon_id" ] ) == I( weapon[ "base_id" ] ) && I( _m[ "level" ] ) == next )
				.SelectMany( _m => (JsonArray)_m[ "items" ] ) );
			if( I( c.User[ "money" ] ) < coin )
			{
				return Error( "MONEY_SHORTAGE", "Coins", "Not enough coins." );
			}
			if( need.GroupBy( _n => I( _n[ "item_id" ] ) ).Any( _g => ItemCount( c, _g.Key ) < _g.Sum( _n => I( _n[ "count" ] ) ) ) )
			{
				return Error( "FAILED", "Materials", "Not enough materials." );
			}
			c.User[ "money" ] = I( c.User[ "money" ] ) - coin;
			foreach( JsonNode n in need )
			{
				AddItem( c.State, I( n[ "item_id" ] ), -I( n[ "count" ] ) );
			}
			foreach( int item_id in need.Select( _n => I( _n[ "item_id" ] ) ).Distinct() )
			{
				used.Add( new JsonObject { [ "id" ] = item_id, [ "count" ] = ItemCount( c, item_id ) } );
			}
			return null;
		}

		/// <summary>
		/// The next level's cost buys the next weapon of the series (same base_id, the next rarity):
		/// it joins the user at that level with the old one's bonds, and takes its place in the decks.
		/// </summary>
		private JsonObject WeaponEvolution( Call c )
		{
			JsonObject weapon = FindUserWeapon( c, c.Int( "id" ) );
			if( weapon == null || I( weapon[ "level" ] ) != c.Int( "now_level" ) )
			{
				return Error( "FAILED", "Weapon", "The weapon is not as the client thinks." );
			}
			JsonObject next = m_master.Weapons.Cast<JsonObject>().Where( _w => I( _w[ "base_id" ] ) == I( weapon[ "base_id" ] ) && I( _w[ "rarity" ] ) > I( weapon[ "rarity" ] ) )
				.OrderBy( _w => I( _w[ "rarity" ] ) ).FirstOrDefault();
			if( next == null || FindUserWeaponByMaster( c, I( next[ "weapon_id" ] ) ) != null )
			{
				return Error( "LIMIT_OVER", "Weapon", "This weapon can't evolve further." );
			}
			JsonObject refused = SpendLevelCost( c, weapon, I( weapon[ "level" ] ) + 1, out JsonArray used );
			if( refused != null )
			{
				return refused;
			}
			JsonObject evolved = GiveWeapon( c, I( next[ "weapon_id" ] ), out JsonObject unit );
			evolved[ "level" ] = Math.Min( I( evolved[ "level_max" ] ), I( weapon[ "level" ] ) + 1 );
			foreach( string key in new[] { "kizuna_skill_level", "cost_hp", "cost_attack", "cost_defense", "red_star", "red_star_use_flag" }.Where( _k => weapon[ _k ] != null ) )
			{
				evolved[ key ] = weapon[ key ].DeepClone();
			}
			foreach( JsonNode deck in (JsonArray)c.State[ "decks" ] )
			{
				foreach( string key in new[] { "cannon_user_weapon_ids", "ground_user_weapon_ids" } )
				{
					deck[ key ] = new JsonArray( ( (JsonArray)deck[ key ] ).Select( I ).Select( _id => (JsonNode)( _id == I( weapon[ "id" ] ) ? I( evolved[ "id" ] ) : _id ) ).ToArray() );
				}
			}
			return Ok( "weapon", evolved, "decks", c.State[ "decks" ], "user_belongings", VariableUser( c ), "use_item", used );
		}

		/// <summary>
		/// Uses one item of a kind (ItemInfo.eItemType); the item's VariableItem after, or null
		/// when the user has none.
		/// </summary>
		private JsonObject UseItemOfType( Call c, int item_type )
		{
			JsonNode item = ( (JsonArray)c.State[ "items" ] ).FirstOrDefault( _i => I( _i[ "item_type" ] ) == item_type && I( _i[ "count" ] ) > 0 );
			if( item == null )
			{
				return null;
			}
			AddItem( c.State, I( item[ "item_id" ] ), -1 );
			return new JsonObject { [ "id" ] = I( item[ "item_id" ] ), [ "count" ] = I( item[ "count" ] ) };
		}

		/// <summary>
		/// A Legend Gear (LEGEND_GEAR, 10) gives the weapon its red star, shown at once.
		/// </summary>
		private JsonObject WeaponRequestRedStar( Call c )
		{
			JsonObject weapon = FindUserWeapon( c, c.Int( "id" ) );
			if( weapon == null || (bool?)weapon[ "red_star" ] == true )
			{
				return Error( "FAILED", "Weapon", "This weapon can't take a red star." );
			}
			JsonObject used = UseItemOfType( c, 10 );
			if( used == null )
			{
				return Error( "FAILED", "Materials", "Not enough materials." );
			}
			weapon[ "red_star" ] = true;
			weapon[ "red_star_use_flag" ] = true;
			return Ok( "weapon", VariableWeapon( weapon ), "use_item", used );
		}

		/// <summary>
		/// A red-star weapon switches between its two looks.
		/// </summary>
		private JsonObject WeaponStyleChange( Call c )
		{
			JsonObject weapon = FindUserWeapon( c, c.Int( "id" ) );
			if( weapon == null || (bool?)weapon[ "red_star" ] != true )
			{
				return Error( "FAILED", "Weapon", "This weapon has no other look." );
			}
			weapon[ "red_star_use_flag" ] = (bool?)weapon[ "red_star_use_flag" ] != true;
			return Ok( "weapon", VariableWeapon( weapon ) );
		}

		/// <summary>
		/// One more liberation of a parameter (type 1 hp, 2 attack, 3 defense) for the coins of
		/// weaponCostLiberationTable, while the weapon's rarity allows more.
		/// </summary>
		private JsonObject CostLiberation( Call c )
		{
			JsonObject weapon = FindUserWeapon( c, c.Int( "id" ) );
			string[] keys = { "cost_hp", "cost_attack", "cost_defense" }, lists = { "hp", "atk", "def" };
			int type = c.Int( "type" ) - 1;
			JsonNode rarity = weapon == null ? null : m_master.Get( "game" )[ "weaponCostLiberationTable" ][ "rarities" ].AsArray().FirstOrDefault( _r => I( _r[ "rarity" ] ) == I( weapon[ "rarity" ] ) );
			if( rarity == null || type < 0 || type > 2 )
			{
				return Error( "FAILED", "Weapon", "This weapon can't be liberated." );
			}
			JsonNode step = rarity[ lists[ type ] ].AsArray().FirstOrDefault( _s => I( _s[ "count" ] ) == I( weapon[ keys[ type ] ] ) + 1 );
			if( step == null || keys.Sum( _k => I( weapon[ _k ] ) ) >= I( rarity[ "liberation_max" ] ) )
			{
				return Error( "LIMIT_OVER", "Weapon", "No more liberation for this parameter." );
			}
			if( I( c.User[ "money" ] ) < I( step[ "need_coin" ] ) )
			{
				return Error( "MONEY_SHORTAGE", "Coins", "Not enough coins." );
			}
			c.User[ "money" ] = I( c.User[ "money" ] ) - I( step[ "need_coin" ] );
			weapon[ keys[ type ] ] = I( weapon[ keys[ type ] ] ) + 1;
			return Ok( "user_weapon_id", I( weapon[ "id" ] ), "cost_hp", I( weapon[ "cost_hp" ] ), "cost_attack", I( weapon[ "cost_attack" ] ),
				"cost_defense", I( weapon[ "cost_defense" ] ), "possession_money", I( c.User[ "money" ] ) );
		}

		/// <summary>
		/// A Bond Crystal (KIZUNA_GROWTH, 8) raises the weapon's bond skill one level, up to
		/// unitKizunaLevelMax.
		/// </summary>
		private JsonObject KizunaLevelUp( Call c )
		{
			JsonObject weapon = FindUserWeapon( c, c.Int( "id" ) );
			if( weapon == null || I( weapon[ "kizuna_skill_level" ] ) != c.Int( "kizuna_skill_lv" ) )
			{
				return Error( "FAILED", "Weapon", "The weapon is not as the client thinks." );
			}
			if( I( weapon[ "kizuna_skill_level" ] ) >= I( m_master.Get( "game" )[ "unitKizunaLevelMax" ] ) )
			{
				return Error( "LIMIT_OVER", "Weapon", "The bond is at its highest level." );
			}
			JsonObject used = UseItemOfType( c, 8 );
			if( used == null )
			{
				return Error( "FAILED", "Materials", "Not enough materials." );
			}
			weapon[ "kizuna_skill_level" ] = I( weapon[ "kizuna_skill_level" ] ) + 1;
			return Ok( "weapon", VariableWeapon( weapon ), "use_item", used );
		}

		/// <summary>
		/// A hero's option frame (option_index from 1) takes an option of unitOptions drawn at
		/// random, for one capsule (ring).
		/// </summary>
		private JsonObject SetUnitOption( Call c )
		{
			JsonObject unit = (JsonObject)( (JsonArray)c.State[ "units" ] ).FirstOrDefault( _u => I( _u[ "id" ] ) == c.Int( "user_unit_id" ) );
			JsonArray frames = unit?[ "unit_option" ] as JsonArray;
			JsonArray options = (JsonArray)m_master.Get( "game" )[ "unitOptions" ];
			int index = c.Int( "option_index" ) - 1;
			if( frames == null || index < 0 || index >= frames.Count || options.Count == 0 )
			{
				return Error( "FAILED", "Hero", "This hero has no such option frame." );
			}
			if( I( c.User[ "ring" ] ) < 1 )
			{
				return Error( "FAILED", "Capsules", "Not enough capsules." );
			}
			c.User[ "ring" ] = I( c.User[ "ring" ] ) - 1;
			frames[ index ] = I( options[ Random.Shared.Next( options.Count ) ][ "id" ] );
			return Ok( "user_unit_id", I( unit[ "id" ] ), "option_ids", frames, "ring", I( c.User[ "ring" ] ) );
		}

		/// <summary>
		/// A Limit Seal (RENDO_GROWTH, 9) raises the hero's level cap by its item_value.
		/// </summary>
		private JsonObject HeroLevelLimitBreak( Call c )
		{
			JsonObject unit = (JsonObject)( (JsonArray)c.State[ "units" ] ).FirstOrDefault( _u => I( _u[ "id" ] ) == c.Int( "id" ) );
			if( unit == null )
			{
				return Error( "FAILED", "Hero", "No such hero." );
			}
			JsonObject used = UseItemOfType( c, 9 );
			if( used == null )
			{
				return Error( "FAILED", "Materials", "Not enough materials." );
			}
			unit[ "level_max" ] = I( unit[ "level_max" ] ) + Math.Max( 1, I( m_master.Item( I( used[ "id" ] ) )[ "item_value" ] ) );
			return Ok( "unit", VariableUnit( unit ), "use_item", used );
		}

		#endregion

		#region debug battles

		/// <summary>
		/// Any battle of Data/battles.json by quest_battle_id, with no quest and no stamina.
		/// </summary>
		private JsonObject DebugQuestBattle( Call c )
		{
			int quest_battle_id = c.Int( "quest_battle_id" );
			JsonObject battle = m_master.Battle( quest_battle_id.ToString() );
			if( battle == null )
			{
				return Error( "FAILED", "Battle", "No such battle." );
			}
			battle = NewBattle( c, 0, quest_battle_id, battle );
			return Ok( "deck_id", c.State[ "battle" ][ "deck_id" ], "helper_user_id", c.Int( "helper_user_id" ), "quest_battle_id", quest_battle_id, "battle_data", battle );
		}

		/// <summary>
		/// Ends the debug battle; it gives nothing.
		/// </summary>
		private JsonObject DebugBattleResult( Call c )
		{
			JsonObject battle = c.State[ "battle" ] as JsonObject;
			if( battle == null || I( battle[ "quest_battle_id" ] ) != c.Int( "quest_battle_id" ) || I( battle[ "quest_ui_id" ] ) != 0 )
			{
				return Error( "FAILED", "Battle", "This battle was not started." );
			}
			c.State[ "battle" ] = null;
			return Ok( "battleResultUser", c.User, "battleResultUnits", new JsonArray(), "dropItemInfo", new JsonArray(), "unitExp", 0, "userGold", 0,
				"scenario", null, "firstClearRewardFlag", false, "new_item_list", new JsonObject { [ "userItems" ] = new JsonArray() }, "selled_money", 0, "fraud", string.Empty );
		}

		#endregion

		#region town: workshop, quests, medals, trading board, import shop

		private JsonObject TownMaster()
		{
			return (JsonObject)m_master.Get( "town" );
		}

		/// <summary>
		/// A trading-board order (UserTownExchangeItem) for slot order_num, the next of Data/town.json's
		/// exchange_orders in turn.
		/// </summary>
		private JsonObject NewExchangeOrder( Call c, int order_num )
		{
			JsonArray orders = TownMaster()[ "exchange_orders" ].AsArray();
			JsonObject order = (JsonObject)orders[ NextId( c.State, "exchange_order" ) % orders.Count ].DeepClone();
			order[ "order_num" ] = order_num;
			order[ "reserved_state" ] = 0;
			order[ "exchange_time" ] = Now();
			return order;
		}

		/// <summary>
		/// The trading board holds exchange_box_count orders of the town's level (slots 1..n); the
		/// import shop, when empty, Data/town.json's import_items.
		/// </summary>
		private void FillOrders( Call c )
		{
			JsonObject town = Town( c );
			JsonArray exchange = (JsonArray)town[ "user_town_exchange_items" ];
			int boxes = I( TownStatic()[ "town_params" ].AsArray().FirstOrDefault( _p => I( _p[ "level" ] ) == I( town[ "user_town" ][ "level" ] ) )?[ "exchange_box_count" ] );
			for( int order_num = 1; order_num <= boxes; order_num++ )
			{
				if( !exchange.Any( _e => I( _e[ "order_num" ] ) == order_num ) ) exchange.Add( NewExchangeOrder( c, order_num ) );
			}
			JsonArray imports = (JsonArray)town[ "user_town_import_items" ];
			if( imports.Count == 0 )
			{
				int order = 0;
				foreach( JsonObject item in TownMaster()[ "import_items" ].AsArray().Select( _i => (JsonObject)_i.DeepClone() ) )
				{
					item[ "order_num" ] = ++order;
					item[ "buy_count" ] = 0;
					imports.Add( item );
				}
			}
		}

		private JsonObject ExchangeOrder( Call c )
		{
			return (JsonObject)( (JsonArray)Town( c )[ "user_town_exchange_items" ] ).FirstOrDefault( _e => I( _e[ "order_num" ] ) == c.Int( "exchange_id" ) );
		}

		/// <summary>
		/// The order's goods leave the storage and the ship sails: the trade is ready after its
		/// ship_seconds.
		/// </summary>
		private JsonObject TradeExchangeItemReserved( Call c )
		{
			JsonObject order = ExchangeOrder( c );
			if( order == null || I( order[ "reserved_state" ] ) != 0 )
			{
				return Error( "NOT_FOUND_EXCHANGE_DATA", "Trading", "This order can't be taken." );
			}
			if( StorageCount( c, I( order[ "need_item_id" ] ) ) < I( order[ "need_item_count" ] ) )
			{
				return Error( "FAILED", "Trading", "Not enough goods in the warehouse." );
			}
			AddStorage( c, I( order[ "need_item_id" ] ), -I( order[ "need_item_count" ] ), 0 );
			order[ "reserved_state" ] = 1;
			order[ "exchange_time" ] = DateTime.Now.AddSeconds( I( order[ "ship_seconds" ] ) ).ToString( DATE_FORMAT );
			return Ok( "user_town_exchange_items", Town( c )[ "user_town_exchange_items" ], "user_town_storage_items", Town( c )[ "user_town_storage_items" ] );
		}

		/// <summary>
		/// A reserved order whose ship is back gives its item and town exp; a new order takes its slot.
		/// </summary>
		private JsonObject TradeExchangeItem( Call c )
		{
			JsonObject order = ExchangeOrder( c );
			if( order == null || I( order[ "reserved_state" ] ) != 1 )
			{
				return Error( "NOT_FOUND_EXCHANGE_DATA", "Trading", "This order was not reserved." );
			}
			if( DateTime.ParseExact( (string)order[ "exchange_time" ], DATE_FORMAT, null ) > DateTime.Now )
			{
				return Error( "NOT_ELAPSED_TIME", "Trading", "The ship is not back yet." );
			}
			JsonObject reward = NewReward( 1 );
			Grant( c, reward, 1, I( order[ "item_id" ] ), I( order[ "item_count" ] ) );
			AddTownExp( c, I( order[ "add_town_exp" ] ) );
			JsonArray exchange = (JsonArray)Town( c )[ "user_town_exchange_items" ];
			exchange[ exchange.IndexOf( order ) ] = NewExchangeOrder( c, I( order[ "order_num" ] ) );
			FillOrders( c );
			JsonObject town = Town( c );
			return Ok( "reward_data", reward, "user_town", town[ "user_town" ], "user_town_create_materials", town[ "user_town_create_materials" ],
				"user_town_storage_items", town[ "user_town_storage_items" ], "user_town_exchange_items", exchange,
				"user_town_resident_count", I( town[ "user_town_resident_count" ] ), "levelup_info", null );
		}

		/// <summary>
		/// An order not under way is thrown away for a new one, paying cost jewels (0 = free).
		/// </summary>
		private JsonObject ReplaceExchangeOrder( Call c, int cost )
		{
			JsonObject order = ExchangeOrder( c );
			if( order == null || I( order[ "reserved_state" ] ) != 0 )
			{
				return Error( "NOT_FOUND_EXCHANGE_DATA", "Trading", "This order can't be replaced." );
			}
			if( !SpendJewel( c, cost ) )
			{
				return Error( "JEWEL_SHORTAGE", "Jewels", "Not enough jewels." );
			}
			JsonArray exchange = (JsonArray)Town( c )[ "user_town_exchange_items" ];
			exchange[ exchange.IndexOf( order ) ] = NewExchangeOrder( c, I( order[ "order_num" ] ) );
			JsonObject answer = Ok( "user_town_exchange_items", exchange );
			if( c.Path.EndsWith( "use_funditem" ) ) answer[ "user" ] = c.User.DeepClone();
			return answer;
		}

		/// <summary>
		/// The divination: each source item gives up its count, the target item gains one.
		/// </summary>
		private JsonObject ExchangeArcana( Call c )
		{
			JsonObject param;
			try
			{
				param = JsonNode.Parse( c.Str( "param_json" ) ) as JsonObject;
			}
			catch( Exception )
			{
				param = null;
			}
			JsonArray sources = param?[ "src_items" ] as JsonArray;
			int target = param != null ? I( param[ "target_item_id" ] ) : 0;
			if( sources == null || m_master.Item( target ) == null || sources.GroupBy( _s => I( _s[ "item_id" ] ) ).Any( _g => ItemCount( c, _g.Key ) < _g.Sum( _s => I( _s[ "item_cnt" ] ) ) ) )
			{
				return Error( "FAILED", "Divination", "The items to give are not held." );
			}
			foreach( JsonNode source in sources )
			{
				AddItem( c.State, I( source[ "item_id" ] ), -I( source[ "item_cnt" ] ) );
			}
			AddItem( c.State, target, 1 );
			return Ok( "item_datas", Array( sources.Select( _s => I( _s[ "item_id" ] ) ).Append( target ).Distinct()
				.Select( _id => (JsonNode)new JsonObject { [ "id" ] = _id, [ "count" ] = ItemCount( c, _id ) } ) ) );
		}

		/// <summary>
		/// The import shop sells an item into the warehouse for user items, import_buy_count_max
		/// times each.
		/// </summary>
		private JsonObject BuyTownImportItem( Call c )
		{
			JsonObject town = Town( c );
			JsonObject import = (JsonObject)( (JsonArray)town[ "user_town_import_items" ] ).FirstOrDefault( _i => I( _i[ "order_num" ] ) == c.Int( "import_id" ) );
			if( import == null )
			{
				return Error( "NOT_FOUND_EXCHANGE_DATA", "Shop", "This item is not for sale." );
			}
			if( I( import[ "buy_count" ] ) >= I( town[ "user_town" ][ "import_buy_count_max" ] ) )
			{
				return Error( "LIMIT_OVER", "Shop", "This item is sold out." );
			}
			int need_id = I( import[ "need_item_id" ] );
			if( ItemCount( c, need_id ) < I( import[ "need_item_count" ] ) )
			{
				return Error( "FAILED", "Shop", "Not enough items to pay." );
			}
			AddItem( c.State, need_id, -I( import[ "need_item_count" ] ) );
			AddStorage( c, I( import[ "item_id" ] ), 1, 0 );
			import[ "buy_count" ] = I( import[ "buy_count" ] ) + 1;
			return Ok( "user_items", Array( ( (JsonArray)c.State[ "items" ] ).Where( _i => I( _i[ "item_id" ] ) == need_id ) ),
				"user_town_storage_items", town[ "user_town_storage_items" ], "user_town_import_items", town[ "user_town_import_items" ], "tutorial_flag", c.State[ "tutorial" ] );
		}

		/// <summary>
		/// A new import list for exchange_update_item_count jewels.
		/// </summary>
		private JsonObject ChangeTownImportItem( Call c )
		{
			JsonObject town = Town( c );
			if( !SpendJewel( c, I( town[ "user_town" ][ "exchange_update_item_count" ] ) ) )
			{
				return Error( "JEWEL_SHORTAGE", "Jewels", "Not enough jewels." );
			}
			( (JsonArray)town[ "user_town_import_items" ] ).Clear();
			FillOrders( c );
			town[ "user_town" ][ "shop_register_time" ] = DateTime.Now.AddHours( 6 ).ToString( DATE_FORMAT );
			return Ok( "user", c.User, "user_town", town[ "user_town" ], "user_town_import_items", town[ "user_town_import_items" ] );
		}

		/// <summary>
		/// The tutorial's building (one of town_buildings) joins the town at level 1.
		/// </summary>
		private JsonObject AddTutorialBuilding( Call c )
		{
			JsonObject town = Town( c );
			int building_id = c.Int( "building_id" );
			if( !TownStatic()[ "town_buildings" ].AsArray().Any( _b => I( _b[ "id" ] ) == building_id ) )
			{
				return Error( "FAILED", "Town", "No such building." );
			}
			JsonArray buildings = (JsonArray)town[ "user_town_buildings" ];
			JsonNode building = buildings.FirstOrDefault( _b => I( _b[ "building_id" ] ) == building_id );
			if( building == null )
			{
				building = new JsonObject { [ "building_id" ] = building_id, [ "level" ] = 1, [ "level_sub" ] = 0 };
				buildings.Add( building );
			}
			return Ok( "user_town_building", building, "user_town_unit_actions", town[ "user_town_unit_actions" ], "user_town_quests", town[ "user_town_quests" ] );
		}

		/// <summary>
		/// A town quest is done when the warehouse holds its goods: they are handed over and its
		/// rewards given (TOWN_BUILDING 1 adds the building).
		/// </summary>
		private JsonObject TownCheckQuest( Call c )
		{
			JsonObject town = Town( c );
			JsonObject quest = (JsonObject)( (JsonArray)town[ "user_town_quests" ] ).FirstOrDefault( _q => I( _q[ "quest_id" ] ) == c.Int( "quest_id" ) );
			if( quest == null || (bool?)quest[ "quest_clear_flag" ] == true )
			{
				return Error( "FAILED", "Town", "No such quest is open." );
			}
			JsonArray need = quest[ "need_items" ] as JsonArray ?? new JsonArray();
			if( need.Any( _n => StorageCount( c, I( _n[ "need_item_id" ] ) ) < I( _n[ "need_item_count" ] ) ) )
			{
				return Error( "FAILED", "Town", "The warehouse doesn't hold what the quest asks for." );
			}
			foreach( JsonNode n in need )
			{
				AddStorage( c, I( n[ "need_item_id" ] ), -I( n[ "need_item_count" ] ), 0 );
			}
			quest[ "quest_clear_flag" ] = true;
			JsonArray buildings = (JsonArray)town[ "user_town_buildings" ];
			foreach( JsonNode reward in ( quest[ "rewards" ] as JsonArray ?? new JsonArray() ).Where( _r => I( _r[ "quest_reward_type" ] ) == 1 ) )
			{
				if( !buildings.Any( _b => I( _b[ "building_id" ] ) == I( reward[ "quest_reward_id" ] ) ) )
				{
					buildings.Add( new JsonObject { [ "building_id" ] = I( reward[ "quest_reward_id" ] ), [ "level" ] = 1, [ "level_sub" ] = 0 } );
				}
			}
			return Ok( "user_items", new JsonArray(), "user_town_areas", town[ "user_town_areas" ], "user_town_buildings", buildings,
				"user_town_storage_items", town[ "user_town_storage_items" ], "user_town_unit_actions", town[ "user_town_unit_actions" ],
				"user_town_quests", town[ "user_town_quests" ], "user_presents", new JsonObject { [ "presentData" ] = Presents( c ).DeepClone() } );
		}

		/// <summary>
		/// The workshop (a building of type 2) starts one of its town_processed_items: its goods
		/// leave the warehouse (a shortfall paid with funditem_cost jewels each when
		/// is_use_special_item), and it finishes create_time seconds after the one before it.
		/// </summary>
		private JsonObject TownStartProcItem( Call c )
		{
			JsonObject town = Town( c );
			int building_id = c.Int( "building_id" ), item_id = c.Int( "item_id" );
			JsonObject building = (JsonObject)( (JsonArray)town[ "user_town_buildings" ] ).FirstOrDefault( _b => I( _b[ "building_id" ] ) == building_id );
			JsonNode recipe = TownStatic()[ "town_processed_items" ].AsArray().FirstOrDefault( _p => I( _p[ "building_id" ] ) == building_id && I( _p[ "item_id" ] ) == item_id );
			if( building == null || recipe == null || I( recipe[ "release_town_level" ] ) > I( town[ "user_town" ][ "level" ] ) )
			{
				return Error( "FAILED", "Town", "This building can't make that." );
			}
			JsonArray making = (JsonArray)town[ "user_town_proc_items" ];
			List<JsonNode> queue = making.Where( _p => I( _p[ "building_id" ] ) == building_id ).ToList();
			JsonNode level = TownStatic()[ "town_buildings_level_params" ].AsArray().FirstOrDefault( _p => I( _p[ "building_id" ] ) == building_id && I( _p[ "level" ] ) == I( building[ "level" ] ) );
			if( queue.Count >= Math.Max( 1, I( level?[ "production_max" ] ) ) )
			{
				return Error( "LIMIT_OVER", "Town", "The workshop is full." );
			}
			JsonArray need = recipe[ "need_items" ].AsArray();
			int jewels = need.Sum( _n => Math.Max( 0, I( _n[ "item_num" ] ) - StorageCount( c, I( _n[ "item_id" ] ) ) ) * I( _n[ "funditem_cost" ] ) );
			if( jewels > 0 && !c.Flag( "is_use_special_item" ) )
			{
				return Error( "FAILED", "Town", "Not enough goods in the warehouse." );
			}
			if( !SpendJewel( c, jewels ) )
			{
				return Error( "JEWEL_SHORTAGE", "Jewels", "Not enough jewels." );
			}
			foreach( JsonNode n in need )
			{
				AddStorage( c, I( n[ "item_id" ] ), -I( n[ "item_num" ] ), 0 );
			}
			DateTime start = queue.Select( _p => DateTime.ParseExact( (string)_p[ "finish_date" ], DATE_FORMAT, null ) ).Append( DateTime.Now ).Max();
			JsonObject item = m_master.Item( item_id );
			making.Add( new JsonObject
			{
				[ "building_id" ] = building_id, [ "item_id" ] = item_id, [ "sprite_name" ] = item != null ? (string)item[ "sprite_name" ] : string.Empty,
				[ "finish_date" ] = start.AddSeconds( I( recipe[ "create_time" ] ) ).ToString( DATE_FORMAT ),
			} );
			return Ok( "user", c.User, "user_town_proc_items", making, "user_town_storage_items", town[ "user_town_storage_items" ] );
		}

		/// <summary>
		/// The building's finished goods go to the warehouse, one town exp each.
		/// </summary>
		private JsonObject TownCollectProcItem( Call c )
		{
			JsonObject town = Town( c );
			JsonArray making = (JsonArray)town[ "user_town_proc_items" ];
			List<JsonNode> done = making.Where( _p => I( _p[ "building_id" ] ) == c.Int( "building_id" )
				&& DateTime.ParseExact( (string)_p[ "finish_date" ], DATE_FORMAT, null ) <= DateTime.Now ).ToList();
			if( done.Count == 0 )
			{
				return Error( "FAILED", "Town", "Nothing is ready yet." );
			}
			foreach( JsonNode entry in done )
			{
				AddStorage( c, I( entry[ "item_id" ] ), 1, 0 );
				making.Remove( entry );
			}
			AddTownExp( c, done.Count );
			return Ok( "add_town_exp", done.Count, "user_town", town[ "user_town" ], "user_town_storage_items", town[ "user_town_storage_items" ],
				"user_town_proc_items", making, "user_town_resident_count", I( town[ "user_town_resident_count" ] ), "levelup_info", null );
		}

		/// <summary>
		/// The building's first item still in the making (the one its menu shows; a material
		/// building makes one at a time) finishes now, at the client's price: one jewel for each whole
		/// town_time_crunch_seconds still to wait, plus one.
		/// </summary>
		private JsonObject TownTimeCut( Call c )
		{
			JsonArray making = (JsonArray)Town( c )[ "user_town_proc_items" ];
			JsonNode waiting = making.Concat( (JsonArray)Town( c )[ "user_town_create_materials" ] ).FirstOrDefault( _p => I( _p[ "building_id" ] ) == c.Int( "building_id" )
				&& DateTime.ParseExact( (string)_p[ "finish_date" ], DATE_FORMAT, null ) > DateTime.Now );
			if( waiting == null )
			{
				return Error( "FAILED", "Town", "Nothing is being made." );
			}
			int seconds = (int)Math.Ceiling( ( DateTime.ParseExact( (string)waiting[ "finish_date" ], DATE_FORMAT, null ) - DateTime.Now ).TotalSeconds );
			if( !SpendJewel( c, seconds / Math.Max( 1, I( TownStatic()[ "town_time_crunch_seconds" ] ) ) + 1 ) )
			{
				return Error( "JEWEL_SHORTAGE", "Jewels", "Not enough jewels." );
			}
			waiting[ "finish_date" ] = Now();
			return Ok( "user", c.User, "user_town_proc_items", making );
		}

		/// <summary>
		/// A town unit's action that carries a medal (medal_type 1..3) gives it to the unit, with one
		/// town exp; a unit holding all three gets its medal object.
		/// </summary>
		private JsonObject TownCollectUnitMedal( Call c )
		{
			JsonObject town = Town( c );
			int unit_id = c.Int( "unit_id" );
			JsonObject action = (JsonObject)( (JsonArray)town[ "user_town_unit_actions" ] ).FirstOrDefault( _a => I( _a[ "id" ] ) == c.Int( "action_id" ) && I( _a[ "unit_id" ] ) == unit_id );
			if( action == null || I( action[ "medal_type" ] ) == 0 )
			{
				return Error( "FAILED", "Town", "No medal to collect here." );
			}
			JsonArray medals = (JsonArray)town[ "user_unit_medal_datas" ];
			if( !medals.Any( _m => I( _m[ "unit_id" ] ) == unit_id && I( _m[ "medal_type" ] ) == I( action[ "medal_type" ] ) ) )
			{
				medals.Add( new JsonObject { [ "unit_id" ] = unit_id, [ "medal_type" ] = I( action[ "medal_type" ] ) } );
			}
			action[ "medal_type" ] = 0;
			AddTownExp( c, 1 );
			bool complete = medals.Count( _m => I( _m[ "unit_id" ] ) == unit_id ) >= 3;
			JsonArray objects = (JsonArray)town[ "user_town_medal_objects" ];
			if( complete && !objects.Any( _o => I( _o[ "unit_id" ] ) == unit_id ) )
			{
				objects.Add( new JsonObject { [ "unit_id" ] = unit_id, [ "object_id" ] = unit_id, [ "object_name" ] = (string)action[ "name" ] ?? string.Empty, [ "object_set_flag" ] = false } );
			}
			return Ok( "user_town", town[ "user_town" ], "get_exp", 1, "is_comp_flag", complete, "new_user_data", c.User, "user_town_medal_objects", objects,
				"user_unit_medal_datas", medals, "user_town_resident_count", I( town[ "user_town_resident_count" ] ), "levelup_info", null );
		}

		#endregion
	}
}
