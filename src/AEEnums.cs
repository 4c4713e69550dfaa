/// <summary>
/// Supported layer types within AEPlaybackManager
/// </summary>
public enum AELayerType
{
    COMPOSITION,
    FOOTAGE,
}

/// <summary>
/// Supported layer blending types for render control 
/// </summary>
public enum AELayerBlendingType
{
    NORMAL,
    ADD,
}

/// <summary>
/// Once plays a single time; Loop repeats.
/// </summary>
public enum AEWrapMode
{
	Once,
	Loop,
}

/// <summary>
/// Supported footage types
/// </summary>
public enum AEFootageType
{
    /// <summary>
    /// A solid color has no texture; FileSource carries one.
    /// </summary>
    SolidSource,  // solid color
    FileSource,   // texture
}

public enum AESettingsMode
{
	Simple,
	Advanced,
}
