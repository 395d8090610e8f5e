/*
 * Shows a chat message's sender and text and makes the rich-text links in it work. A click on a
 * link opens the link's ID as a URL. Pointer moves underline the hovered link by swapping the
 * whole text for a precomputed variant. Each link gets a LinkInfoWrap, cached by link index, that
 * holds the plain and the underlined text.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TextMessageView : MonoBehaviour, IPointerClickHandler, IPointerMoveHandler
{
    [SerializeField] private bool _isSupportCopy;

    [SerializeField] private TextMeshProUGUI _senderNameField;
    [SerializeField] private TextMeshProUGUI _messageField;

    private Dictionary<int, LinkInfoWrap> _wrapedLinks = new Dictionary<int, LinkInfoWrap>();

    /// <summary>
    /// Index of the currently underlined link, or -1 when none is underlined.
    /// </summary>
    private int _lastHoveredLinkInfoID = -1;

    public void Initialize (TextMessage message)
    {
        _senderNameField.text = message.SenderDisplayName;
        _messageField.color = message.TextColor;
        // With copy support the text goes into the parent TMP_InputField, which drives the field.
        // If there is no such input field, the message text is not set.
        if (_isSupportCopy)
        {
            TMP_InputField actualInputField = _messageField.GetComponentInParent<TMP_InputField>();
            if (actualInputField != null)
            {
                actualInputField.text = message.Text;
            }
        } else
        {
            _messageField.text = message.Text;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        var mousePosition = new Vector3(eventData.position.x, eventData.position.y, 0);
        // Converts the pointer to a 3D screen point and asks TMP which link, if any, lies under
        // it. A result of -1 means no link.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_messageField, mousePosition, null);
        if (linkIndex != -1)
        {
            var linkInfo = _messageField.textInfo.linkInfo[linkIndex];
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        
        var mousePosition = new Vector3(eventData.position.x, eventData.position.y, 0);
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_messageField, mousePosition, null);
        // Moving straight onto another link first resets the underlined one, so each wrapper caches
        // the plain text.
        if (linkIndex != -1 && (_lastHoveredLinkInfoID == -1 || _lastHoveredLinkInfoID == linkIndex))
        {
            var linkInfo = _messageField.textInfo.linkInfo[linkIndex];
            if (!_wrapedLinks.ContainsKey(linkIndex))
            {
                _wrapedLinks.Add(linkIndex, new LinkInfoWrap(linkInfo));
            }

            _lastHoveredLinkInfoID = linkIndex;
            _wrapedLinks[_lastHoveredLinkInfoID].SetTextToHovered();
        } else if(_lastHoveredLinkInfoID != -1)
        {
            _wrapedLinks[_lastHoveredLinkInfoID].SetTextToDefault();
            _lastHoveredLinkInfoID = -1;
        }
    }

    /// <summary>
    /// Holds one link's plain text and a variant with that link underlined, for swapping on hover.
    /// </summary>
    private class LinkInfoWrap
    {
        public TMP_LinkInfo LinkInfo { get; private set; }

        private string _defaultText;
        private string _hoveredText;

        public LinkInfoWrap(TMP_LinkInfo linkInfo)
        {
            LinkInfo = linkInfo;
            // The plain text is captured when the link is first hovered and reused from then on.
            _defaultText = linkInfo.textComponent.text;
            CalculateHoveredText();
        }

        public void SetTextToDefault()
        {
            LinkInfo.textComponent.text = _defaultText;
        }

        public void SetTextToHovered()
        {
            LinkInfo.textComponent.text = _hoveredText;
        }

        /// <summary>
        /// Takes the span that starts 20 characters before the link ID's first character and runs
        /// through the next "&lt;/color&gt;" (8 characters long), then wraps that span in
        /// &lt;u&gt;...&lt;/u&gt;.
        /// </summary>
        private void CalculateHoveredText()
        {
            var text = LinkInfo.textComponent.text;
            int colorTagStart = LinkInfo.linkIdFirstCharacterIndex - 20;
            var part1 = text.Substring(0, colorTagStart);
            int colorCloseTagEnd = text.Substring(colorTagStart).IndexOf("</color>") + 8 + colorTagStart;
            string part3 = text.Substring(colorCloseTagEnd);
            string part2 = "<u>" + text.Substring(colorTagStart, colorCloseTagEnd - colorTagStart) + "</u>";
            _hoveredText = part1 + part2 + part3;
        }
    }
}
