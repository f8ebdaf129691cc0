/*
 * Checks that StageIconDatas.GetRoadRootDataByStartSpecial selects roads by their start special id
 * only: of two roads sharing id 7, one at its start and one at its end, just the first comes back.
 */
using System.Collections.Generic;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	public class MapDisplayTests
	{
		[Fact]
		public void RoadsByStartSpecialMatchTheStartNotTheEnd()
		{
			var fromSp = new StageRoadRootData();
			Set(fromSp, "startStageSpecialId", 7);
			var toSp = new StageRoadRootData();
			Set(toSp, "endStageSpecialId", 7);
			var datas = new StageIconDatas();
			Set(datas, "roadRootDataList", new List<StageRoadRootData> { fromSp, toSp });

			var found = datas.GetRoadRootDataByStartSpecial(7);

			Assert.Single(found);
			Assert.Same(fromSp, found[0]);
		}
	}
}
