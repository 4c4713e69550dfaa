/*
 * When upd is set, rebuilds a blurred glow texture from this UITexture's main texture once, then
 * clears the flag.
 */
using UnityEngine;

public class Test2 : Test
{
	public bool upd = false;
	public int size = 64;
	public float spread = 1.0f;
	public int passes = 1;

	void Update () 
	{
		if (upd)
		{
			GetComponent<UITexture>().material.SetTexture("_GlowTex", ImageProcessing.CreateBlurredTextureGPU(GetComponent<UITexture>().mainTexture as Texture2D, size, spread, passes));
			upd = false;
		}
	}
}
