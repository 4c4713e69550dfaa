/*
 * Snaps the bar's drawn width to whole energy blocks; a raw width of 37 with blocks of 10 rounds
 * to 40.
 */
using UnityEngine;

public class EnergyProgressBar : UIProgressBarWithBack
{
	public float energyBlockWidth = 10f;

	public override float GetBarWidth()
	{
		float barWidth = base.GetBarWidth();
		return Mathf.Round(barWidth / energyBlockWidth) * energyBlockWidth;
	}
}
