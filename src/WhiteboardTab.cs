/*
 * One tab for a whiteboard page: it shows the page name, follows the page's active state without
 * firing the toggle, and asks the GalleryController to select page _id or, after confirmation, to
 * delete it.
 */
using InteractiveWhiteboard;
using TMPro;
using UnityEngine;

public class WhiteboardTab : MonoBehaviour
{
    #region Inspector Configuration

    [SerializeField] private TMP_Text _nameField;
    [SerializeField] private LanrolinToggle _toggle;

    #endregion

    #region Private field

    private int _id;
    private GalleryController _whiteboard;

    #endregion

    #region Public static methods or Unity Callbacks

    public void Initialize(int id, string name, GalleryController galleryController, DocumentPage page)
    {
        _id = id;
        _nameField.text = name;
        _whiteboard = galleryController;
        page.PageActiveChangedEvent += OnPageActiveChanged;
    }

    public void SetIsOnWithoutNotify(bool active)
    {
        _toggle.SetIsOnWithoutNotify(active);
    }

    public void OnDeleteClick()
    {
        // Null is passed as the decline action, so declining deletes nothing.
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowQuestion("Are you want delete page " + _nameField.text + "?", delegate ()
        {
            _whiteboard.DeletePage(_id);
        }, null);
    }

    /// <summary>
    /// Only selecting is reported; turning the toggle off sends nothing.
    /// </summary>
    public void OnSelectChangeClick(bool selected)
    {
        if (selected)
        {
            _whiteboard.OnSelectPage(_id);

        }
    }

    private void OnPageActiveChanged(bool active)
    {
        SetIsOnWithoutNotify(active);
    }

    public void RemoveSelf()
    {
        Destroy(gameObject);
    }

    #endregion
}
