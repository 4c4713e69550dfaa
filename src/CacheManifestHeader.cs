/// <summary>
/// The header of a cache manifest: the manifest version it was published as.
/// </summary>
public class CacheManifestHeader
{
	public int Version { get; set; }
}
