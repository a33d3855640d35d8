// Stand-in for uPLibrary.Networking.M2Mqtt.Messages: the QoS levels and the event arguments of a
// received PUBLISH.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public abstract class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_MOST_ONCE = 0x00;
        public const byte QOS_LEVEL_AT_LEAST_ONCE = 0x01;
        public const byte QOS_LEVEL_EXACTLY_ONCE = 0x02;
    }

    public class MqttMsgPublishEventArgs : EventArgs
    {
        public string Topic { get; private set; }
        public byte[] Message { get; private set; }
        public byte QosLevel { get; private set; }

        public MqttMsgPublishEventArgs(string topic, byte[] message, byte qosLevel)
        {
            Topic = topic;
            Message = message;
            QosLevel = qosLevel;
        }
    }
}
