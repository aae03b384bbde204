/*
 * Mirrors the startup data read by the splash screen: version checks per platform, links, and the
 * list of bundles that become start buttons.
 */
using LitJson;
using UnityEngine;

[System.Serializable]
public class StartUpDataModel
{
    public Version version;
    public string contactus;
    public string arcodelink;
    public string termsnconditions;
    public string taoBaoLink;
    public Bundle bundle;
    public uList<Bundle> bundles;

    [System.Serializable]
    public class Version
    {
        public Platform ios;
        /// <summary>
        /// The splash update check reads only this entry.
        /// </summary>
        public Platform aos;

        public class Platform
        {
            public string clientAppVersion;
            public string clientAppLink;
            public bool clientAppForceUpdate;
        }
    }

    [System.Serializable]
    public class Bundle
    {
        public string version;
        public string category;
        public bool multitarget;
        public string en_name;
        public string cn_name;

        /// <summary>
        /// Download address used when the bundle has no local config yet.
        /// </summary>
        public string url;
    }
}
