/*
 * Reply shape for a list of zip packages, each with a version number, a download link, a
 * multitarget flag and names in three languages.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BaseZipVersionResponDataModel
{
    public int code;
    public string msg;
    public List<ZipVersion> data;
}
[Serializable]
public class ZipVersion
{
    public string _id;
    public Name name;

    public int zipVersion;
    public bool multitarget;
    public string zipLink;

    [Serializable]
    public class Name {
        public string en;
        public string cn;
        public string sc;

        /// <summary>
        /// Prefers sc and falls back to cn whenever sc is null or empty; cn is returned as is, even
        /// if it is empty too.
        /// </summary>
        public string zh {
            get {
                return string.IsNullOrEmpty (sc) ? cn : sc;
            }
        }
    }
}
