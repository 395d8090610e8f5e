/*
 * Describes one gallery file by its URI. Its type is guessed from the extension, and Load
 * downloads the bytes into RawData through the cloud provider's HTTPS request. Each subclass turns
 * those bytes, or the URI, into a playable object cached in CachedPlayable, and Dispose clears
 * both. Selection changes are reported through an event.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public abstract class MediaResource : INetworkFile, IDisposable
{
    public event Action<MediaResource, bool> SelectStatusChanged;
    public bool Repeatable;
    public bool IsSelected { get; private set; }
    public EScreenGaleryResourceType Type { get; private set; }
    public string URI { get; private set; }
    public byte[] RawData { get; private set; }

    protected object CachedPlayable;
    private UnityWebRequest request;
    private MediaObject2D _resource;
    private string _name;

    public abstract Task<object> GetPlayable();
    /// <summary>
    /// The extension is upper-cased first, so "photo.jpg" and "PHOTO.JPG" both give Image; any
    /// other extension, ".jpeg" included, or none at all gives Uncknown.
    /// </summary>
    public static EScreenGaleryResourceType KnowResourceType(string uri) {
        switch (Path.GetExtension(uri).ToUpperInvariant()) {
            case ".JPG":
            case ".PNG":
                return EScreenGaleryResourceType.Image;
            case ".MP4":
                return EScreenGaleryResourceType.Video;
            case ".PDF":
                return EScreenGaleryResourceType.PDF;
        }

        return EScreenGaleryResourceType.Uncknown;
    }

    /// <summary>
    /// A zero-length download counts as not loaded, so GetPlayable tries Load again.
    /// </summary>
    public bool IsLoaded => RawData != null && RawData.Length > 0;

    public void Initialize(MediaObject2D resource) {
        _resource = resource;
        URI = resource.url;
        Type = KnowResourceType(resource.url);
    }

    public void Initialize(string url) {
        URI = url;
        Type = KnowResourceType(url);
    }

    public virtual void Dispose() {
        if(request != null) {
            request.Dispose();
        }
        RawData = null;
        CachedPlayable = null;
    }

    public async Task Load() {
        if (string.IsNullOrEmpty(URI)) {
            return;
        }

        // A repeated Load goes through the virtual Dispose, which also drops RawData and the
        // cached playable, so the subclass rebuilds it from the new bytes.
        if (request != null) {
            Dispose();
        }

        request = LanrolinApplication.Instance.CloudProvider.ConfigureGetRequestHTTPS(URI);
        await request.SendWebRequest();

        if (string.IsNullOrEmpty(request.downloadHandler.error)) {
            // An error status's body is no file, so the resource stays unloaded.
            RawData = string.IsNullOrEmpty(request.error) ? request.downloadHandler.data : null;
        }
        else {
            throw new ApplicationException($"Error while loading file: {URI}");
        }
    }

    /// <summary>
    /// Precedence: the MediaObject2D's name, then "NONE" when there is no URI, then the file name
    /// without extension, computed once; "docs/plan.pdf" gives "plan".
    /// </summary>
    public string Name {
        get {
            if (_resource != null) {
                return _resource.name;
            }

            if (string.IsNullOrEmpty(URI)) {
                return "NONE";
            }

            if (string.IsNullOrEmpty(_name)) {
                _name = Path.GetFileNameWithoutExtension(URI);
            }

            return _name;
        }
    }

    /// <summary>
    /// Listeners hear only real changes; setting the same value twice raises nothing.
    /// </summary>
    public void SetSelectStatus(bool value) {
        if(IsSelected == value) {
            return;
        }

        IsSelected = value;
        SelectStatusChanged?.Invoke(this, value);
    }
}
