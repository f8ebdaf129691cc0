using System.Collections.Generic;

/// <summary>
/// The road data of the world map effects: each route between two stage icons and the dots on it
/// in order, which the open effect lights one after another.
/// </summary>
public class WorldMapEffect
{
	/// <summary>
	/// One dot of a road; index counts from 1 at the start stage.
	/// </summary>
	public class RoadData
	{
		public int index;
		public StageIcon icon;
	}

	/// <summary>
	/// A route from startStage to endStage.
	/// </summary>
	public class RoadRootData
	{
		public StageIcon startStage;
		public StageIcon endStage;
		public List<RoadData> roadDatas;
	}
}
