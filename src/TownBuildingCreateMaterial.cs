/// <summary>
/// The material shop: makes material stones over time, which the user collects by tapping.
/// The made items stand on the building as the objects "Body/Material1" to "Body/Material5"; one
/// is shown for each item made. Collecting plays each shown object's get animation in turn, and a
/// time cut shows them all with the appearance effect (TownBuildingCreateMaterialBase does both).
/// </summary>
public class TownBuildingCreateMaterial : TownBuildingCreateMaterialBase
{
	protected override GameClass.eProductionItemType productionItemType
	{
		get { return GameClass.eProductionItemType.PRODUCTION_TYPE_MATERIAL; }
	}

	protected override string menuPrefabPath { get { return "Ui/TownUi/Prefab/CreateMaterial"; } }
	protected override string createObjectPath { get { return "Body/Material"; } }
	protected override SoundInfo.eSeId tapSeId { get { return SoundInfo.eSeId.TOWN_TAP_STONE; } }
}
