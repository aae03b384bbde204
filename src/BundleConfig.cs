using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// Config.json 的物件資料
/// </summary>
[System.Serializable]
public class BundleConfig
{
    /// <summary>
    /// 檔案版本號
    /// </summary>
    public string version;
    /// <summary>
    /// 檔案ID號
    /// </summary>
    public string id;
    /// <summary>
    /// 圖包ID號
    /// </summary>
    public string dataset;
    /// <summary>
    /// URL轉換按鈕物件
    /// </summary>
    public List<URLTranslater> data;
    /// <summary>
    /// 各資料的設定物件
    /// </summary>
    public List<ARMetedataModel> metadatas;

    /// <summary>
    /// A link button defined in the pack config: the target url and its caption.
    /// </summary>
    [System.Serializable]
    public class URLTranslater
    {
        /// <summary>
        /// url
        /// </summary>
        public string url;
        /// <summary>
        /// button顯示文字
        /// </summary>
        public string name;
    }
}
