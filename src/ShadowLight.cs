using UnityEngine;

/// <summary>
/// The light that casts the level's real-time shadow map; the camera sets how the map is laid out.
/// </summary>
public class ShadowLight : MonoBehaviour
{
	public enum ShadowMapProjection
	{
		Fixed,
		ViewDependent
	}

	public enum ShadowMapSize
	{
		_256,
		_512,
		_1024,
		_2048
	}

	public ShadowLight.ShadowMapProjection shadowMapProjection;

	public ShadowLight.ShadowMapSize shadowMapSize = ShadowLight.ShadowMapSize._512;
}
