using System;

namespace GameClass
{
	/// <summary>
	/// Damage rate against each enemy species ( 1 means no bonus ).
	/// </summary>
	[Serializable]
	public class SpeciesKiller
	{
		public float animal_killer_rate = 1f;
		public float plant_killer_rate = 1f;
		public float machine_killer_rate = 1f;
		public float ghost_killer_rate = 1f;
		public float golem_killer_rate = 1f;
		public float float_killer_rate = 1f;
		public float aqua_killer_rate = 1f;
		public float god_killer_rate = 1f;
		public float insect_killer_rate = 1f;
		public float zombie_killer_rate = 1f;
	}
}
