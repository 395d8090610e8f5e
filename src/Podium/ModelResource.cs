using System;
using System.IO;
using System.Threading.Tasks;
using TriLibCore;
using UnityEngine;

/// <summary>
/// A podium's 3D model, loaded from its URI into a scene object that the visitor can turn: each
/// call makes a new object from the downloaded file, kept for the next call.
/// </summary>
public class ModelResource : MediaResource
{
    public event Action<string> ErrorEvent;
    public event Action<float> ProgressProcessEvent;
    public event Action LoadedEvent;

    public bool IsEqual(MediaResource other)
    {
        return other != null && other.URI == URI;
    }

    /// <summary>
    /// A failed download or a file that can't be read raises ErrorEvent and gives null.
    /// </summary>
    public override async Task<object> GetPlayable()
    {
        ProgressProcessEvent?.Invoke(0f);
        GameObject model;
        try
        {
            if (!IsLoaded)
            {
                await Load();
            }

            var loaded = new TaskCompletionSource<GameObject>();
            AssetLoader.LoadModelFromStream(new MemoryStream(RawData), Path.GetFileName(URI), Path.GetExtension(URI),
                context => loaded.SetResult(context.RootGameObject), null,
                (context, progress) => ProgressProcessEvent?.Invoke(progress),
                error => loaded.SetException(error.GetInnerException()));
            model = await loaded.Task;
        }
        catch (Exception e)
        {
            ErrorEvent?.Invoke(e.Message);
            return null;
        }

        model.AddComponent<Rigidbody>().useGravity = false;
        model.AddComponent<InteractiveBehaviour>();
        LoadedEvent?.Invoke();
        return model;
    }
}
