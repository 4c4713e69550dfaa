/*
 * A MonoBehaviour whose OnActivate handler does nothing.
 */
using UnityEngine;

public class ShopOrExit : MonoBehaviour
{
	private void OnActivate()
	{
	}
}
