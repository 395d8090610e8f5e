/*
 * The playable is just the URI string, with no download and no use of RawData.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class PDFResource : MediaResource
{
    public override async Task<object> GetPlayable() {
        if (CachedPlayable != null) {
            return CachedPlayable;
        }

        CachedPlayable = URI;

        return CachedPlayable;
    }
}
