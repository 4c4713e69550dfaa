/// <summary>
/// Abstract base for data records that carry an id and have empty virtual Process, Check, Preload
/// and Release hooks. The short CheckResourcePath and CheckPathInResourcesOrBundles overloads pass
/// allowEmpty as false to bodies that do nothing here.
/// </summary>
public abstract class BaseData
{
	public virtual void Process()
	{
	}

	public virtual void Check()
	{
	}

	public virtual void Preload()
	{
	}

	public virtual void Release()
	{
	}

	protected void CheckResourcePath(string path)
	{
		this.CheckResourcePath(path, false);
	}

	protected void CheckResourcePath(string path, bool allowEmpty)
	{
	}

	protected void CheckPathInResourcesOrBundles(string folder, string path)
	{
		this.CheckPathInResourcesOrBundles(folder, path, false);
	}

	protected void CheckPathInResourcesOrBundles(string folder, string path, bool allowEmpty)
	{
	}

	public string id;
}
