using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lanrolin
{
    /// <summary>
    /// Text chat with one remote SIP account. It keeps the messages it got, so a window opened later
    /// can show them, and tells listeners of each new one.
    /// </summary>
    public class DirectMessageChannel
    {
        private readonly List<TextMessage> _messages = new List<TextMessage>();

        public string RemoteSipId { get; private set; }
        public IReadOnlyList<TextMessage> Messages => _messages;

        public event Action<TextMessage> MessageReceivedEvent;

        public DirectMessageChannel(string remoteSipId, ICommunicationProvider provider)
        {
            RemoteSipId = remoteSipId;
        }

        public void OnChannelMessageReceived(string displayName, string text)
        {
            var message = new TextMessage(displayName, text, Color.white);
            _messages.Add(message);
            MessageReceivedEvent?.Invoke(message);
        }
    }
}
