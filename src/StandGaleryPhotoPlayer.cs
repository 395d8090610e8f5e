/*
 * Shows an image resource in a UI Image, with the resource's name as caption. The sprite is
 * downloaded and built on demand; a resource with no data clears the sprite.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StandGaleryPhotoPlayer : SimpleWindow, IPointerHoverUiHandler
{
    [SerializeField] private TextMeshProUGUI _photoNameField;
    [SerializeField] private Image _screen;
    [SerializeField] private GameObject _downMenu;

    public async Task LoadImage(ImageResource resource) {
        _screen.sprite = (await resource.GetPlayable()) as Sprite;
        _photoNameField.text = resource.Name;
    }

    public void SetPointerOnUIStatus(bool isPointerOnUI) => _downMenu.SetActive(isPointerOnUI);
}
