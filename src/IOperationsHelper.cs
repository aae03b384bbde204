using UnityEngine;

/// <summary>
/// Receives each asset that OperationsHelper loads for the registered lesson sequence.
/// </summary>
public interface IOperationsHelper
{
    void SetSprite(Sprite spr);
    void SetText(string text);
    void SetAudio(AudioClip audioClip);
    void SetVideo(string url);
    void SetMCSprite(string question, uList<Choices> choices, uList<int> correctIdx);
    void SetMCText(string question, uList<Choices> choices, uList<int> correctIdx);
    void GetOperationsError();
    void DownloadFinished();
}
