/// <summary>
/// The flower bed: grows flowers (air) over time, which the user collects by tapping.
/// The made items stand on the building as the objects "Body/Flower1" to "Body/Flower5"; one
/// is shown for each item made. Collecting plays each shown object's get animation in turn, and a
/// time cut shows them all with the appearance effect (TownBuildingCreateMaterialBase does both).
/// </summary>
public class TownBuildingCreateFlower : TownBuildingCreateMaterialBase
{
	protected override GameClass.eProductionItemType productionItemType
	{
		get { return GameClass.eProductionItemType.PRODUCTION_TYPE_FLOWER; }
	}

	protected override string menuPrefabPath { get { return "Ui/TownUi/Prefab/CreateFlower"; } }
	protected override string createObjectPath { get { return "Body/Flower"; } }
	protected override SoundInfo.eSeId tapSeId { get { return SoundInfo.eSeId.TOWN_TAP_FLOWER; } }
}
