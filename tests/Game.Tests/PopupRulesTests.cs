using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Rules of the popup and icon code, each shown through the game's own path.
	/// </summary>
	[Collection("Engine")]
	public class PopupRulesTests
	{
		const BindingFlags FIELDS = BindingFlags.NonPublic | BindingFlags.Instance;

		public PopupRulesTests()
		{
			EngineHost.Reset();
		}

		[Fact]
		public void Weapon_icon_class_up_mark_can_be_hidden_and_shown_again()
		{
			IconWeapon icon = new GameObject("Icon").AddComponent<IconWeapon>();
			FieldInfo hidden = typeof(IconWeapon).GetField("m_hide_classup_icon", FIELDS);

			icon.SetClassUpIconEnable(false);
			Assert.True((bool)hidden.GetValue(icon));

			icon.SetClassUpIconEnable(true);
			Assert.False((bool)hidden.GetValue(icon));
		}
	}
}
