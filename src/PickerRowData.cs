using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PickerRowData
{
    /// <summary>
    /// The will be shown on the top of the row
    /// </summary>
    public string name;
    /// <summary>
    /// Init needs at least one option, since it selects index 0.
    /// </summary>
    public List<string> options;
}
