/*
 * A progress bar that adds no behaviour to its UIProgressBarWithBack base.
 */
using UnityEngine;

public class DiscreteProgressBar : UIProgressBarWithBack
{
	public DiscreteProgressBar()
	{
	}
}
