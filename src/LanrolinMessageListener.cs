/*
 * Connects an AMQP client on Start, subscribes to two queues once connected, and turns each UTF-8
 * JSON message body into a SIP event or SIP message raised through C# events. Control runs Start,
 * StartListenMessages, ConnectToHost, then OnConnectionToHost, which issues both subscriptions.
 * The subscribe and unsubscribe callbacks only log. LanrolinSipEvent maps its action string to a
 * SipEventType on first read and keeps the result.
 */
using CymaticLabs.Unity3D.Amqp;
using Newtonsoft.Json;
using System;
using System.Text;
using UnityEngine;
using LanrolinSDK;

public class LanrolinCloudMessageListener : MonoBehaviour
{
    [SerializeField] private AmqpClient _rabbitClient;
    private RabbitMQ.Client.IConnection _mailServerConnection;
    private RabbitMQ.Client.IModel _mailChannel;

    /// <summary>
    /// Raised with each object deserialized from the events queue; when nothing is subscribed, the
    /// object is built and then dropped.
    /// </summary>
    public event Action<LanrolinSipEvent> SipEventReceived;
    public event Action<LanrolinSipMessage> SipMessageReceived;
    
    private void Start()
    {
        StartListenMessages();
    }

    private void OnDestroy()
    {
        // RemoveAllListeners clears each of these client events completely, so handlers that other
        // components added to the same client are removed too.
        _rabbitClient.OnConnected.RemoveAllListeners();
        _rabbitClient.OnSubscribedToQueue.RemoveAllListeners();
        _rabbitClient.OnUnsubscribedFromQueue.RemoveAllListeners();
    }

    /// <summary>
    /// The handlers are registered before connecting so they are in place when the connected
    /// callback fires; calling this a second time adds each handler again.
    /// </summary>
    public void StartListenMessages()
    {
        _rabbitClient.OnConnected.AddListener(OnConnectionToHost);
        _rabbitClient.OnSubscribedToQueue.AddListener(OnSubscribedToQueue);
        _rabbitClient.OnUnsubscribedFromQueue.AddListener(OnUnsubscribedToQueue);
        _rabbitClient.ConnectToHost();
    }

    private void OnConnectionToHost(AmqpClient ampqClient)
    {
        // Every connected callback subscribes to both the events queue and the messages queue,
        // each with its own handler.
        _rabbitClient.SubscribeToQueue(new AmqpQueueSubscription("vks3_events", false, OnEventReceived));
        _rabbitClient.SubscribeToQueue(new AmqpQueueSubscription("vks3_messages", false, OnMessageReceived));
    }

    private void OnSubscribedToQueue(AmqpQueueSubscription subscription)
    {
        Debug.Log($"LISTENING: {subscription.QueueName}");
    }

    private void OnUnsubscribedToQueue(AmqpQueueSubscription subscription)
    {
        Debug.Log($"STOP LISTENING: {subscription.QueueName}");
    }

    private void OnEventReceived(AmqpQueueReceivedMessage mqMessage)
    {
        // The body is read as UTF-8 JSON; a body that is not valid JSON makes DeserializeObject
        // throw before the event is raised.
        string js = Encoding.UTF8.GetString(mqMessage.Message.Body);
        Debug.Log($"INCOMING EVENT\n{js}");
        var message = JsonConvert.DeserializeObject<LanrolinSipEvent>(js);
        SipEventReceived?.Invoke(message);
    }

    private void OnMessageReceived(AmqpQueueReceivedMessage mqMessage)
    {
        string js = Encoding.UTF8.GetString(mqMessage.Message.Body);
        Debug.Log($"INCOMING MESSAGE\n{js}");
        var message = JsonConvert.DeserializeObject<LanrolinSipMessage>(js);
        SipMessageReceived?.Invoke(message);
    }
}

[System.Serializable]
public class LanrolinSipEvent
{
    public string timestamp;
    public string action;
    public string callee;
    public string caller;
    public string context;
    public string uuid;
    public string confName;

    /// <summary>
    /// Holds the mapped action; while it equals None, the action string is matched again on each
    /// read.
    /// </summary>
    private SipEventType _buffered;
    public SipEventType Action
    {
        get
        {
            // Once a known action has been mapped, it is returned without re-matching, so later
            // changes to the action field have no effect.
            if (_buffered != SipEventType.None)
                return _buffered;

            switch (this.action)
            {
                case "conference-create":
                    _buffered = SipEventType.ConferenceCreate;
                    break;
                case "conference-destroy":
                    _buffered = SipEventType.ConferenceDestroy;
                    break;
                case "add-member":
                    _buffered = SipEventType.AddMember;
                    break;
                case "del-member":
                    _buffered = SipEventType.DelMember;
                    break;
                case "kick-member":
                    _buffered = SipEventType.KickMember;
                    break;
                case "mute-member":
                    _buffered = SipEventType.MuteMember;
                    break;
                case "unmute-member":
                    _buffered = SipEventType.UnmuteMember;
                    break;
                case "start-talking":
                    _buffered = SipEventType.StartTalking;
                    break;
                case "stop-talking":
                    _buffered = SipEventType.StopTalking;
                    break;
                // An unknown or null action leaves the cached value at None, so each read logs the
                // error again and returns None.
                default:
                    Debug.LogError($"Uncknown SIP EVENT TYPE: {this.action}. Will return NONE");
                    break;

            }
            return _buffered;
        }
    }

    public override string ToString()
    {
        return $"EVENT: Callee: {callee}, Caller: {caller}, Action: {action}";
    }
}


[System.Serializable]
public class LanrolinSipMessage
{
    public string from;
    public string to;
    public string timestamp;
    public string text;
    public bool is_group;
    public string displayName;

    public override string ToString()
    {
        return $"MESSAGE: From: {from} {displayName} To: {to}  IsGroup: {is_group} Text: {text}";
    }
}
