using UnityEngine;

/// <summary>
/// Equippable consumables. Strategy interface.
/// </summary>
public class Equippable : Item
{
}
