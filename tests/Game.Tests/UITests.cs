using System;
using UnityEngine;
using Xunit;

public class UITests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance per test, so every test starts and ends with a reset frame loop.
	/// </summary>
	public UITests()
	{
		EngineHost.Reset();
	}

	public void Dispose()
	{
		EngineHost.Reset();
	}

	private static void RunFrames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.RunFrame();
		}
	}

	[Fact]
	public void AnimationOnTheFrameLoopWaitsItsDelayReachesItsEndCallsOnFinishAndGoesAway()
	{
		GameObject go = new GameObject("Arrow");
		UIAnimationMoveAbsolute move = go.AddComponent<UIAnimationMoveAbsolute>().Setup(Vector3.zero, new Vector3(100f, 50f, 0f), 0.2f, 0.5f, Interpolators.EasingType.ExponentialOut);
		int finished = 0;
		move.onFinish = () => finished++;

		move.Play();
		RunFrames(3);
		// Three frames are still inside the delay, so nothing has moved.
		Assert.Equal(Vector3.zero, go.transform.localPosition);

		RunFrames(5);
		Assert.True(move.isPlaying);
		// Part way through, the position lies between the two ends.
		Assert.InRange(go.transform.localPosition.x, 1f, 99.9f);

		RunFrames(20);
		Assert.Equal(1, finished);
		Assert.False(move.isPlaying);
		Assert.Equal(new Vector3(100f, 50f, 0f), go.transform.localPosition);
		// destroyOnFinish is not changed here, and the finished component removes itself.
		Assert.Null(go.GetComponent<UIAnimationMoveAbsolute>());
	}

	[Fact]
	public void PingPongReturnsToItsStartAndAListFinishesWithItsLongestAnimation()
	{
		GameObject go = new GameObject("Selection");
		go.transform.localScale = new Vector3(2f, 2f, 1f);
		UIAnimationScaleAbsolute pulse = go.AddComponent<UIAnimationScaleAbsolute>().Setup(go.transform.localScale, go.transform.localScale * 1.3f, 0.1f, 0.3f, Interpolators.EasingType.ExponentialIn);
		pulse.pingPong = true;
		pulse.destroyOnFinish = false;
		UIAnimationMoveDelta move = go.AddComponent<UIAnimationMoveDelta>().Setup(-1600f, 0f, 0f, 0.5f, Interpolators.EasingType.Linear);
		move.destroyOnFinish = false;
		UIAnimationList list = new UIAnimationList(2);
		list.Add(pulse);
		list.Add(move);
		bool listFinished = false;
		// When the longest animation finishes, the whole list must already have stopped playing.
		list.GetLongest().onFinish = () => listFinished = !list.IsPlaying();

		list.Play();
		RunFrames(16);
		// The ping-pong pulse outlasts the move, so it is the one GetLongest returns.
		Assert.False(move.isPlaying);
		Assert.True(pulse.isPlaying);
		Assert.False(listFinished);

		RunFrames(10);
		Assert.True(listFinished);
		// Ping-pong ends back on the start scale.
		Assert.Equal(new Vector3(2f, 2f, 1f), go.transform.localScale);
		Assert.Equal(-1600f, go.transform.localPosition.x);
	}

	[Fact]
	public void CurrencyStringsCarryTheCurrencyColourSymbolAndThousandsSeparators()
	{
		string hard = UIUtil.ToNGUIString(UIUtil.HcColor);
		Assert.Matches("^\\[[0-9A-F]{6}\\]$", hard);
		// 0.5 × 255 = 127.5 rounds to 128, written as 80.
		Assert.Equal("[FF8000]", UIUtil.ToNGUIString(new Color(1f, 0.5f, 0f)));

		Assert.Equal(hard + UIUtil.HcSymbol + "12,500", UIUtil.FormatHcCurrencyString(12500, true));
		// false leaves out the symbol but keeps the colour.
		Assert.Equal(hard + "12,500", UIUtil.FormatCurrencyString(12500, "hard", false));
		Assert.Equal(UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + "1,000,000", UIUtil.FormatCurrencyString(1000000, "soft"));
		Assert.Equal(UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + "999", UIUtil.FormatRpCurrencyString(999, true));

		Assert.Equal(UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + "[-]", UIUtil.FormatCurrencyIconFromFont("rp"));
		// A currency without a font icon gets no icon, and its amount gets no colour.
		Assert.Equal(string.Empty, UIUtil.FormatCurrencyIconFromFont("mysteryBoxSpin"));
		Assert.Equal("2,500", UIUtil.FormatCurrencyString(2500, "mysteryBoxSpin"));
	}
}
