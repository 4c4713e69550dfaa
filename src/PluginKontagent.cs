/*
 * Forwards analytics to the Kontagent library. Initialize starts one session, guarded by
 * mInitialized. RevenueTracking reports an IAP item's price in cents. The Log overloads all reach
 * the seven-argument Log, which calls Kontagent.LogEvent.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zenmetor.Kontagent;

public class PluginKontagent : PluginBase
{

	private string mProjectKey;
	private bool mInitialized;

	public PluginKontagent() : base(DebugLog.Type.Analytics, "Kontagent")
	{
		mProjectKey = null;
	}
	
	~PluginKontagent()
	{
	}
	
	public override void Parse(XmlNode node)
	{
		base.Parse(node);
	}

	public override void Initialize()
	{
		Disable();
		if (!Enabled || mInitialized)
		{
			return;
		}


		mProjectKey = string.Empty;
		
		
		HdDebug.Assert(!String.IsNullOrEmpty(mProjectKey));
		Kontagent.StartSession(mProjectKey);

		AddMessage(String.Format("Initialized."));
		mInitialized = true;
	}

	public override void DebugPrint()
	{
		if (!Enabled)
		{
			return;
		}

		AddMessage(String.Format("Key: {0}", mProjectKey));
	}

	public override void Update(float deltaTime)
	{
		if (!Enabled)
		{
			return;
		}
	}

	#region Revenue Tracking
	public void RevenueTracking(string iapId)
	{
		if (!Enabled)
		{
			return;
		}
		// Revenue falls back to 0 when the Iap plugin has no item for iapId or is disabled.
		IapItem item = PluginManager.Instance.Iap.GetItem(iapId);
		int revenue = 0;
		if (item != null)
		{
			revenue = item.PriceInCents;
		}
		Kontagent.RevenueTracking(revenue);
	}

	public void Log(string eventType, string st1)
	{
		if (!Enabled)
		{
			return;
		}
		// The two-argument form passes eventType as the event name and st1 as the first string;
		// every other field is null.
		Log(st1, null, null, eventType, null, null, null);
	}
	
	public void Log(string st1, string st2, string st3, string name, int? val, int? level)
	{
		if (!Enabled)
		{
			return;
		}
		Log(st1, st2, st3, name, val, level, null);
	}	
	
	public void Log(string st1, string st2, string st3, string name, int? val, int? level, Dictionary<string, object> data)
	{
		if (!Enabled)
		{
			return;
		}


		// Data values are converted with ToString; a null data dictionary is passed on as null.
		Dictionary<string, string> newData = null;
		if (data != null)
		{
			newData = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> entry in data)
			{
				newData.Add(entry.Key, entry.Value.ToString());
			}
		}
		
		Kontagent.LogEvent(name, st1, st2, st3, level, val, newData);
	}
	#endregion Revenue Tracking
}
