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

    /// <summary>
    /// Nothing sorts canvases here, so a page given an order is drawn over its siblings by coming
    /// last among them.
    /// </summary>
    public void SetLayerOrder(int order)
    {
        transform.SetAsLastSibling();
    }
}
