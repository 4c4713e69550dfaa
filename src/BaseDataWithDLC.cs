/*
 * A BaseData subclass with empty DLC hooks whose IsLockedByDLC always returns false.
 */
using UnityEngine;

public class BaseDataWithDLC : BaseData
{
	public override void Process()
	{
	}

	public bool IsLockedByDLC()
	{
		return false;
	}

	public void DownloadDLC()
	{
	}

	public string requiredDLCPacks;
}
