// Stands in for the game's server: each user's state (user, units, weapons, decks, items, town,
// quest progress), kept in memory and saved to <dataDir>/users/<guid>.json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class UserStore
	{
		private readonly string m_dir;
		private readonly Dictionary<string, JsonObject> m_users = new Dictionary<string, JsonObject>();

		public UserStore( string dataDir )
		{
			m_dir = Path.Combine( dataDir, "users" );
			Directory.CreateDirectory( m_dir );
			foreach( string file in Directory.GetFiles( m_dir, "*.json" ) )
			{
				m_users[ Path.GetFileNameWithoutExtension( file ) ] = (JsonObject)JsonNode.Parse( File.ReadAllText( file ) );
			}
		}

		/// <summary>
		/// The user's state, or null for a guid never made here.
		/// </summary>
		public JsonObject Find( string guid )
		{
			if( string.IsNullOrEmpty( guid ) || guid.IndexOfAny( Path.GetInvalidFileNameChars() ) >= 0 )
			{
				return null;
			}
			return m_users.TryGetValue( guid, out JsonObject state ) ? state : null;
		}

		/// <summary>
		/// The users not moved to another install.
		/// </summary>
		public IEnumerable<JsonObject> All { get { return m_users.Values.Where( _s => (int?)_s[ "user" ][ "is_export" ] != 1 ); } }

		public int Count { get { return m_users.Count; } }

		public void Add( string guid, JsonObject state )
		{
			m_users[ guid ] = state;
			Save( guid );
		}

		public void Save( string guid )
		{
			JsonObject state = Find( guid );
			if( state != null )
			{
				File.WriteAllText( Path.Combine( m_dir, guid + ".json" ), state.ToJsonString( new JsonSerializerOptions { WriteIndented = true } ) );
			}
		}
	}
}
