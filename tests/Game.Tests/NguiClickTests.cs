using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class NguiClickTests
	{
		[Fact]
		public void OneTapButtonTakesOnlyTheFirstTap()
		{
			EngineHost.Reset();
			GameObject go = new GameObject("OkButton");
			go.AddComponent<BoxCollider>();
			UIButton button = go.AddComponent<UIButton>();
			// Awake wires the button's onClick to its CheckOnTap with an EventDelegate.
			go.AddComponent<UIButtonOneTap>();
			int taps = 0;
			button.onClick.Add(new EventDelegate(() => taps++));
			EngineHost.Step();

			Assert.True(UICamera.Click(go));
			Assert.Equal(1, taps);
			Assert.False(button.enabled);

			UICamera.Click(go);
			Assert.Equal(1, taps);
		}
	}
}
