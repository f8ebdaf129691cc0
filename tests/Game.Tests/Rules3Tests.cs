using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Slips mended where a comment's worked example met the code: the day-change reload check.
	/// </summary>
	[Collection("Engine")]
	public class Rules3Tests
	{
		public Rules3Tests()
		{
			EngineHost.Reset();
		}

		[Fact]
		public void Day_change_reload_is_needed_only_once_the_date_has_moved_on()
		{
			GameObject global = new GameObject("Global", typeof(ServerTime));
			ServerDataReloadManager reload = global.AddComponent<ServerDataReloadManager>();
			global.AddComponent<GlobalObject>();
			DateTime now = GlobalObject.Instance.serverTime.serverDateTime;

			Assert.True(reload.IsNeedReload(ServerDataReloadManager.ePlace.CHANGE_DAY, now.Date.AddSeconds(-1)));
			// Earlier on the same date: no new day yet.
			Assert.False(reload.IsNeedReload(ServerDataReloadManager.ePlace.CHANGE_DAY, now.Date));
		}
	}
}
