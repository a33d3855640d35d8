// Stand-in for uPLibrary.Networking.M2Mqtt.Messages: the QoS levels and the event arguments of a
// received PUBLISH.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public abstract class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_MOST_ONCE = 0x00;
        public const byte QOS_LEVEL_EXACTLY_ONCE = 0x02;
    }

    public class MqttMsgPublishEventArgs : EventArgs
    {
        public byte[] Message { get; private set; }

        public MqttMsgPublishEventArgs(byte[] message)
        {
            Message = message;
        }
    }
}
