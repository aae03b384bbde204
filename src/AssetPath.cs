/*
 * Builds file-system paths under the app's persistent data folder, along with a few relative names
 * and the prefab path used for AR operations.
 */
using System;
using System.IO;
using UnityEngine;
using RSG;

public static class AssetPath
{
	public static readonly string DataPath = Application.persistentDataPath + "/";

	public static class File
	{
		public static readonly string BundlePath = AssetPath.DataPath + "Bundle/";
		/// <summary>
		/// Unlike its siblings, this has no DataPath prefix, so it is only a suffix.
		/// </summary>
		public static readonly string ConfigPath = "/config";
		/// <summary>
		/// This is the URL scheme prefix used to turn a local path into a file URL.
		/// </summary>
		public static readonly string InitPath = "file://";
		public static readonly string InitializeDataPath = AssetPath.DataPath + "InitializeData.txt";

	}

	[Obsolete]
	public static class ProfilePic
	{
		public static readonly string CurrentLink = "currentLink.txt";
		public static readonly string Path = AssetPath.DataPath + "ProfilePic/";
		public static readonly string Name = "ProfilePic.jpg";
		public static readonly string CurrentLinkPath = AssetPath.ProfilePic.Path + AssetPath.ProfilePic.CurrentLink;
	}

	public static class Prefabs
	{
		public static readonly string AROperation = "Prefabs/AROperation";
	}
}
