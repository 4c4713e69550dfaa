/*
 * Contract for a render target that can be drawn into or bound as a texture on one material or
 * globally, and that exposes its buffers and size.
 */
using UnityEngine;

interface IRenderTextureImpl
{
	void ApplyToMaterial( Material mat, string paramName, string paramNameST );
	void ApplyToGlobal( string paramName, string paramNameST );
	void SetAsDestination();
	RenderBuffer ColorBuffer();
	RenderBuffer DepthBuffer();
	int Width();
	int Height();
}
