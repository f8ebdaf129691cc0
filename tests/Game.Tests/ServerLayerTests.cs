using System;
using System.Collections.Generic;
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
	/// The client's server layer: requests that ServerManager's own classes send through CWww to a
	/// loopback listener, and what the client makes of the JSON that comes back.
	/// </summary>
	[Collection("Engine")]
	public class ServerLayerTests : IDisposable
	{
		private readonly HttpListener m_listener = new HttpListener();
		private readonly Thread m_thread;
		private string m_answer = "{\"result\":\"SUCCESS\"}";
		private string m_method;
		private string m_path;
		private Dictionary<string, string> m_form;

		public ServerLayerTests()
		{
			EngineHost.Reset();
			EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "server-layer-tests");

			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Constants.SERVER_NAME = "http://127.0.0.1:" + port + "/";
			m_listener.Prefixes.Add(Constants.SERVER_NAME);
			m_listener.Start();
			m_thread = new Thread(Serve) { IsBackground = true };
			m_thread.Start();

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
					string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					Dictionary<string, string> form = new Dictionary<string, string>();
					foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
					{
						string[] kv = pair.Split('=', 2);
						form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
					}
					m_method = context.Request.HttpMethod;
					m_path = context.Request.Url.AbsolutePath;
					m_form = form;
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

		private static void Wait<T>(ServerManagerSingleton<T> request) where T : class, new()
		{
			Assert.True(EngineHost.RunUntil(() => request.IsFinished(), 300));
		}

		[Fact]
		public void WorldMapBattleCheckStart_posts_its_path_and_the_battle_params()
		{
			ServerCache.BattleStartData.Params battle_params = new ServerCache.BattleStartData.Params();
			battle_params.helper_user_id = 5;
			battle_params.helper_unit_id = 6;
			battle_params.quest_ui_id = 101;
			battle_params.quest_type = ServerCache.BattleStartData.eType.WORLDMAP_QUEST;
			battle_params.deck_id = 2;
			battle_params.is_quest_counter = true;

			ServerManager.WorldMapBattleCheckStart request = ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance;
			request.Animation = false;
			request.Request("guid-1", battle_params);
			Wait(request);

			Assert.True(request.isSuccess);
			Assert.Equal("POST", m_method);
			Assert.Equal("/battle_worldmap/start_worldmap_battle", m_path);
			Assert.Equal("guid-1", m_form["uid"]);
			Assert.Equal("5", m_form["helper_user_id"]);
			Assert.Equal("6", m_form["helper_unit_id"]);
			Assert.Equal("101", m_form["quest_ui_id"]);
			Assert.Equal("1", m_form["quest_type"]);
			Assert.Equal("2", m_form["deck_id"]);
			Assert.Equal("1", m_form["is_quest_counte"]);
		}

		[Fact]
		public void GetBattleFriendInfo_result_is_read_and_kept_by_ServerCache()
		{
			ScriptableObject.CreateInstance<ServerCache>();
			m_answer = "{\"result\":\"SUCCESS\",\"battle_help_users\":[{\"user_login_time\":\"2026-12-14 04:00:00\"},{\"user_login_time\":\"2026-12-13 22:30:00\"}]}";

			ServerManager.GetBattleFriendInfo request = ServerManagerSingleton<ServerManager.GetBattleFriendInfo>.instance;
			request.Animation = false;
			request.Request("guid-2");
			Wait(request);
			Assert.True(request.isSuccess);
			ServerCache.SetBattleFriendData(request.GetData());

			Assert.Equal("/friend/get_battle_user_info", m_path);
			Assert.Equal("guid-2", m_form["uid"]);
			Assert.True(ServerCache.battleFriendCacheList.isExistFriend);
			GameClass.FriendData[] friends = ServerCache.battleFriendCacheList.battleFriends.battle_help_users;
			Assert.Equal(2, friends.Length);
			Assert.Equal(new DateTime(2026, 12, 13, 22, 30, 0), friends[1].user_login_time);
		}

		[Fact]
		public void A_failed_result_gives_its_code_title_and_unescaped_message()
		{
			m_answer = "{\"result\":\"JEWEL_SHORTAGE\",\"error_title\":\"Shop\",\"error_message\":\"not%20enough\\\\nrubies\"}";

			ServerManager.BattleContinue request = ServerManagerSingleton<ServerManager.BattleContinue>.instance;
			request.Animation = false;
			request.Request("guid-3");
			Wait(request);

			Assert.False(request.isSuccess);
			Assert.Equal("/user/battle_continue", m_path);
			ServerErrorManager.ErrorData error = request.GetErrorData();
			Assert.Equal(ServerResult.JEWEL_SHORTAGE, error.error_code);
			Assert.Equal("Shop", error.error_title);
			Assert.Equal("not enough\nrubies", error.error_message);
		}

		[Fact]
		public void A_saved_receipt_is_read_back_until_it_is_deleted()
		{
			PurchaseData.MakeReceipt("jewel_pack_1", "{\"TransactionID\":\"T-1\"}", true, "JPY", 120.0);
			PurchaseData.WriteReceiptFile();

			Assert.True(PurchaseData.IsReceiptFile());
			Assert.True(PurchaseData.ReadReceiptFile());
			Assert.Equal("jewel_pack_1", PurchaseData.GetReceipt().mProductId);
			Assert.Equal("{\"TransactionID\":\"T-1\"}", PurchaseData.GetReceipt().mReceipt);

			PurchaseData.DeleteReceiptFile();
			Assert.False(PurchaseData.IsReceiptFile());
			Assert.False(PurchaseData.ReadReceiptFile());
		}
	}
}
