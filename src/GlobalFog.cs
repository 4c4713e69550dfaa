/*
 * Pushes the scene fog settings from RenderSettings into global shader properties each frame, but
 * only values that changed since the last push. The fog color's RGB goes to one vector, its alpha
 * is sent separately as a density, and the fog end distance goes to a third property. OnEnable
 * resets the cached values so the next LateUpdate resends them.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GlobalFog : MonoBehaviour
{
	private Color _lastFogColor;

	private float _lastFogDistance;

	private static int FOG_COLOR_ID;

	private static int FOG_DENSITY_ID;

	private static int FOG_DISTANCE_ID;

	private static bool FOG_SHADER_IDS_INITIALISED;

	private void OnEnable()
	{
		if (!FOG_SHADER_IDS_INITIALISED)
		{
			FOG_COLOR_ID = Shader.PropertyToID("_FogColor");
			FOG_DENSITY_ID = Shader.PropertyToID("_FogDensity");
			FOG_DISTANCE_ID = Shader.PropertyToID("_FogDistance");
		}
		// NaN compares unequal to every float, so the first LateUpdate after enabling always sends
		// both color and density; the negated distance likewise differs for any non-zero end
		// distance.
		_lastFogColor = new Color(float.NaN, float.NaN, float.NaN, float.NaN);
		_lastFogDistance = 0f - RenderSettings.fogEndDistance;
	}

	private void LateUpdate()
	{
		Color fogColor = RenderSettings.fogColor;
		if (_lastFogColor.r != fogColor.r || _lastFogColor.g != fogColor.g || _lastFogColor.b != fogColor.b)
		{
			_lastFogColor.r = fogColor.r;
			_lastFogColor.g = fogColor.g;
			_lastFogColor.b = fogColor.b;
			Shader.SetGlobalVector(FOG_COLOR_ID, new Vector4(fogColor.r, fogColor.g, fogColor.b, 0f));
		}
		if (_lastFogColor.a != fogColor.a)
		{
			_lastFogColor.a = fogColor.a;
			Shader.SetGlobalFloat(FOG_DENSITY_ID, fogColor.a);
		}
		float fogEndDistance = RenderSettings.fogEndDistance;
		if (_lastFogDistance != fogEndDistance)
		{
			_lastFogDistance = fogEndDistance;
			Shader.SetGlobalFloat(FOG_DISTANCE_ID, fogEndDistance);
		}
	}
}
