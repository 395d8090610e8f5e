using System;
using System.Threading.Tasks;

/// <summary>
/// A podium's 3D model, loaded from its URI into a scene object.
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

    public override Task<object> GetPlayable()
    {
        throw new NotImplementedException();
    }
}
