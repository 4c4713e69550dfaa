/// <summary>
/// The render textures of one post-process pipeline, handed to each effect at Init. The engine
/// draws no passes here, so no effect borrows a texture from it.
/// </summary>
public class RenderTextureManager
{
}
