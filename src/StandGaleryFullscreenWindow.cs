/*
 * Reparents each given player view into this window and stretches it to cover the whole window.
 */
using UnityEngine;

public class StandGaleryFullscreenWindow : UICanvasWindow
{
    private StandScreenGalery _activeGalery;

    public void InitNewGalery(StandScreenGalery galery, RectTransform[] playersViews)
    {
        for (int i = 0; i < playersViews.Length; i++)
        {
            RectTransform playerViewRect = playersViews[i];
            playerViewRect.SetParent(transform);
            // Anchors from 0 to 1 with zero offsets make the rect match the parent's size. Scale,
            // position and rotation are reset, and SetAsLastSibling puts each later view above the
            // earlier ones.
            playerViewRect.anchorMin = Vector2.zero;
            playerViewRect.anchorMax = Vector2.one;
            playerViewRect.offsetMin = Vector2.zero;
            playerViewRect.offsetMax = Vector2.zero;
            playerViewRect.localScale = Vector3.one;
            playerViewRect.anchoredPosition3D = Vector3.zero;
            playerViewRect.localRotation = Quaternion.identity;
            playerViewRect.SetAsLastSibling();
        }
    }
}
