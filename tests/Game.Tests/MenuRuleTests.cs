using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The rules of the deck, power-up and gacha menus, worked out by the first commit's own code.
	/// </summary>
	[Collection("Engine")]
	public class MenuRuleTests
	{
		[Fact]
		public void Deck_stats_show_the_value_in_thousands_rounded_half_up()
		{
			// The stats are kept in thousandths (the battle divides them by 1000).
			Assert.Equal("1", OKUtility.ChangeParamToViewString(1000));
			Assert.Equal("1", OKUtility.ChangeParamToViewString(1499));
			Assert.Equal("2", OKUtility.ChangeParamToViewString(1500));
			Assert.Equal("3", OKUtility.ChangeParamToViewString(3000));
			Assert.Equal("12", OKUtility.ChangeParamToViewString(12345));
		}
	}
}
