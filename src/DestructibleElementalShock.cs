using UnityEngine;

/// <summary>
/// Base of the elemental shocks shown on a destructible.
/// </summary>
public class DestructibleElementalShock : MonoBehaviour
{
}
