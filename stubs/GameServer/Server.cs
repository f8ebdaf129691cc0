// Stands in for the game's server: an HTTP listener on 127.0.0.1 that answers the paths the client
// posts to (Constants.SERVER_NAME + path, form fields x-www-form-urlencoded) with the JSON its
// Result classes read. Not the game's rules: plain answers from the request and the user's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// The listener. Start(port, dataDir) returns the URL it listens on; Stop() ends it.
	/// </summary>
	public static class Server
	{
		private static HttpListener s_listener;
		private static Thread s_thread;
		private static Handlers s_handlers;
		private static readonly object s_lock = new object();

		/// <summary>
		/// Log of each request (path and answer's result); Console.Error by default.
		/// </summary>
		public static TextWriter Log = Console.Error;

		/// <summary>
		/// Starts listening on 127.0.0.1:port (0 = a free port). dataDir holds the users' state.
		/// </summary>
		public static string Start( int port, string dataDir )
		{
			Stop();
			if( port == 0 )
			{
				TcpListener probe = new TcpListener( IPAddress.Loopback, 0 );
				probe.Start();
				port = ( (IPEndPoint)probe.LocalEndpoint ).Port;
				probe.Stop();
			}
			string url = "http://127.0.0.1:" + port + "/";
			s_handlers = new Handlers( MasterData.Load( Path.Combine( AppContext.BaseDirectory, "Data" ) ), new UserStore( dataDir ) );
			s_listener = new HttpListener();
			s_listener.Prefixes.Add( url );
			s_listener.Start();
			HttpListener listener = s_listener;
			s_thread = new Thread( () => Serve( listener ) ) { IsBackground = true, Name = "GameServer" };
			s_thread.Start();
			return url;
		}

		public static void Stop()
		{
			if( s_listener == null )
			{
				return;
			}
			s_listener.Close();
			s_listener = null;
			s_thread = null;
		}

		private static void Serve( HttpListener listener )
		{
			while( listener.IsListening )
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch( Exception )
				{
					return; // closed
				}
				ThreadPool.QueueUserWorkItem( _ => Answer( context ) );
			}
		}

		private static void Answer( HttpListenerContext context )
		{
			string path = context.Request.Url.AbsolutePath.Trim( '/' );
			string body = new StreamReader( context.Request.InputStream, Encoding.UTF8 ).ReadToEnd();
			Dictionary<string, string> form = ParseForm( body );
			foreach( KeyValuePair<string, string> pair in ParseForm( context.Request.Url.Query.TrimStart( '?' ) ) )
			{
				form.TryAdd( pair.Key, pair.Value );
			}
			JsonObject answer;
			lock( s_lock )
			{
				try
				{
					answer = s_handlers.Handle( path, form );
				}
				catch( Exception e )
				{
					Log.WriteLine( "[GameServer] " + path + " failed: " + e );
					answer = Handlers.Error( "FAILED", "Server error", e.Message );
				}
			}
			Log.WriteLine( "[GameServer] " + context.Request.HttpMethod + " /" + path + " -> " + answer[ "result" ] );
			byte[] bytes = Encoding.UTF8.GetBytes( answer.ToJsonString() );
			try
			{
				context.Response.ContentType = "application/json; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write( bytes, 0, bytes.Length );
				context.Response.Close();
			}
			catch( Exception )
			{
				// the client went away
			}
		}

		private static Dictionary<string, string> ParseForm( string text )
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach( string pair in text.Split( '&', StringSplitOptions.RemoveEmptyEntries ) )
			{
				string[] kv = pair.Split( '=', 2 );
				form[ WebUtility.UrlDecode( kv[ 0 ] ) ] = kv.Length > 1 ? WebUtility.UrlDecode( kv[ 1 ] ) : string.Empty;
			}
			return form;
		}
	}
}
