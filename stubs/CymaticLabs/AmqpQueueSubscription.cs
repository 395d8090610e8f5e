// Stand-in for CymaticLabs.Unity3D.Amqp's AmqpQueueSubscription (the Unity AMQP client asset is not available here).
using System;

namespace CymaticLabs.Unity3D.Amqp
{
    /// <summary>
    /// A queue to consume and the handler each received message goes to. Messages are acknowledged on delivery, so
    /// useAck is not used.
    /// </summary>
    public class AmqpQueueSubscription
    {
        public string QueueName { get; }
        public Action<AmqpQueueReceivedMessage> Handler { get; }
        internal string ConsumerTag;

        public AmqpQueueSubscription(string queueName, bool useAck, Action<AmqpQueueReceivedMessage> handler)
        {
            QueueName = queueName;
            Handler = handler;
        }
    }
}
