// Stand-in for the M2Mqtt client library (uPLibrary.Networking.M2Mqtt): a small MQTT 3.1.1 client
// with the members Paint calls. TCP or TLS 1.0 (the one protocol Paint names) through SslStream; QoS 0 and 2; keep-alive pings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttSslProtocols
    {
        TLSv1_0
    }

    public class MqttClient
    {
        private const ushort KEEP_ALIVE = 60;
        private const int TIMEOUT = 10000;

        private readonly string host;
        private readonly int port;
        private readonly bool secure;
        private readonly RemoteCertificateValidationCallback validation;
        private readonly LocalCertificateSelectionCallback selection;

        private TcpClient tcp;
        private Stream stream;
        private readonly object writeLock = new object();
        private ushort packetId;
        private readonly Dictionary<ushort, ManualResetEvent> pending = new Dictionary<ushort, ManualResetEvent>();

        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        public bool IsConnected { get; private set; }

        public MqttClient(string brokerHostName, int brokerPort, bool secure, MqttSslProtocols sslProtocol,
            RemoteCertificateValidationCallback userCertificateValidationCallback,
            LocalCertificateSelectionCallback userCertificateSelectionCallback)
        {
            host = brokerHostName;
            port = brokerPort;
            this.secure = secure;
            validation = userCertificateValidationCallback;
            selection = userCertificateSelectionCallback;
        }

        /// <summary>
        /// Opens the connection, sends CONNECT with a clean session and returns the CONNACK code
        /// (0 accepted).
        /// </summary>
        public byte Connect(string clientId)
        {
            Close();
            tcp = new TcpClient(host, port);
            stream = tcp.GetStream();
            if (secure)
            {
                SslStream ssl = new SslStream(stream, false, validation, selection);
                ssl.AuthenticateAsClient(host, null, SslProtocols.Tls, false);
                stream = ssl;
            }
            stream.ReadTimeout = TIMEOUT;

            MemoryStream body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4);
            body.WriteByte(0x02);
            body.WriteByte(KEEP_ALIVE >> 8);
            body.WriteByte(KEEP_ALIVE & 0xFF);
            WriteString(body, clientId);
            Send(0x10, body.ToArray());

            int type;
            byte[] ack = ReadPacket(out type);
            if (type != 0x20 || ack.Length < 2)
                throw new IOException("No CONNACK from the broker");
            if (ack[1] == 0)
            {
                stream.ReadTimeout = Timeout.Infinite;
                IsConnected = true;
                new Thread(ReceiveThread) { IsBackground = true }.Start(stream);
                new Thread(KeepAliveThread) { IsBackground = true }.Start(stream);
            }
            return ack[1];
        }

        /// <summary>
        /// Sends SUBSCRIBE and waits for the SUBACK.
        /// </summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort id = NextId();
            MemoryStream body = new MemoryStream();
            body.WriteByte((byte)(id >> 8));
            body.WriteByte((byte)id);
            for (int i = 0; i < topics.Length; i++)
            {
                WriteString(body, topics[i]);
                body.WriteByte(qosLevels[i]);
            }
            ManualResetEvent acked = new ManualResetEvent(false);
            lock (pending)
                pending[id] = acked;
            Send(0x82, body.ToArray());
            acked.WaitOne(TIMEOUT);
            return id;
        }

        /// <summary>
        /// Sends PUBLISH; the broker's acknowledgements of QoS 1 and 2 are read by the receiver.
        /// </summary>
        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            ushort id = 0;
            MemoryStream body = new MemoryStream();
            WriteString(body, topic);
            if (qosLevel > 0)
            {
                id = NextId();
                body.WriteByte((byte)(id >> 8));
                body.WriteByte((byte)id);
            }
            body.Write(message, 0, message.Length);
            Send((byte)(0x30 | (qosLevel << 1) | (retain ? 1 : 0)), body.ToArray());
            return id;
        }

        private void ReceiveThread(object owner)
        {
            try
            {
                while (stream == owner)
                {
                    int type;
                    byte[] body = ReadPacket(out type);
                    switch (type & 0xF0)
                    {
                        case 0x30:
                            OnPublish((type >> 1) & 3, body);
                            break;
                        case 0x50:
                            Send(0x62, new byte[] { body[0], body[1] });
                            break;
                        case 0x60:
                            Send(0x70, new byte[] { body[0], body[1] });
                            break;
                        case 0x90:
                            ManualResetEvent acked;
                            lock (pending)
                            {
                                ushort id = (ushort)(body[0] << 8 | body[1]);
                                if (pending.TryGetValue(id, out acked))
                                    pending.Remove(id);
                            }
                            if (acked != null)
                                acked.Set();
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (stream == owner)
                IsConnected = false;
        }

        private void OnPublish(int qos, byte[] body)
        {
            int offset = 2 + (body[0] << 8 | body[1]);
            if (qos > 0)
            {
                Send((byte)(qos == 1 ? 0x40 : 0x50), new byte[] { body[offset], body[offset + 1] });
                offset += 2;
            }
            byte[] message = new byte[body.Length - offset];
            Array.Copy(body, offset, message, 0, message.Length);
            MqttMsgPublishEventHandler handler = MqttMsgPublishReceived;
            if (handler != null)
                handler(this, new MqttMsgPublishEventArgs(message));
        }

        private void KeepAliveThread(object owner)
        {
            while (stream == owner && IsConnected)
            {
                Thread.Sleep(KEEP_ALIVE * 500);
                try
                {
                    if (stream == owner)
                        Send(0xC0, new byte[0]);
                }
                catch (Exception)
                {
                    IsConnected = false;
                }
            }
        }

        private void Send(byte header, byte[] body)
        {
            MemoryStream packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.WriteByte(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            lock (writeLock)
            {
                stream.Write(packet.GetBuffer(), 0, (int)packet.Length);
                stream.Flush();
            }
        }

        private byte[] ReadPacket(out int type)
        {
            type = ReadByte();
            int length = 0, multiplier = 1, digit;
            do
            {
                digit = ReadByte();
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            byte[] body = new byte[length];
            for (int read = 0; read < length; )
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0)
                    throw new IOException("Connection closed by the broker");
                read += n;
            }
            return body;
        }

        private int ReadByte()
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new IOException("Connection closed by the broker");
            return b;
        }

        private ushort NextId()
        {
            lock (writeLock)
            {
                if (++packetId == 0)
                    packetId = 1;
                return packetId;
            }
        }

        private void Close()
        {
            IsConnected = false;
            stream = null;
            if (tcp != null)
                tcp.Close();
            tcp = null;
        }

        private static void WriteString(Stream s, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            s.WriteByte((byte)(bytes.Length >> 8));
            s.WriteByte((byte)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }
    }
}
