// Stands in for the game's server: the master data (units, weapons, items, stages, quests, battles,
// town, the new user's belongings) read from the JSON files under Data/.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Data/<name>.json, each read once (a // line at the top says what the file holds). The keys
	/// are the client's field names.
	/// </summary>
	public class MasterData
	{
		private readonly Dictionary<string, JsonNode> m_files = new Dictionary<string, JsonNode>();

		public static MasterData Load( string dir )
		{
			MasterData data = new MasterData();
			foreach( string file in Directory.GetFiles( dir, "*.json" ) )
			{
				data.m_files[ Path.GetFileNameWithoutExtension( file ) ] = JsonNode.Parse( File.ReadAllText( file ), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip } );
			}
			return data;
		}

		/// <summary>
		/// A copy of the file's content (answers may change it freely).
		/// </summary>
		public JsonNode Get( string name )
		{
			return m_files.TryGetValue( name, out JsonNode node ) ? node.DeepClone() : null;
		}

		public JsonArray Units { get { return (JsonArray)m_files[ "units" ]; } }
		public JsonArray Weapons { get { return (JsonArray)m_files[ "weapons" ]; } }
		public JsonArray Items { get { return (JsonArray)m_files[ "items" ]; } }
		public JsonArray Stages { get { return (JsonArray)m_files[ "stages" ]; } }
		public JsonArray Quests { get { return (JsonArray)m_files[ "quests" ]; } }

		public JsonObject Unit( int unit_id ) { return Find( Units, "unit_id", unit_id ); }
		public JsonObject Weapon( int weapon_id ) { return Find( Weapons, "weapon_id", weapon_id ); }
		public JsonObject Item( int item_id ) { return Find( Items, "item_id", item_id ); }
		public JsonObject Stage( int stage_id ) { return Find( Stages, "id", stage_id ); }
		public JsonObject Quest( int quest_ui_id ) { return Find( Quests, "quest_ui_id", quest_ui_id ); }

		/// <summary>
		/// The battle (GameClass.BattleData without the player's side) of a quest_battle_id (or
		/// "flashback").
		/// </summary>
		public JsonObject Battle( string key )
		{
			JsonObject battles = (JsonObject)m_files[ "battles" ];
			JsonNode battle = battles[ key ];
			return battle != null ? (JsonObject)battle.DeepClone() : null;
		}

		private static JsonObject Find( JsonArray list, string key, int id )
		{
			JsonNode found = list.FirstOrDefault( _node => (int)_node[ key ] == id );
			return found != null ? (JsonObject)found.DeepClone() : null;
		}
	}
}
