using System;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The boot's login as the start runs it: the splash scene's objects with the game's own components,
	/// GlobalObject's states creating the user and loading its data from the server stand-in on loopback.
	/// </summary>
	[Collection("Engine")]
	public class GameServerLoginTests : IDisposable
	{
		private readonly LoggedInGame m_game = new LoggedInGame();

		public void Dispose()
		{
			m_game.Dispose();
		}

		[Fact]
		public void The_splash_scene_creates_the_user_logs_in_and_loads_the_game_datas()
		{
			GameClass.User user = ServerCache.cacheUserData;
			Assert.False(string.IsNullOrEmpty(GlobalObject.Instance.user_guid));
			Assert.False(string.IsNullOrEmpty(user.nickname));
			GameClass.GameDatas datas = ServerCache.cacheGameData;
			Assert.NotEmpty(datas.userWeapons);
			Assert.All(datas.userWeapons, weapon => Assert.Contains(datas.userUnits, unit => unit.unit_id == weapon.unit_id));
			GameClass.DeckData active = Array.Find(datas.decks, deck => deck.id == user.active_deck_id);
			Assert.NotNull(active);
			Assert.True(datas.serverParam.genki_interval > 0);
			Assert.NotNull(GlobalObject.Instance.serverTownStaticChache);
		}
	}
}
