using System;

/// <summary>
/// Which medal a town unit action gives (static town data "town_unit_medals").
/// </summary>
[Serializable]
public class TownUnitMedal
{
	public int action_id;
	public int medal_type;
}
