using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One category or product in the upload window's catalog list; a click reports the row.
/// </summary>
public class CatalogRow : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private TMP_Text _nameField;

    public event Action<CatalogRow> RowClickEvent;

    public string ElementID { get; private set; }

    public void Initialize(string elementId, string elementName)
    {
        ElementID = elementId;
        _nameField.text = elementName;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        RowClickEvent?.Invoke(this);
    }
}
