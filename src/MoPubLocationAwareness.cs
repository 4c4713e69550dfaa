/*
 * Three location-awareness settings, numbered 0 to 2 in declared order.
 */
using UnityEngine;

public enum MoPubLocationAwareness
{
	TRUNCATED,
	DISABLED,
	NORMAL,
}
