using LitJson;
using UnityEngine;

/// <summary>
/// 初始化 json的物件資料
/// </summary>
[System.Serializable]
public class BaseStartUpDataModel
{
    /// <summary>
    /// The start-up payload is in data. code and msg are not read by the splash screen.
    /// </summary>
    public int code;
    public string msg;
    public StartUpDataModel data;
}
