/*
 * Holds fixed build settings such as the version, environment, server and timeout, plus a proxy
 * flag and address that can be changed at runtime. The major, minor and patch numbers come from
 * parsing APP_VERSION lazily.
 */
using UnityEngine;

public class BuildSettings
{
	/// <summary>
	/// −1 marks "not parsed yet" for all three parts.
	/// </summary>
	private static int majorVersion = -1;
	private static int minorVersion = -1;
	private static int patchVersion = -1;

	private static string buildVersion = "10";
	private static readonly BUILD_ENVIRONMENT buildEnvironment = BUILD_ENVIRONMENT.Release;
	private static bool proxyMode = false;
	private static string proxyUrl = "http://127.0.0.1:8888";
	private static string cmsServer = "http://cms.example/user/v1/sc/";

	public enum BUILD_ENVIRONMENT
	{
		Staging = 0,
		UAT = 1,
		Release = 2
	}

	public static readonly bool LocalBundle = true;
	private static float requestTimeout = 30f;

	public static readonly string SHOP_WEB_LINK = "https://www.baidu.com/";
	public static readonly string ANALYTIC_APP_KEY = "YOUR_ANALYTIC_APP_KEY";

	public static int MAJOR_VERSION
	{
		get
		{
			SplitVersionString ();
			return majorVersion;
		}
	}

	public static int MINOR_VERSION
	{
		get
		{
			SplitVersionString ();
			return minorVersion;
		}
	}

	public static int PATCH_VERSION
	{
		get
		{
			SplitVersionString ();
			return patchVersion;
		}
	}


	public static string APP_VERSION
	{
		get
		{	
			string version = "1.2.8";
			return version;
		}
	}

	/// <summary>
	/// The first read of any version part parses APP_VERSION once, so "1.2.8" gives 1, 2 and 8, and
	/// later reads skip the parse. int.Parse throws if any part is not a number or fewer than three
	/// parts exist.
	/// </summary>
	public static void SplitVersionString()
	{
		if (majorVersion == -1 || minorVersion == -1 || patchVersion == -1) {
			string[] split = APP_VERSION.Split ('.');
			majorVersion = int.Parse (split [0]);
			minorVersion = int.Parse (split [1]);
			patchVersion = int.Parse (split [2]);
		}
	}

	public static string BUILD_VERSION
	{
		get{ 
			return buildVersion;
		}
	}

	/// <summary>
	/// Only the proxy flag and proxy address have setters; every other setting is fixed at build.
	/// </summary>
	public static bool PROXY_MODE
	{
		get{ 
			return proxyMode;
		}
		set
		{
			proxyMode = value;
		}
	}

	public static string PROXY_URI
	{
		get{ 
			return proxyUrl;
		}
		set
		{
			proxyUrl = value;
		}
	}

	public static string CMS_SERVER
	{
		get{ 
			return cmsServer;
		}
	}

	public static float REQUEST_TIMEOUT
	{
		get{ 
			return requestTimeout;
		}
	}
}
