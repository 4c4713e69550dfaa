using System;
using UnityEngine;
using Xunit;

public class PostEffectTests : IDisposable
{
	private readonly TimeControl _timeControl = new TimeControl();

	public PostEffectTests()
	{
		EngineHost.Reset();
	}

	public void Dispose()
	{
		EngineHost.Reset();
	}

	// The game's real-time clock advances with each frame, as Main drives it.
	private void RunFrames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.RunFrame();
			_timeControl.Update();
		}
	}

	[Fact]
	public void MeleeVignetteFlashesBackToItsTintAndStaysOnOnlyWhenAskedTo()
	{
		VignettingPostEffectSettings vignette = new GameObject("PostEffectDefault").AddComponent<VignettingPostEffectSettings>();
		vignette.enabled = false;
		Color red = new Color(0.8666667f, 0f, 0f);
		Color tint = new Color(0.40392157f, 0.44313726f, 0.49411765f);

		// A walker's melee hit keeps the vignette on at the tint after the flash.
		vignette.BlendColor(red, tint, 0.6f, true);
		Assert.True(vignette.enabled);
		Assert.Equal(red, vignette.color);
		RunFrames(9);
		Assert.InRange(vignette.color.r, tint.r + 0.01f, red.r - 0.01f);
		RunFrames(12);
		Assert.True(vignette.enabled);
		Assert.Equal(tint, vignette.color);

		// A spider tank's hit asks for no more than the flash.
		vignette.BlendColor(red, tint, 0.6f);
		RunFrames(21);
		Assert.False(vignette.enabled);

		// A held colour stays until the game turns the vignette off.
		vignette.BlendColor(tint, tint, -1f);
		RunFrames(60);
		Assert.True(vignette.enabled);
		Assert.Equal(tint, vignette.color);
	}

	[Fact]
	public void MeleeFocusBlendsTheDepthOfFieldOverItsSeconds()
	{
		DepthOfFieldPostEffectSettings dof = new GameObject("PostEffectDefault").AddComponent<DepthOfFieldPostEffectSettings>();
		DepthOfFieldPostEffectSettings.DOFSettings start = new DepthOfFieldPostEffectSettings.DOFSettings(dof.blurSpread, dof.focusDistance, dof.nearPlane, dof.farPlane);
		DepthOfFieldPostEffectSettings.DOFSettings focus = new DepthOfFieldPostEffectSettings.DOFSettings(1.0f, 1.0f, 3.0f, 50);

		dof.Blend(start, focus, 3.0f);
		dof.enabled = true;
		RunFrames(45);
		Assert.InRange(dof.focusDistance, focus.focusDistance + 0.1f, start.focusDistance - 0.1f);
		RunFrames(50);
		Assert.Equal(focus.focusDistance, dof.focusDistance);
		Assert.Equal(focus.farPlane, dof.farPlane);
	}
}
