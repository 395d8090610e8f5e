using UnityEngine;

/// <summary>
/// One chat message as a message view shows it.
/// </summary>
public class TextMessage
{
    public string SenderDisplayName { get; private set; }
    public string Text { get; private set; }
    public Color TextColor { get; private set; }

    public TextMessage(string senderDisplayName, string text, Color textColor)
    {
        SenderDisplayName = senderDisplayName;
        Text = text;
        TextColor = textColor;
    }
}
