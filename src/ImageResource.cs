/*
 * Turns a resource's downloaded image bytes into a Sprite the first time one is asked for, calling
 * the base class's Load first when no bytes are present. The Sprite is kept in the shared
 * CachedPlayable until Dispose destroys it together with its texture.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class ImageResource : MediaResource
{
    private bool _needCreateMipMap;
    /// <summary>
    /// The parameterless form builds textures with mipmaps.
    /// </summary>
    public ImageResource() : this(true) {}
    public ImageResource(bool needCreateMipMap) {
        _needCreateMipMap = needCreateMipMap;
    }
    public override async Task<object> GetPlayable() {
        if (CachedPlayable != null) {
            return CachedPlayable;
        }

        if (!IsLoaded) {
            await Load();
        }

        // Another caller may have made the sprite while this one awaited the load.
        if (CachedPlayable != null) {
            return CachedPlayable;
        }

        if (RawData == null || RawData.Length == 0) {
            return null;
        }
        // The 1x1 size is only a starting size: LoadImage replaces it with the decoded image's
        // width and height, which the sprite rect below covers whole, pivoting at the centre.
        Texture2D tex = new Texture2D(1,1, TextureFormat.RGBA32, _needCreateMipMap);
        tex.filterMode = FilterMode.Bilinear;
        // These flags keep the texture out of scene saving and unloading, so Dispose is what frees
        // it.
        tex.hideFlags = HideFlags.HideAndDontSave;
        tex.LoadImage(RawData);
        tex.Apply();
        CachedPlayable = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));

        return CachedPlayable;
    }

    public override void Dispose() {
        if (CachedPlayable != null) {
            Sprite sprite = (Sprite) CachedPlayable;
            UnityEngine.Object.Destroy(sprite.texture);
            UnityEngine.Object.Destroy(sprite);
            base.Dispose();
        }
    }
}
