/*
 * Context-menu action that copies From's shared mesh and material onto To, with To disabled during
 * the swap.
 */
using UnityEngine;

public class MaterialChanger : MonoBehaviour
{
    public SkinnedMeshRenderer From;
    public SkinnedMeshRenderer To;

    [ContextMenu("Change")]
    public void Change()
    {
        To.enabled = false;
        To.sharedMesh = From.sharedMesh;
        To.sharedMaterial = From.sharedMaterial;
        To.enabled = true;
    }
}
