using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Billing answers unpaid: a purchase made through the game's own purchase path ends failed.
/// </summary>
public class BillingTests : IDisposable
{
	public BillingTests()
	{
		EngineHost.Reset();
	}

	public void Dispose()
	{
		EngineHost.Reset();
	}

	[Fact]
	public void PurchaseThroughTheIapPluginEndsFailed()
	{
		PluginIap iap = new PluginIap();
		iap.Initialize();

		List<PluginIap.Result> results = new List<PluginIap.Result>();
		bool started = iap.Purchase("hc_pack_1", (result, productId, transactionId, receipt) => results.Add(result));
		for (int i = 0; i < 3; i++)
		{
			EngineHost.RunFrame();
		}

		Assert.True(started);
		Assert.Equal(new[] { PluginIap.Result.Fail }, results);
	}
}
