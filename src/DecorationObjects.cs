using UnityEngine;

/// <summary>
/// A scene group of decoration under a CombineDecorationObjects root; the root merges the meshes
/// only once every group reports its decoration instantiated, which is the case from its Start on.
/// </summary>
public class DecorationObjects : MonoBehaviour
{
	public bool DecorationInstantiated { get; private set; }

	private void Start()
	{
		DecorationInstantiated = true;
	}
}
