// Stand-in for CymaticLabs.Unity3D.Amqp's AmqpQueueReceivedMessage (the Unity AMQP client asset is not available here).
using RabbitMQ.Client.Events;

namespace CymaticLabs.Unity3D.Amqp
{
    public class AmqpQueueReceivedMessage
    {
        public BasicDeliverEventArgs Message { get; }

        public AmqpQueueReceivedMessage(BasicDeliverEventArgs message)
        {
            Message = message;
        }
    }
}
