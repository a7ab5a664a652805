/*
 * Show creates a UI Root when none exists, loads the login prefab through Res, adds a ProbeFrame
 * to it and hands the object to UIFrame.ShowFrame. ProbeFrame counts OnActive calls, so a test can
 * tell when a frame's opening has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Frames as the lobby opens them: the show styles, closing back into Res, the back key; and the settings toggle.
public class FrameTests {
	class ProbeFrame : UIFrame {
		public int actives;

		public override void OnActive() {
			base.OnActive();
			actives++;
		}
	}

	static ProbeFrame Show(UIFrame.ShowStyle style) {
		if(GameUtils.GetUIRoot() == null) {
			new GameObject("UI Root").AddComponent<UIRoot>();
		}
		GameObject go = Res.LoadGameObject(Res.Prefabs.LOGIN_FOR_ALPHA_TEST);
		go.AddComponent<ProbeFrame>();
		return (ProbeFrame)UIFrame.ShowFrame(Res.Prefabs.LOGIN_FOR_ALPHA_TEST, GameUtils.GetRootPanel().transform, style, 0, 0, go);
	}

	[Theory]
	[InlineData(UIFrame.ShowStyle.STYLE_DROP_DOWN_UP)]
	[InlineData(UIFrame.ShowStyle.STYLE_FADE_IN_OUT)]
	[InlineData(UIFrame.ShowStyle.STYLE_FLY_IN_OUT)]
	public void AFrameIsActiveAfterItsOpeningAndClosesBackIntoRes(UIFrame.ShowStyle style) {
		Frames.Reset();
		ProbeFrame frame = Show(style);
		bool dismissed = false;
		frame.onDismiss = delegate { dismissed = true; };
		// OnActive has not run at showing. After 1.1 s it has run once and the frame rests at the
		// origin.
		Assert.Equal(0, frame.actives);
		Frames.Run(1.1f);
		Assert.Equal(1, frame.actives);
		Assert.Equal(Vector3.zero, frame.transform.localPosition);

		// onDismiss fires inside Close. 0.6 s later the frame is hidden and its Res entry is
		// released, and after another 0.6 s the object is destroyed, which Unity's == null
		// reports.
		frame.Close();
		Assert.True(dismissed);
		Frames.Run(0.6f);
		Assert.False(frame.gameObject.activeSelf);
		Assert.DoesNotContain("Prefabs/Login/Login4Test", Res.PendingResources.Keys);
		Frames.Run(0.6f);
		Assert.True(frame == null);
	}

	[Fact]
	public void TheBackKeyClosesOnlyTheTopFrame() {
		Frames.Reset();
		MonoApplication.CreateMono();
		ProbeFrame below = Show(UIFrame.ShowStyle.STYLE_FLY_IN_OUT);
		ProbeFrame top = Show(UIFrame.ShowStyle.STYLE_FLY_IN_OUT);
		Frames.Run(0.5f);

		// The back key hides only the top frame.
		Device.Do("back");
		Frames.Run(0.5f);

		Assert.False(top.gameObject.activeSelf);
		Assert.True(below.gameObject.activeSelf);
		below.CloseImmediately();
	}

	[Fact]
	public void TappingAToggleFlipsItOnceItsAnimationHasRun() {
		Frames.Reset();
		GameObject go = (GameObject)Object.Instantiate(Resources.Load("Tests/MusicToggle"));
		ToggleButton toggle = go.AddComponent<ToggleButton>();
		toggle.state = ToggleButton.State.OFF;
		int toggled = 0;
		toggle.onToggled = delegate { toggled++; };
		Frames.Step();

		// The first tap flips the toggle at once, and a tap during its animation is ignored. After
		// 0.3 s a third tap flips it back, two toggles in all.
		Device.Do("tap MusicToggle(Clone)");
		Assert.Equal(ToggleButton.State.ON, toggle.state);
		Device.Do("tap MusicToggle(Clone)");
		Assert.Equal(ToggleButton.State.ON, toggle.state);
		Frames.Run(0.3f);
		Device.Do("tap MusicToggle(Clone)");

		Assert.Equal(ToggleButton.State.OFF, toggle.state);
		Assert.Equal(2, toggled);
	}
}
