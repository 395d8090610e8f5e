/*
 * Dialog that builds a whiteboard page from a name and either a solid color or a picked image,
 * then hands it to the callback given to Initialize. A non-empty _filePath marks that an image is
 * picked: the color choice is then held at white and the preview sprite and texture belong to the
 * panel, which destroys them before replacing or resetting. Creating reads the file again into a
 * fresh texture, or fills a 1920x1080 texture with the chosen color, then hides the panel and
 * invokes the callback.
 */
using UnityEngine;
using TMPro;
using System.IO;
using UnityEngine.UI;
using System;

public class WhiteboardPageCreatePanel : MonoBehaviour
{
    #region Private configuration

    const int PAGE_DEFAULT_WIDTH = 1920;
    const int PAGE_DEFAULT_HEIGHT = 1080;

    #endregion

    #region Private field  

    private string _filePath = string.Empty;
    private Color _color = Color.white;

    #region Cache

    [SerializeField] private TMP_InputField _nameInput;
    [SerializeField] private LanrolinToggle _whiteColorToggle;
    [SerializeField] private Image _backgroundImagePreview;

    #endregion

    private Action<WhiteboardPageInfo> _onCreatePageAction;

    #endregion

    #region Public static methods or Unity Callbacks

    /// <summary>
    /// Hides the panel until Open, which resets the fields before showing it.
    /// </summary>
    public void Initialize(Action<WhiteboardPageInfo> createPage)
    {
        gameObject.SetActive(false);
        _onCreatePageAction = createPage;
    }

    #endregion

    #region Public methods

    public void Open()
    {
        ResetPage();
        gameObject.SetActive(true);
    }

    public void OnColorChanged(LanrolinToggle toggle)
    {
        if (_filePath != string.Empty)
        {
            toggle.SetIsOnWithoutNotify(false);
            _whiteColorToggle.isOn = true;
            return;
        }

        // The color comes from the Image on the toggle's first child.
        _color = toggle.transform.GetChild(0).GetComponent<Image>().color;
    }

    public void OnPickBackgroundImageClick()
    {
        // Offers png and jpg only, single selection; cancelling arrives as an empty array.
        SFB.StandaloneFileBrowser.OpenFilePanelAsync("Select image", "", new SFB.ExtensionFilter[1] { new SFB.ExtensionFilter("Images", new string[2] { "png", "jpg" }) }, false, (string[] path) =>
        {
            if (path.Length > 0)
            {
                FileInfo info = new FileInfo(path[0]);
                Debug.Log(info.Length / 1024f / 1024f);
                // The limit is 10 MiB, 10485760 bytes; a larger file shows a 3 s alert and keeps
                // the earlier choice.
                if (info.Length > 1024 * 1024 * 10)
                {
                    Singleton<ExhibitionBehaviour>.Instance.UI.ShowAllert("Image size more than 10 mb.", 3f);
                    Debug.Log(info.Length / 1024f / 1024f);
                    return;
                }

                // Must come before _filePath is replaced, since DestroyPickedPreview checks it to
                // know whether the sprite is the panel's own.
                DestroyPickedPreview();
                _filePath = path[0];
                _nameInput.text = Path.GetFileNameWithoutExtension(path[0]);
                _whiteColorToggle.isOn = true;

                var bytes = File.ReadAllBytes(_filePath);
                // The 10x10 size is only a start; LoadImage resizes the texture to the image's
                // size.
                Texture2D texture = new Texture2D(10, 10, TextureFormat.ARGB32, false);
                texture.LoadImage(bytes);
                Sprite sprite = Sprite.Create(texture, new Rect(Vector2.zero, new Vector2(texture.width, texture.height)), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);

                _backgroundImagePreview.sprite = sprite;
            }
            else
            {
                // Cancelling also drops any earlier picked image and restores the default name.
                DestroyPickedPreview();
                _backgroundImagePreview.sprite = null;
                _filePath = string.Empty;
                _nameInput.text = "New page";
            }
        });
    }


    public void OnCreatePageClick()
    {
        if (string.IsNullOrEmpty(_nameInput.text))
        {
            _nameInput.text = "New page";
        }

        var page = new WhiteboardPageInfo();
        Texture2D texture = null;

        // File.Exists is false for an empty path, so no picked image means the solid color branch.
        // The file is read again here, so changes since picking show up.
        if (File.Exists(_filePath))
        {
            var bytes = File.ReadAllBytes(_filePath);
            texture = new Texture2D(10, 10, TextureFormat.ARGB32, false);
            texture.LoadImage(bytes);

            Debug.Log(String.Format("WHITEBOARD custom texture used. Size = {0}/{1}", texture.width, texture.height));
        }
        else
        {
            texture = new Texture2D(PAGE_DEFAULT_WIDTH, PAGE_DEFAULT_HEIGHT, TextureFormat.RGBA32, false);
            // 1920 x 1080 gives 2073600 pixels, each set to the chosen color.
            Color[] colors = new Color[texture.width * texture.height];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = _color;
            }

            texture.SetPixels(colors);
            texture.Apply();
        }

        page.Name = _nameInput.text;
        page.BackgroundTexture = texture;

        gameObject.SetActive(false);
        // The panel keeps no reference to the page or its texture after handing them over.
        _onCreatePageAction.Invoke(page);
    }

    #endregion

    #region Private methods

    private void ResetPage()
    {
        DestroyPickedPreview();
        _nameInput.text = "New page";
        _backgroundImagePreview.sprite = null;
        _filePath = string.Empty;
    }

    /// <summary>
    /// The preview of a picked image (shown while a file path is kept) is the panel's own.
    /// </summary>
    private void DestroyPickedPreview()
    {
        // Must run while _filePath still reflects the current preview.
        if (_filePath != string.Empty)
        {
            Destroy(_backgroundImagePreview.sprite.texture);
            Destroy(_backgroundImagePreview.sprite);
        }
    }

    #endregion
}
