/*
 * Turns the texture callbacks of a gallery handler into sprite callbacks. Start attaches the
 * Android handler to this same object. Before Start runs, the handler is null and both open
 * methods stop early.
 */
using System;
using UnityEngine;

public class GalleryManager : Singleton<GalleryManager>
{
    BaseGalleryInterface galleryHandler;

    public void Start()
    {
        galleryHandler = this.gameObject.AddComponent<GalleryHandlerAOS>();
    }

    public void OpenGallery(Action<Sprite> _onSuccess, Action<Exception> _onFail)
    {
        // OpenGallery reports a missing handler through _onFail, while OpenCamera only returns and
        // calls neither callback.
        if(galleryHandler == null){
            _onFail(new Exception("galleryHandler cannot be NULL!!"));
            return;
        }

        Debug.Log("[GalleryManager] - OpenGallery");
        Action<Texture2D> onGallerySuccess = (Texture2D texture2D) =>
        {  // Texture2D -> Sprite
            if (texture2D == null)
            {
                _onSuccess(null);
                return;
            }

            // The sprite covers the whole texture with its pivot at the centre; a null texture is
            // passed on as a null sprite.
            Sprite spr = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
            _onSuccess(spr);
        };

        galleryHandler.CallGallery(this.gameObject.name, onGallerySuccess, _onFail);
    }

    public void OpenCamera(Action<Sprite> _onSuccess, Action<Exception> _onFail)
    {
        if(galleryHandler == null)
        {
            return;
        }

        Debug.Log("[GalleryManager] - OpenCamera");
        Action<Texture2D> onGallerySuccess = (Texture2D texture2D) =>
        {  // Texture2D -> Sprite
            if (texture2D == null)
            {
                _onSuccess(null);
                return;
            }

            Sprite spr = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
            _onSuccess(spr);
        };

        galleryHandler.CallCamera(this.gameObject.name, onGallerySuccess, _onFail);
    }
}
