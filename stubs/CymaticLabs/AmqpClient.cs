// Stand-in for CymaticLabs.Unity3D.Amqp's AmqpClient (the Unity AMQP client asset is not available here): hands on to RabbitMQ.Client.
using System;
using System.Threading;
using System.Threading.Tasks;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using UnityEngine;
using UnityEngine.Events;

namespace CymaticLabs.Unity3D.Amqp
{
    /// <summary>
    /// Its events and the subscriptions' handlers run on the thread that called ConnectToHost or SubscribeToQueue
    /// (the player loop's), through that thread's SynchronizationContext.
    /// </summary>
    public class AmqpClient : MonoBehaviour
    {
        public string Host = "localhost";
        public int AmqpPort = 5672;
        public string VirtualHost = "/";
        public string Username = "guest";
        public string Password = "guest";

        public UnityEvent<AmqpClient> OnConnected = new UnityEvent<AmqpClient>();
        public UnityEvent<AmqpQueueSubscription> OnSubscribedToQueue = new UnityEvent<AmqpQueueSubscription>();
        public UnityEvent<AmqpQueueSubscription> OnUnsubscribedFromQueue = new UnityEvent<AmqpQueueSubscription>();

        private IConnection _connection;
        private IModel _channel;

        public void ConnectToHost()
        {
            var context = SynchronizationContext.Current;
            var factory = new ConnectionFactory { HostName = Host, Port = AmqpPort, VirtualHost = VirtualHost, UserName = Username, Password = Password };
            Task.Run(() =>
            {
                try
                {
                    _connection = factory.CreateConnection();
                    _channel = _connection.CreateModel();
                    Post(context, () => OnConnected.Invoke(this));
                }
                catch (Exception e)
                {
                    Debug.LogError($"AMQP connection to {Host}:{AmqpPort} failed: {e.Message}");
                }
            });
        }

        public void SubscribeToQueue(AmqpQueueSubscription subscription)
        {
            var context = SynchronizationContext.Current;
            var consumer = new EventingBasicConsumer(_channel);
            consumer.Received += (sender, args) => Post(context, () => subscription.Handler(new AmqpQueueReceivedMessage(args)));
            subscription.ConsumerTag = _channel.BasicConsume(subscription.QueueName, true, consumer);
            OnSubscribedToQueue.Invoke(subscription);
        }

        public void UnsubscribeFromQueue(AmqpQueueSubscription subscription)
        {
            _channel.BasicCancel(subscription.ConsumerTag);
            OnUnsubscribedFromQueue.Invoke(subscription);
        }

        private void OnDestroy()
        {
            _connection?.Close();
            _connection = null;
        }

        /// <summary>Without a captured context the action goes to the thread pool.</summary>
        private static void Post(SynchronizationContext context, Action action)
        {
            (context ?? new SynchronizationContext()).Post(_ => action(), null);
        }
    }
}
