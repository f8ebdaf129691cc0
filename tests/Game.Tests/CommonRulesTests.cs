using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The shared helpers of Common and the GL3 shapes as the game's screens and hit code call them.
	/// </summary>
	[Collection("Engine")]
	public class CommonRulesTests
	{
		public CommonRulesTests()
		{
			EngineHost.Reset();
		}

		// A circle beyond the rectangle's right-bottom corner does not touch it; one inside its
		// vertical strip, or close enough to that corner, does.
		[Fact]
		public void Overlap2DRect_CircleOutsideCornerMisses()
		{
			GL3Rect rect = new GL3Rect(0f, 0f, 10f, 10f);
			Assert.False(GL3Sphere.Overlap2DRect(new GL3Sphere(new Vector3(10.9f, 10.9f, 0f), 1f), rect));
			Assert.True(GL3Sphere.Overlap2DRect(new GL3Sphere(new Vector3(10.5f, 10.5f, 0f), 1f), rect));
			Assert.True(GL3Sphere.Overlap2DRect(new GL3Sphere(new Vector3(5f, 10.9f, 0f), 1f), rect));
			Assert.False(GL3Sphere.Overlap2DRect(new GL3Sphere(new Vector3(-0.9f, -0.9f, 0f), 1f), rect));
		}

		// Binding a click handler reports success only when the object has a button to bind it to.
		[Fact]
		public void SetCallBackButtonOnClickEvent_NoButtonReportsFailure()
		{
			TouchController target = new GameObject("target").AddComponent<TouchController>();
			GameObject button_go = new GameObject("button");
			UIButton button = button_go.AddComponent<UIButton>();
			Assert.True(Common.GoSetCallBackButtonOnClickEvent(button_go, target, "OnTouch"));
			Assert.Single(button.onClick);
			Assert.False(Common.GoSetCallBackButtonOnClickEvent(new GameObject("plain"), target, "OnTouch"));
		}

		// The deck carousel starts on an existing child only; an id one past the last child is
		// refused and the carousel keeps the item it showed.
		[Fact]
		public void ScrollObject_DefaultPositionRefusesIdPastLastChild()
		{
			GameObject root = new GameObject("scroll");
			for (int i = 0; i < 3; i++)
			{
				new GameObject("deck" + i).transform.parent = root.transform;
			}
			ScrollObject scroll = root.AddComponent<ScrollObject>();
			scroll.SetDefaultPosition(1);
			Assert.Equal(1, scroll.GetActiveID());
			Assert.Same(root.transform.GetChild(1).gameObject, scroll.GetActiveObject());
			scroll.SetDefaultPosition(3);
			Assert.Equal(1, scroll.GetActiveID());
			Assert.Equal(Vector3.zero, root.transform.GetChild(1).localPosition);
		}
	}
}
