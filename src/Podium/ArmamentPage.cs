using System;
using UnityEngine;

/// <summary>
/// The catalog product's page shown beside a model in the model viewer.
/// </summary>
public class ArmamentPage : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void SetLayerOrder(int order)
    {
        throw new NotImplementedException();
    }
}
