using System;
using UnityEngine;

/// <summary>
/// A platform's photo picker; a null texture on success means the user cancelled.
/// </summary>
public interface BaseGalleryInterface
{
    void CallGallery(string gameObjectName, Action<Texture2D> _onSuccess, Action<Exception> _onFail);
    void CallCamera(string gameObjectName, Action<Texture2D> _onSuccess, Action<Exception> _onFail);
}
