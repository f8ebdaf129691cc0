/*
 * Serves one JSON reply from an in-process HTTP listener on a free loopback port and points the
 * client's server address at it. The tests check what a gacha draw and a present receipt leave for
 * IsRarityUp. Each test sets m_answer before sending and waits until RunUntil reports the request
 * finished. It then calls Reflection to write the reply into the cache before asking.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// What a gacha draw and a present leave in the client's cache for the receive screens, served by
	/// a loopback listener.
	/// </summary>
	[Collection("Engine")]
	public class ReceiveRulesTests : IDisposable
	{
		/// <summary>
		/// Closed in Dispose, which makes the blocked GetContext throw and ends the Serve loop.
		/// </summary>
		private readonly HttpListener m_listener = new HttpListener();
		/// <summary>
		/// Read by the listener thread for each request, so a test replaces it before sending.
		/// </summary>
		private string m_answer = "{\"result\":\"SUCCESS\"}";

		public ReceiveRulesTests()
		{
			EngineHost.Reset();
			// Port 0 lets the system pick a free port, which is read and released so the
			// HttpListener can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// The trailing slash is needed for an HttpListener prefix, and request paths are
			// appended to it.
			Constants.SERVER_NAME = "http://127.0.0.1:" + port + "/";
			m_listener.Prefixes.Add(Constants.SERVER_NAME);
			m_listener.Start();
			// A background thread, so its blocking GetContext does not keep the process alive.
			new Thread(Serve) { IsBackground = true }.Start();
			GameObject go = new GameObject("CWww");
			go.AddComponent<CWww>();
			CWww.SetUp(go);
		}

		public void Dispose()
		{
			m_listener.Close();
		}

		private void Serve()
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = m_listener.GetContext();
					// The request body is read to its end and discarded; the reply does not depend
					// on it.
					new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					byte[] answer = Encoding.UTF8.GetBytes(m_answer);
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
				}
			}
			catch (Exception)
			{
				// The listener was closed.
			}
		}

		[Fact]
		public void A_draw_tells_a_rarity_up_only_when_the_held_weapon_of_the_series_was_lower()
		{
			// Series 7 is held at rarity 3 as user weapon 3, and series 9 at rarity 3 as user
			// weapon 6; weapon 91 of series 9 has rarity 4.
			GameClassTests.SetGameData("{\"userWeapons\":[{\"id\":3,\"weapon_id\":70,\"base_id\":7,\"rarity\":3},"
				+ "{\"id\":6,\"weapon_id\":90,\"base_id\":9,\"rarity\":3},{\"weapon_id\":91,\"base_id\":9,\"rarity\":4}]}");
			// 70 comes back as an overlap of a held weapon, and 91 arrives as new user weapon 8.
			m_answer = "{\"result\":\"SUCCESS\",\"draw_weapons\":[{\"weapon_id\":70,\"overlap\":true},{\"weapon_id\":91}],"
				+ "\"weapons\":[{\"user_weapon_id\":3,\"weapon_id\":70,\"level\":1},{\"user_weapon_id\":8,\"weapon_id\":91,\"level\":1}]}";

			ServerManager.DrawGachaScenes request = ServerManagerSingleton<ServerManager.DrawGachaScenes>.instance;
			request.Animation = false;
			request.Request("guid-1", new[] { 1 }, 1000);
			Assert.True(EngineHost.RunUntil(() => request.IsFinished(), 300));
			Assert.True(request.isSuccess);
			request.Reflection();

			// 70 was already held at rarity 3 and stays so: no class-up.
			Assert.False(request.IsRarityUp(3));
			// 91 (rarity 4) joins a series held at rarity 3: a class-up.
			Assert.True(request.IsRarityUp(8));
		}
		[Fact]
		public void A_present_tells_a_rarity_up_only_when_the_held_weapon_of_the_series_was_lower()
		{
			// The account file written by the login below goes under this temporary folder.
			EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "receive-rules-tests");
			GameClassTests.SetGameData("{\"userWeapons\":[{\"id\":3,\"weapon_id\":70,\"base_id\":7,\"rarity\":3},"
				+ "{\"id\":6,\"weapon_id\":90,\"base_id\":9,\"rarity\":3},{\"weapon_id\":91,\"base_id\":9,\"rarity\":4}],"
				+ "\"userPresents\":{\"presentData\":[{\"id\":8}]}}");
			GameObject global = new GameObject("Global", typeof(ServerTime));
			new GameObject("User", typeof(User)).transform.SetParent(global.transform);
			global.AddComponent<GlobalObject>().user.CreateAccountFile("guid-2");
			// One step lets the new GlobalObject start before the request goes out.
			EngineHost.Step();
			// The present's overlaps name series 7 and 9, and the received weapon 91 becomes user
			// weapon 8 at rarity 4.
			m_answer = "{\"result\":\"SUCCESS\",\"receive_present_id\":8,\"receive_data\":{"
				+ "\"overlap_weapons\":[{\"weapon_id\":70,\"weaponData\":{\"base_id\":7}},{\"weapon_id\":91,\"weaponData\":{\"base_id\":9}}],"
				+ "\"weapon\":[{\"id\":8,\"weapon_id\":91,\"base_id\":9,\"rarity\":4}]}}";

			ServerManager.ReceivePresent request = ServerManagerSingleton<ServerManager.ReceivePresent>.instance;
			request.Animation = false;
			request.Request(8, false);
			Assert.True(EngineHost.RunUntil(() => request.IsFinished(), 300));
			Assert.True(request.isSuccess);
			request.Reflection();

			Assert.False(request.IsRarityUp(3));
			Assert.True(request.IsRarityUp(8));
		}
	}
}
