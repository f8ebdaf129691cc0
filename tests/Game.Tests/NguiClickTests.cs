/*
 * Builds a common window by hand, with the children and private references its prefab would hold.
 * It then clicks the OK button through UICamera.Click and checks that the handler given to
 * SetEvent ran and that the window moved to its closing state.
 */
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	public class NguiClickTests
	{
		[Fact]
		public void CommonWindowOkButtonRunsTheWindowsHandler()
		{
			EngineHost.Reset();
			GameObject root = new GameObject("PopupCommonWindow");
			root.AddComponent<Animator>();
			GameObject buttons = Child(root, "OkCancel");
			GameObject ok = Child(buttons, "OK");
			ok.AddComponent<BoxCollider>();
			ok.AddComponent<UIButton>();
			Child(buttons, "Cancel").AddComponent<UIButton>();
			PopupCommonWindow window = root.AddComponent<PopupCommonWindow>();
			// The references the window's prefab holds.
			Set(window, "m_title", Child(root, "Title").AddComponent<UILabel>());
			Set(window, "m_comment", Child(root, "Comment").AddComponent<UILabel>());
			Set(window, "m_button_ok_cancel", buttons);

			window.SetData(new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_CANCEL, "Title", "Delete?"));
			bool answered = false;
			window.SetEvent(new EventDelegate(() => answered = true));
			// The window itself is named as the OK button's target with its OnPressOK method, so
			// the click reaches the window's own handler.
			window.SetOkButtonEvent(window, "OnPressOK");

			Assert.True(UICamera.Click(ok));
			Assert.True(answered);
			Assert.Equal(PopupController.eState.CLOSING, window.state);
		}
	}
}
