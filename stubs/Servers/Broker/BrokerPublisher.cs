// Stand-in for the exhibition's broker publisher: declares the two queues and publishes JSON bodies to them.
using System;
using System.Text;
using System.Text.Json;
using RabbitMQ.Client;

namespace Servers
{
    /// <summary>
    /// Publishes conference events to vks3_events and chat messages to vks3_messages, with the JSON
    /// keys that LanrolinSipEvent and LanrolinSipMessage read.
    /// </summary>
    public class BrokerPublisher : IDisposable
    {
        public const string EventQueue = "vks3_events";
        public const string MessageQueue = "vks3_messages";

        private readonly IConnection _connection;
        private readonly IModel _channel;

        public BrokerPublisher(string host, int port)
        {
            _connection = new ConnectionFactory { HostName = host, Port = port }.CreateConnection();
            _channel = _connection.CreateModel();
            _channel.QueueDeclare(EventQueue, false, false, false, null);
            _channel.QueueDeclare(MessageQueue, false, false, false, null);
        }

        private static string Timestamp => DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();

        public void PublishEvent(string action, string callee, string caller)
        {
            Publish(EventQueue, new { timestamp = Timestamp, action, callee, caller, confName = callee });
        }

        public void PublishMessage(bool isGroup, string to, string fromDisplayName, string fromLogin, string text)
        {
            Publish(MessageQueue, new { from = fromLogin, to, timestamp = Timestamp, text, is_group = isGroup, displayName = fromDisplayName });
        }

        private void Publish(string queue, object body)
        {
            // A channel must not be used by two threads at once; SIP connections and HTTP requests
            // publish from their own threads.
            lock (_channel)
            {
                _channel.BasicPublish("", queue, null, Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body)));
            }
        }

        /// <summary>
        /// Closes the broker connection, whose threads otherwise keep the process from exiting.
        /// </summary>
        public void Dispose()
        {
            _connection.Close();
        }
    }
}
