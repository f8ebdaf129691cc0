using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The town units' own rules, run through their components.
	/// </summary>
	[Collection("Engine")]
	public class TownUnitTests
	{
		public TownUnitTests()
		{
			EngineHost.Reset();
		}

		static DijkstraNode Node(string _name)
		{
			DijkstraNode node = new GameObject(_name).AddComponent<DijkstraNode>();
			node.m_paths = new List<DijkstraPath>();
			return node;
		}

		static void Link(DijkstraNode _a, DijkstraNode _b)
		{
			_a.m_paths.Add(new DijkstraPath { m_node = _b });
			_b.m_paths.Add(new DijkstraPath { m_node = _a });
		}

		// The town's unit positions, each node named as its spot.
		static TownUnitPosition Town(params DijkstraNode[] _nodes)
		{
			TownUnitPosition position = new GameObject("Position").AddComponent<TownUnitPosition>();
			foreach (DijkstraNode node in _nodes)
			{
				position.setTownUnitInfo.Add(new TownUnitPosition.SetTownUnitInfo(node, node.name, Vector3.zero));
			}
			return position;
		}

		[Fact]
		public async Task Town_unit_route_search_walks_to_the_goal_and_gives_up_on_an_unreachable_one()
		{
			DijkstraNode start = Node("S");
			DijkstraNode dead_end = Node("D");
			DijkstraNode middle = Node("M");
			DijkstraNode goal = Node("G");
			DijkstraNode island = Node("I");
			Link(start, dead_end);
			Link(start, middle);
			Link(middle, goal);
			TownUnitPosition position = Town(start, dead_end, middle, goal, island);

			Assert.Equal(new[] { start, middle, goal }, position.GetPositionList("S", "G"));

			// The island is a named spot that no path reaches: once every branch from the start has
			// been tried the search must end with null instead of stepping back forever.
			Task<List<DijkstraNode>> search = Task.Run(() => position.GetPositionList("S", "I"));
			Assert.Same(search, await Task.WhenAny(search, Task.Delay(5000)));
			Assert.Null(await search);
		}

		[Fact]
		public void Town_unit_route_search_still_tries_a_dearer_neighbour_passed_over_for_a_cheaper_dead_end()
		{
			DijkstraNode start = Node("S");
			DijkstraNode dear = Node("E");
			DijkstraNode cheap = Node("C");
			DijkstraNode goal = Node("G");
			Link(start, dear);
			Link(start, cheap);
			Link(dear, goal);
			start.m_paths[0].m_cost = 5;
			start.m_paths[1].m_cost = 3;
			TownUnitPosition position = Town(start, dear, cheap, goal);

			Assert.Equal(new[] { start, dear, goal }, position.GetPositionList("S", "G"));
		}
	}
}
