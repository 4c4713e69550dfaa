/*
 * Data record for a banner: texture name, country code and URL.
 */
using UnityEngine;

public class BannerConfigData : BaseData
{
	public string BannerTex;
	public string countryCode;
	public string url;
}
