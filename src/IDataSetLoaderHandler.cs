using System;
using System.Collections.Generic;

/// <summary>
/// Told by DynamicDataSetLoader when its dataset has loaded or failed, and when targets are found or lost.
/// </summary>
public interface IDataSetLoaderHandler
{
    void LoadDataSetFinish();
    void LoadDataSetFail(Exception ex);
    void TrackerDetected(AROperationController _data);
    void TrackerLost(IEnumerable<Vuforia.TrackableBehaviour> _activeTrakcer);
}
