/*
 * Runs an upload dialog for one stand slot, in "present" or "3d" mode. There are three sources: a
 * local file picked through a file browser and checked for size, a typed URL saved into a
 * temporary .mp4 file, or a catalog product picked by browsing categories. A file or URL fills
 * _filePathForUploading, while a catalog pick fills _selectedArmament instead and takes priority.
 * OnUploadFileClick passes either one to the cloud provider and blocks repeats until OnCompleted.
 * On success, OnCompleted asks multiplayer to broadcast the stand's content list.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Lanrolin;
using TMPro;

public class UploadFileWindow : UICanvasResizableWindow
{
    [SerializeField] private TMP_Text _extensionsField;
    [SerializeField] private TMP_InputField _fileNameInput;
    [SerializeField] private TMP_InputField _fileDescriptionInput;

    [SerializeField] private GameObject _selectFilePanel;
    [SerializeField] private GameObject _uploadFileButton;
    [SerializeField] private GameObject _catalogButton;
    [SerializeField] private GameObject _selectURLButton;

    [SerializeField] private TMP_Text _progressText;
    [SerializeField] private Image _okImage;
    [SerializeField] private Image _errorImage;
    [SerializeField] private TMP_Text _logField;

    [SerializeField] private GameObject _enterUrlPanel;
    [SerializeField] private TMP_InputField _urlInputField;

    [SerializeField] private GameObject _selectCatalogItemsPanel;
    [SerializeField] private GameObject _selectCatalogItemsPanelWaitPanel;
    [SerializeField] private RectTransform _catalogItemsParent;
    [SerializeField] private CatalogRow _catalogRowPrefab;
    [SerializeField] private TMP_InputField _inputIdField;


    /// <summary>
    /// Set by choosing a file or submitting a URL, and sent when _selectedArmament is null.
    /// </summary>
    private string _filePathForUploading = string.Empty;

    private string _type;
    private int _standId;
    private int _slot;

    /// <summary>
    /// Set when an upload starts and cleared in OnCompleted, so double clicks do not start a second
    /// upload.
    /// </summary>
    private bool _processing;

    /// <summary>
    /// When set, the upload sends this product's id and name instead of a file path. Choosing a
    /// file or URL resets it.
    /// </summary>
    private CloudEntity.Product _selectedArmament;

    /// <summary>
    /// Category shown when Back is clicked, which is the parent of the category on screen, or -1
    /// before the catalog is opened.
    /// </summary>
    private int _backClickCategory = -1;

    public void Initialize(string type, int standId, int slot)
    {
        _type = type;
        _standId = standId;
        _slot = slot;
        // "present" hides the catalog button and "3d" hides the URL button. Any other type throws.
        switch (_type)
        {
            case "present":
                _extensionsField.text = "jpg / png / pdf / mp4";
                _catalogButton.SetActive(false);

                break;
            case "3d":
                _extensionsField.text = "fbx / obj / glb / gltf";
                _selectURLButton.SetActive(false);
                break;
            default:
                throw new Exception("Uncknown content viewing type: " + _type);
        }
    }

    public void OnCloseClick()
    {
        CloseWindow();
        // The window is destroyed after closing, so each instance is used once.
        Destroy(gameObject);
    }

    public void OnSelectUrlClick()
    {
        RefreshUploadingViews();
        _enterUrlPanel.SetActive(true);
    }

    public void OnSubmitUrlClick()
    {
        // The URL panel closes even when the input is empty, and in that case nothing else
        // changes.
        _enterUrlPanel.SetActive(false);
        if (String.IsNullOrEmpty(_urlInputField.text))
        {
            return;
        }

        // Random.Range with ints excludes the upper bound, so the suffix is between 1 and 999998,
        // for example "video_link#4821.mp4". The file holds the URL text, not video data.
        var tmpPath = Path.Combine(Application.temporaryCachePath, string.Format("video_link#{0}.mp4", UnityEngine.Random.Range(1, 999999)));
        File.WriteAllText(tmpPath, _urlInputField.text);
        
        _filePathForUploading = tmpPath;
        _selectFilePanel.SetActive(false);
        _uploadFileButton.SetActive(true);
        _fileNameInput.text = Path.GetFileName(tmpPath);
        _selectedArmament = null;
    }
    [ContextMenu("Upload")]
    public void OnSelectFileClick()
    {
        RefreshUploadingViews();
        SFB.ExtensionFilter filter;
        switch (_type)
        {
            case "present": 
                filter = new SFB.ExtensionFilter("2D Files", new string[] { "jpg", "png", "pdf", "mp4" });
                break;
            case "3d": 
                filter = new SFB.ExtensionFilter("3D Files", new string[] { "fbx", "obj", "glb", "gltf" });
                break;
            default:
                throw new Exception("Uncknown content viewing type: " + _type);

        }
        var extensions = new[] { filter };
        // A cancelled dialog returns an empty array. CanUploadFile writes its reason for a
        // rejection to the log field.
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("", "", extensions, false);
        if (paths.Length == 0 || !CanUploadFile(paths[0]))
        {
            return;
        }
        
        _filePathForUploading = paths[0];
        _selectFilePanel.SetActive(false);
        _uploadFileButton.SetActive(true);
        _fileNameInput.text = Path.GetFileName(paths[0]);
        _selectedArmament = null;

    }

    public void OnUploadFileClick()
    {
        if (_processing)
        {
            return;
        }

        _processing = true;
      
        if (_selectedArmament == null)
        {
            // An empty name input falls back to the file name, for example "clip.mp4".
            var name = string.IsNullOrEmpty(_fileNameInput.text) ? Path.GetFileName(_filePathForUploading) : _fileNameInput.text;
            Singleton<LanrolinApplication>.Instance.CloudProvider.TryUploadFile(_filePathForUploading, _type, _standId, _slot , name, _fileDescriptionInput.text,
                OnProgressChanged, OnCompleted);
        }
        else
        {
            Singleton<LanrolinApplication>.Instance.CloudProvider.TryUploadFile(_selectedArmament.id, _type, _standId, _slot, _selectedArmament.name, _fileDescriptionInput.text,
                OnProgressChanged, OnCompleted);
        }

    }

    public async void OnSelectCatalogItemClick()
    {
        _selectCatalogItemsPanel.SetActive(true);
        _selectCatalogItemsPanelWaitPanel.SetActive(true);
        // Opens the browser at the parent of the first root category, and PrintChildElements then
        // lists that category's children.
        var roots = await MirovikCatalogHolder.GetRootCategories();
        _backClickCategory = roots[0].parent_category_id;
        PrintChildElements(_backClickCategory);
    }

    private async void PrintChildElements(int categoryId)
    {
        _selectCatalogItemsPanelWaitPanel.SetActive(true);
        // Destroy takes effect at the end of the frame, so DetachChildren also removes the old
        // rows from the container right away. Otherwise the old rows would stay mixed with the new
        // ones until then.
        for (var i = 0; i < _catalogItemsParent.childCount; i++)
        {
            Destroy(_catalogItemsParent.GetChild(i).gameObject);
        }

        _catalogItemsParent.DetachChildren();

        var category = await MirovikCatalogHolder.GetCategory(categoryId);

        var elementsType = MirovikCatalogHolder.GetCatalogCategoriesChildElementsType(category);

        // Updated before rows are built, so Back always goes one level up from the category on
        // screen.
        _backClickCategory = category.parent_category_id;
        switch (elementsType)
        {
            case CatalogElementType.Category:
                foreach (var childCategory in category.categories)
                {
                    var row = Instantiate(_catalogRowPrefab, _catalogItemsParent, false);
                    row.Initialize(childCategory.id.ToString(), childCategory.name);
                    // A click on a category row recurses into that category, using the row's ID
                    // parsed back to an int.
                    row.RowClickEvent += (row) =>
                    {
                        PrintChildElements(int.Parse(row.ElementID));
                    };
                }
                break;
            case CatalogElementType.Armament:
                // Products are loaded into the category first. A click only puts the product id
                // into the input field, and OnSelectCatalogElement makes the choice final.
                await MirovikCatalogHolder.LoadProductsFast(category);
                foreach (var product in category.products)
                {
                    var row = Instantiate(_catalogRowPrefab, _catalogItemsParent, false);
                    row.Initialize((product.id.ToString()), product.name);
                    row.RowClickEvent += (row) => OnArmamentRowClick(row.ElementID);
                }
                break;
        }

        _selectCatalogItemsPanelWaitPanel.SetActive(false);
    }

    private void OnArmamentRowClick(string armamentId)
    {
        _inputIdField.text = armamentId;
    }

    public void OnCatalogSelectPanel_BackClick()
    {
        PrintChildElements(_backClickCategory);
    }

    public async void OnSelectCatalogElement()
    {
        // Reads whatever id is in the field, typed or clicked. A null product returns and leaves
        // the panel open.
        var product = await MirovikCatalogHolder.GetProduct(int.Parse(_inputIdField.text));
        if (product == null)
        {
            return;
        }

        _fileNameInput.text = product.name;
        _fileDescriptionInput.text = product.short_description;
        _selectedArmament = product;

        _selectCatalogItemsPanel.SetActive(false);
        _selectFilePanel.SetActive(false);
        _uploadFileButton.SetActive(true);
    }

    private void OnProgressChanged(float progress)
    {
        // OnCloseClick destroys the window, and Unity objects that have been destroyed compare
        // equal to null. A callback that arrives after close therefore stops here.
        if (_progressText == null)
        {
            return;
        }

        // N2 gives two decimals, so 12.345 shows as "12.35 %", with separators that depend on the
        // culture.
        _progressText.text = string.Format("{0:N2} %", progress);
    }

    private void OnCompleted(string error)
    {
        if (_progressText == null)
        {
            return;
        }

        _progressText.text = string.Empty;
        // A null or empty error means success.
        if (string.IsNullOrEmpty(error))
        {
            _okImage.enabled = true;
            _logField.text = "File uploaded";
            // Lets other participants refresh this stand's content list.
            Singleton<ExhibitionBehaviour>.Instance.Multiplayer.SendStandContentListUpdate(_standId);
        }
        else
        {
            _errorImage.enabled = true;
            _logField.text = error;
        }

        // Shows the selection panel again and hides the upload button, for the next upload.
        _selectFilePanel.SetActive(true);
        _uploadFileButton.SetActive(false);

        _processing = false;
    }

    private void RefreshUploadingViews()
    {
        _fileNameInput.text = string.Empty;
        _fileDescriptionInput.text = string.Empty;
        _urlInputField.text = string.Empty;
        _progressText.text = string.Empty;
        _errorImage.enabled = false;
        _okImage.enabled = false;
        _logField.text = string.Empty;
    }

    /// <summary>
    /// Limits are in bytes: 52428800 is 50×1024×1024, 209715200 is 200×1024×1024 and 10485760 is
    /// 10×1024×1024. For example, a 60,000,000-byte PDF exceeds 52,428,800 and is rejected.
    /// </summary>
    private bool CanUploadFile(string path)
    {
        long fileLength = new FileInfo(path).Length;
        if (_type == "present")
        {
            // The extension is upper-cased, so ".pdf" and ".PDF" both match. In "present" mode any
            // file that is neither PDF nor MP4 is held to the image limit.
            var fileExtension = Path.GetExtension(path).ToUpperInvariant();
            if (fileExtension == ".PDF")
            {
                if (fileLength > 52428800)
                {
                    _logField.text = "Max size for PDF files is 50MB";
                    return false;
                }
                return true;
            }
            else if (fileExtension == ".MP4")
            {
                if (fileLength > 209715200)
                {
                    _logField.text = "Max size for video files is 200MB";
                    return false;
                }

                return true;
            }
            else
            {
                if (fileLength > 10485760)
                {
                    _logField.text = "Max size for image files is 10MB";
                    return false;
                }

                return true;
            }
        }

        if(_type == "3d")
        {
            if (fileLength > 52428800)
            {
                _logField.text = "Max size for 3D files is 50MB";
                return false;
            }

            return true;
        }

        _logField.text = "Uncknown content viewing type: " + _type;
        return false;
    }
    
}
