/*
 * Holds fixed names, folders and hosts for server data, and builds the download URL for a content
 * folder. GetDownloadUrl picks the base in priority order: the China CDN when asked, else the
 * CloudFront host from settings when Bootup_Root.UseCloudFront is set, else the S3 host plus
 * Bucket. It then appends Platform, the folder and StagingFolder, joined with Path.Combine through
 * HdUtils.Reduce.
 */
using System.IO;
using UnityEngine;

public class HdConfigData {

	public static string GameName
	{
		get { return "t5"; }
	}

	public static string S3ServerURL
	{
		get {return "http://s3.amazonaws.com";}
	}

	public static string ChinaCDNURL
	{
		get{ return "http://cdn-cn.example"; }
	}
	
	public static string CloudFrontURL
	{
		// Read from Main's settings on every access, so settings must already be loaded.
		get { return Main.Instance.Settings.GetString("cloud_front_url").Value; }
	}
	
	public static string Bucket
	{
		get { return "zenmetor-t5"; }
	}
	
	public static string StagingFolder
	{
		// Amazon builds use prod_amazon; all other builds use prod.
		get {
			if(AJavaTools.Properties.IsBuildGoogle()) {
				return "prod";
			} else if(AJavaTools.Properties.IsBuildAmazon()) {
				return "prod_amazon";
			}
			return "prod";
		}
	}
	
	public static string Platform
	{
		get {return "Android";}
	}
	
	public static string ManifestVersionFileName
	{
		get { return "manifest_version.json"; }
	}
	
	public static string LocalManifestFileName
	{
		get { return "manifest_local.json"; }
	}
	
	public static bool LoadDataFromServer
	{
		get { return true; }
	}
	
	public static string GetDownloadUrl(string folderName, bool useChinaCDN) 
	{		
		if(useChinaCDN)
		{			
			return HdUtils.Reduce<string>(Path.Combine, new string[]{ChinaCDNURL, Platform, folderName, StagingFolder});
		}
		else if (Bootup_Root.UseCloudFront)
		{
			return HdUtils.Reduce<string>(Path.Combine, new string[]{CloudFrontURL, Platform, folderName, StagingFolder});
		}
		else
		{
			return HdUtils.Reduce<string>(Path.Combine, new string[]{S3ServerURL, Bucket, Platform, folderName, StagingFolder});				
		}
	}
	
	private static string BaseDirectory()
	{
		return Directory.GetParent(Application.dataPath).FullName;
	}	
}
