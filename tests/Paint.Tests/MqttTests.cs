/*
 * Checks what Paint publishes to an MQTT broker on localhost:8883, and how it answers an image
 * sent to it. A second client subscribes to the board's PUB topic and unzips every message into
 * the shared received list. Start launches Paint and sends it the meeting, folder, board, user and
 * host. Frame and Reply then poll that list for the message a step should produce, while Publish
 * sends a gzipped upload request on the board's SUB topic.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Security;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using uPLibrary.Networking.M2Mqtt;
using Xunit;

namespace Paint.Tests
{
    /// <summary>
    /// Live strokes and page images between Paint and the broker's stand-in on localhost:8883, with
    /// a peer that plays the phone and the server. Paint runs with the frame's stand-in.
    /// </summary>
    public class MqttTests
    {
        const string Board = "board1";
        /// <summary>
        /// TLS 1.0 connection whose certificate callback accepts the server only when there is no
        /// SSL policy error.
        /// </summary>
        readonly MqttClient peer = new MqttClient("localhost", 8883, true, MqttSslProtocols.TLSv1_0, (s, c, ch, e) => e == SslPolicyErrors.None, null);
        /// <summary>
        /// Filled on the MQTT client's receive thread and read by the tests, so every access locks
        /// it.
        /// </summary>
        readonly List<JObject> received = new List<JObject>();

        public MqttTests()
        {
            // Each payload is read as gzip-compressed UTF-8 JSON.
            peer.MqttMsgPublishReceived += (s, e) =>
            {
                using (StreamReader r = new StreamReader(new GZipStream(new MemoryStream(e.Message), CompressionMode.Decompress)))
                    lock (received)
                        received.Add(JObject.Parse(r.ReadToEnd()));
            };
            // Connect returns 0 when the broker accepts; the client id is new for each test
            // instance.
            Assert.Equal(0, peer.Connect("peer-" + Guid.NewGuid().ToString("N")));
            // QoS 0 subscription to what the board publishes.
            peer.Subscribe(new[] { "V1/POT/USER/PUB/" + Board }, new byte[] { 0 });
        }

        static PaintSession Start(bool local = false)
        {
            PaintSession paint = new PaintSession();
            // Waits for the 807 0 line before sending anything.
            paint.Expect("807 0");
            paint.Send("angle 0");
            paint.Settings();
            if (local)
                paint.Send("copy 1|" + paint.Folder + "LocalMode/");
            // The board id comes back as args.potid and is part of both topic names; the copy 7
            // user comes back as from_user.
            paint.Send("copy 3|" + Board);
            paint.Send("copy 7|teacher");
            paint.Send("copy 5|localhost");
            return paint;
        }

        /// <summary>Waits for a message whose frames hold a point of type t, and takes the messages up to it.</summary>
        JObject Frame(int t, int timeout = 10000)
        {
            // Polls every 100 ms until the deadline; the sleep runs outside the lock, so the
            // receive thread can add messages meanwhile.
            for (DateTime end = DateTime.Now.AddMilliseconds(timeout); DateTime.Now < end; Thread.Sleep(100))
                lock (received)
                {
                    // A message matches if any point in its first frame array has t equal to the
                    // requested type; here 3 brings the page image, 0 live strokes, 4 the clear
                    // and 5 the upload.
                    int i = received.FindIndex(m => m.SelectTokens("args.data.frames[0][*].t").Any(v => (int)v == t));
                    if (i >= 0)
                    {
                        JObject m = received[i];
                        // Drops the match and everything older, so a later call only sees newer
                        // messages; a null return leaves the list untouched.
                        received.RemoveRange(0, i + 1);
                        return m;
                    }
                }
            return null;
        }

        void Publish(string image)
        {
            // The app_toptic value must come back unchanged in the reply's args.
            string json = new JObject { { "msg_type", "BOARDMQTT/SER/IMAGE/UPLOAD/REQ" }, { "args", new JObject { { "image", image }, { "app_toptic", "phone/7" } } } }.ToString();
            MemoryStream zipped = new MemoryStream();
            // The GZipStream is disposed before ToArray so the compressed data is complete;
            // ToArray still works on the closed MemoryStream.
            using (GZipStream z = new GZipStream(zipped, CompressionMode.Compress))
                z.Write(Encoding.UTF8.GetBytes(json), 0, Encoding.UTF8.GetByteCount(json));
            // Sent with QoS 2 and not retained.
            peer.Publish("V1/POT/USER/SUB/" + Board, zipped.ToArray(), 2, false);
        }

        JObject Reply()
        {
            // At most about 10 s: 100 polls, 100 ms apart.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                lock (received)
                {
                    // Unlike Frame, this leaves the reply in the list, so a second call needs the
                    // list cleared first.
                    JObject reply = received.FirstOrDefault(m => (string)m["msg_type"] == "BOARDMQTT/SER/IMAGE/UPLOAD/RES");
                    if (reply != null)
                        return reply;
                }
            return null;
        }

        [Fact]
        public void Page_image_strokes_clear_and_upload_go_to_the_broker()
        {
            using (FrameSession frame = new FrameSession())
            using (PaintSession paint = Start())
            {
                JObject page = Frame(3);
                Assert.NotNull(page);
                // FF D8 is the JPEG start-of-image marker.
                byte[] jpeg = Convert.FromBase64String((string)page.SelectToken("args.data.frames[0][0].img"));
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2).ToArray());

                // In the window tests F6 switches the pen to red before this stroke.
                PaintSession.Key("F6");
                // Raw frame units, x 200 to 300 along y 300.
                frame.Stroke(200, 300, 300);
                JObject live = Frame(0);
                Assert.NotNull(live);
                Assert.Equal("BOARDMQTT/USER/POTBOARD/LIVEDATA/REQ", (string)live["msg_type"]);
                Assert.Equal("teacher", (string)live["from_user"]);
                Assert.Equal(694, (int)live.SelectToken("args.data.dev_width"));
                Assert.Equal(393, (int)live.SelectToken("args.data.dev_height"));
                Assert.Equal("m1", (string)live.SelectToken("args.meetno"));
                Assert.Equal(Board, (string)live.SelectToken("args.potid"));
                // The stroke's first point; its coordinates and width are checked to one decimal
                // place, in the 694 x 393 device size reported beside it.
                JToken first = live.SelectToken("args.data.frames[0][0].pt");
                Assert.Equal(1, (int)first["s"]);
                Assert.Equal(1, (int)first["id"]);
                Assert.Equal(1, (int)first["c"]);
                Assert.Equal(115.7, (double)first["x"], 1);
                Assert.Equal(219.9, (double)first["y"], 1);
                Assert.Equal(2.8, (double)first["w"], 1);

                // Space clears the page, which must publish a type 4 frame; after upload 1, the F2
                // save must publish a type 5 frame.
                PaintSession.Key("space");
                Assert.NotNull(Frame(4));
                paint.Send("upload 1");
                PaintSession.Key("F2");
                Assert.NotNull(Frame(5));
            }
        }

        [Fact]
        public void Local_mode_sends_nothing()
        {
            using (FrameSession frame = new FrameSession())
            using (PaintSession paint = Start(true))
            {
                frame.Stroke(200, 300, 300);
                PaintSession.Key("space");
                // Waits only 3 s for the clear frame; nothing at all may have arrived, not even
                // the page image.
                Assert.Null(Frame(4, 3000));
                lock (received)
                    Assert.Empty(received);
            }
        }

        [Fact]
        public void Image_from_the_phone_becomes_a_new_page_and_is_answered()
        {
            using (FrameSession frame = new FrameSession())
            using (PaintSession paint = Start())
            {
                // The first page image must arrive before the phone's image is sent.
                Assert.NotNull(Frame(3));
                MemoryStream red = new MemoryStream();
                using (Bitmap image = new Bitmap(300, 170))
                {
                    using (Graphics g = Graphics.FromImage(image))
                        g.Clear(Color.Red);
                    image.Save(red, ImageFormat.Jpeg);
                }
                // A 300 x 170 solid red JPEG, sent base64 in the request.
                Publish(Convert.ToBase64String(red.ToArray()));
                JObject reply = Reply();
                Assert.NotNull(reply);
                Assert.Equal("phone/7", (string)reply.SelectToken("args.app_toptic"));
                // The reply carries state "0" and the meeting m1 set by Settings.
                Assert.Equal("0", (string)reply.SelectToken("args.state"));
                Assert.Equal("m1", (string)reply.SelectToken("args.meetno"));
                // The image becomes a new page, published as another type 3 frame and shown on
                // screen, so the screen centre turns red.
                Assert.NotNull(Frame(3));
                using (Bitmap screen = PaintSession.Screen())
                {
                    Color middle = screen.GetPixel(512, 384);
                    Assert.True(middle.R > 200 && middle.G < 80, middle.ToString());
                }

                lock (received)
                    received.Clear();
                // The list was just cleared, so the earlier reply can't satisfy Reply; an empty
                // image must still be answered but must not publish a page within 2 s.
                Publish("");
                Assert.NotNull(Reply());
                Assert.Null(Frame(3, 2000));
            }
        }
    }
}
