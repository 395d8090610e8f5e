using System;
using UnityEngine;

/// <summary>
/// One resource row in the gallery settings list.
/// </summary>
public class GaleryResourceView : MonoBehaviour
{
    public void Initialize(MediaResource resource)
    {
        throw new NotImplementedException();
    }

    public void InitializeUIRuleFilter(bool admin)
    {
        throw new NotImplementedException();
    }
}
