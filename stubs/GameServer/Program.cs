// Stands in for the game's server: the console start of the loopback listener (Server).
// dotnet run --project stubs/GameServer [-- --port N] [--data DIR]
// Port: --port, else $GAME_SERVER_PORT, else 0 (a free one). Data: --data, else $GAME_SERVER_DATA,
// else GameServerData/ beside the program. The first line printed is "listening <url>".
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main( string[] args )
		{
			string port_text = Environment.GetEnvironmentVariable( "GAME_SERVER_PORT" );
			string data_dir = Environment.GetEnvironmentVariable( "GAME_SERVER_DATA" );
			for( int i = 0; i + 1 < args.Length; i++ )
			{
				if( args[ i ] == "--port" ) port_text = args[ i + 1 ];
				if( args[ i ] == "--data" ) data_dir = args[ i + 1 ];
			}
			int port = 0;
			if( !string.IsNullOrEmpty( port_text ) && !int.TryParse( port_text, out port ) )
			{
				Console.Error.WriteLine( "bad port: " + port_text );
				return 2;
			}
			if( string.IsNullOrEmpty( data_dir ) )
			{
				data_dir = Path.Combine( AppContext.BaseDirectory, "GameServerData" );
			}
			string url = Server.Start( port, data_dir );
			Console.WriteLine( "listening " + url );
			Console.Out.Flush();
			ManualResetEvent stop = new ManualResetEvent( false );
			Console.CancelKeyPress += ( sender, e ) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += ( sender, e ) => stop.Set();
			stop.WaitOne();
			Server.Stop();
			return 0;
		}
	}
}
