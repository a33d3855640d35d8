/*
 * Talks to one HID touch frame. A background thread queries the frame until it returns a
 * descriptor, and DataReceived routes each incoming report by its command byte. Descriptor packets
 * are joined and parsed into the frame's geometry, scale, LED pitch and version, and parts of
 * them, like board-type replies, are posted to Form1. Touch reports go through DealPoint, which
 * converts raw counts into physical units with the parsed values, tracks contacts by id in
 * PaintPoint's shared tables and queues each point for drawing and, outside meeting mode, for
 * sending. XLength, YLength, BoardSize and LEDWidth are static, so every instance reads and
 * overwrites the same values.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace Paint
{
    public partial class DeviceEntity : HIDDevice
    {
        /// <summary>
        /// Set after the status command is sent, so Routine sends it once per instance.
        /// </summary>
        private bool sendStatus = false;
        private int deviceID = 0;
        /// <summary>
        /// Shared counter; each new instance takes the next value as its DeviceID, starting at 0.
        /// </summary>
        private static int deviceCount = 0;
        #region String processing
        /// <summary>
        /// Text gathered from 0xfa packets; it reaches DeviceString only after ParseDeviceString
        /// accepts it.
        /// </summary>
        private string String;
        public string DeviceString = "";
        public string DeviceType;
        public string Dimension;
        public int PointMaxAmount;
        public static int XLength = 0;
        public static int YLength = 0;
        public static int BoardSize = 0;
        public int Scale;
        public string Version;
        public List<int> XScat;
        public List<int> YScat;
        public List<int> XCount;
        public List<int> YCount;
        public string LEDType;
        #endregion String processing
        public static double LEDWidth;
        public byte[] data;
        public int DeviceID
        {
            get
            {
                return deviceID;
            }
        }

        public bool Available
        {
            get
            {
                return Exists && Valid && DeviceString != "";
            }
        }

        private Thread thread;
        private byte[] command = null;

        internal DeviceEntity(string path)
            : base(path)
        {
            deviceID = DeviceEntity.deviceCount++;
            DeviceString = String = "";
            XScat = new List<int>();
            YScat = new List<int>();
            XCount = new List<int>();
            YCount = new List<int>();
            thread = new Thread(new ThreadStart(Routine));
            thread.IsBackground = true;
            thread.Start();
        }

        private void Routine()
        {
            // Dispose waits for this loop to return, which happens only once Exists is false.
            while (Exists)
            {
                if (!Valid)
                {
                    Thread.Sleep(100);
                    continue;
                }

                // Until a descriptor is parsed, both query commands repeat about every 200 ms; the
                // replies arrive through DataReceived.
                if (DeviceString == "")
                {
                    Send(new byte[] { 0xff, 0xcb, 0x00 });
                    Thread.Sleep(100);
                    Send(new byte[] { 0xff, 0xfe });
                    Thread.Sleep(100);
                }
                else
                {
                    // Version is non-null here because ParseDeviceString sets it before
                    // DeviceString can become non-empty.
                    if (Version.Contains("4.9.B"))
                    {
                        if (Valid && !sendStatus)
                        {
                            Send(new byte[] { 0xff, 0xe8 });
                            Thread.Sleep(100);
                            sendStatus = true;
                        }
                    }
                    Thread.Sleep(100);
                }
            }

        }

        internal void SetCommand(byte[] c)
        {
            // A command is sent whenever it differs from the stored one, which it then replaces.
            if (command != c) Send(c);
            lock (this)
            {
                command = c;
            }
        }


        protected override void DataReceived(byte[] data)
        {
            // A descriptor may span several packets: a trailing underscore means more follows, and
            // a continuation must have an underscore at byte 2, otherwise the collected text is
            // discarded and collection restarts.
            if (data[1] == 0xfa)
            {
                if (data[2] != '_')
                    String = "";
                // Once a complete descriptor is held, continuation packets are ignored until a
                // packet without a leading underscore restarts collection.
                if (!String.EndsWith("_") && String != "")
                {
                    return;
                }

                // Byte 1 is the 0xfa marker, which is above 127 and skipped; text stops at the
                // first zero byte. Packets "IB_D55_" and "_L32,18" join to "IB_D55__L32,18", whose
                // empty field matches no prefix.
                for (int i = 1; i < data.Length; ++i)
                {
                    if (data[i] == 0)
                        break;
                    if (data[i] > 127)
                        continue;
                    String += ((char)data[i]).ToString();
                }
                if (!String.EndsWith("_"))
                {
                    ParseDeviceString();
                }
            }
            else if (data[1] == 0xe8 && data[0] == 0xff)
            {
                DealPoint(data);
            }
            else if (data[1] == 0xCB && data[0] == 0xff)
            {
                // Text runs from byte 2 to the first zero; the three recognised names post sensor
                // types 1, 2 and 3, and other names are ignored.
                string boardType = "";
                for (int i = 2; i < data.Length; i++)
                {
                    if (data[i] == 0)
                        break;
                    boardType = boardType + ((char)data[i]).ToString();
                }
                if (boardType.Equals("UI01"))
                {
                    Form1.PostMessage(Form1.INTR_POT, Form1.WM_UIPAINT2POT_TOUCHSENSOR_TYPE, 1, 0);
                    System.Diagnostics.Debug.WriteLine("boardType:" + boardType);
                }
                else if (boardType.Equals("BR01"))
                {
                    Form1.PostMessage(Form1.INTR_POT, Form1.WM_UIPAINT2POT_TOUCHSENSOR_TYPE, 2, 0);
                    System.Diagnostics.Debug.WriteLine("boardType:" + boardType);
                }
                else if (boardType.Equals("BR02"))
                {
                    Form1.PostMessage(Form1.INTR_POT, Form1.WM_UIPAINT2POT_TOUCHSENSOR_TYPE, 3, 0);
                    System.Diagnostics.Debug.WriteLine("boardType:" + boardType);
                }
            }
        }

        internal void Dispose()
        {
            Close();
            try
            {
                // An exception thrown by Join is caught and ignored.
                thread.Join();
            }
            catch (Exception) { }
        }

        private void ParseDeviceString()
        {
            // Every field is reset first, so text not starting with IB_ or IQ_ leaves DeviceString
            // empty and Routine keeps querying; Scale falls back to 1 and LEDWidth to 5788 unless
            // overridden.
            DeviceString = "";
            DeviceType = "";
            XLength = 0;
            YLength = 0;
            PointMaxAmount = 0;
            XScat.Clear();
            YScat.Clear();
            XCount.Clear();
            YCount.Clear();
            Version = "";
            Scale = 1;
            LEDWidth = 5788;
            LEDType = "";
            List<int> muX = new List<int>(), muY = new List<int>();

            if (String.StartsWith("IB_") || String.StartsWith("IQ_"))
            {
                if (String.StartsWith("IQ_"))
                    DeviceType = "IQ";
                if (String.StartsWith("IB_"))
                    DeviceType = "IB";

                // Index 0 is the IB or IQ prefix; later fields are told apart by their first
                // letter, and a repeated field overwrites the earlier one, except S, which adds to
                // it.
                string[] metaData = String.Split('_');
                for (int i = 1; i < metaData.Length; ++i)
                {
                    if (metaData[i].StartsWith("D"))
                    {
                        DeviceEntity.BoardSize = int.Parse(metaData[i].Substring(1));
                        Form1.PostMessage(Form1.INTR_POT, Form1.WM_UIPAINT2POT_TOUCHSENSOR_SIZE, BoardSize, 0);
                    }
                    if (metaData[i].StartsWith("L"))
                    {
                        string[] temp = metaData[i].Substring(1).Split(',');
                        XLength = int.Parse(temp[0]);
                        YLength = int.Parse(temp[1]);
                        // X length fills the low 16 bits and Y length the bits above: L32,18 posts
                        // 32 | (18 << 16) = 1179680.
                        Form1.PostMessage(Form1.INTR_POT, Form1.WM_UIPAINT2POT_TOUCHSENSOR_LIGHT, (XLength & 0xffff) | (YLength << 16), 0);
                        Form1.PostMessage(Form1.INTR_POT, Form1.WM_UIPAINT2POT_TOUCHSENSOR_TYPE, 2, 0);
                        Form1.PostMessage(Form1.INTR_POT, Form1.WM_UIPAINT2POT_FINISH_SCAN, 0, 0);
                    }
                    if (metaData[i].StartsWith("P"))
                    {
                        PointMaxAmount = int.Parse(metaData[i].Substring(1));
                    }
                    if (metaData[i].StartsWith("S"))
                    {
                        string[] temp = metaData[i].Substring(1).Split(',');
                        int state = 0;
                        for (int t = 0; t < temp.Length; ++t)
                        {
                            // Entries prefixed x or y go to that axis and set the state;
                            // unprefixed numbers go to both axes until a prefix appears, then to
                            // the axis named last. Sx3,4,y5,6 gives XScat 3,4 and YScat 5,6; S2,3
                            // gives 2,3 to both.
                            if (temp[t].StartsWith("x") || temp[t].StartsWith("X"))
                            {
                                XScat.Add(int.Parse(temp[t].Substring(1)));
                                state = 1;
                            }
                            else if (temp[t].StartsWith("y") || temp[t].StartsWith("Y"))
                            {
                                YScat.Add(int.Parse(temp[t].Substring(1)));
                                state = 2;
                            }
                            else
                            {
                                if (state == 0 || state == 1)
                                    XScat.Add(int.Parse(temp[t]));
                                if (state == 0 || state == 2)
                                    YScat.Add(int.Parse(temp[t]));
                            }
                        }
                    }
                    if (metaData[i].StartsWith("X"))
                    {
                        string[] temp = metaData[i].Substring(1).Split(',');
                        // A later X field replaces the earlier list rather than extending it.
                        muX.Clear();
                        for (int t = 0; t < temp.Length; ++t)
                        {
                            muX.Add(int.Parse(temp[t]));
                        }

                    }
                    if (metaData[i].StartsWith("Y"))
                    {
                        string[] temp = metaData[i].Substring(1).Split(',');
                        muY.Clear();
                        for (int t = 0; t < temp.Length; ++t)
                        {
                            muY.Add(int.Parse(temp[t]));
                        }
                    }
                    if (metaData[i].StartsWith("V"))
                    {
                        Version = metaData[i].Substring(1);
                    }
                    if (metaData[i].StartsWith("E"))
                    {
                        Scale = int.Parse(metaData[i].Substring(1));
                    }
                    if (metaData[i].StartsWith("A"))
                    {
                        string[] temp = metaData[i].Substring(1).Split(',');
                        for (int t = 0; t < temp.Length; ++t)
                        {
                            if (temp[t].StartsWith("TBDT"))
                            {
                                // A TBDT value that does not parse as a double is ignored, keeping
                                // the 5788 default.
                                try
                                {
                                    LEDWidth = double.Parse(temp[t].Substring(4));
                                }
                                catch (Exception) { }
                            }
                            if (temp[t].StartsWith("TM"))
                            {
                                LEDType = temp[t].Substring(2);
                            }

                        }
                    }

                }
                // The length left after subtracting the X field's values is split into groups of
                // at most 64, then those values follow in reverse: XLength 150 with X20,10 leaves
                // 120 and gives XCount 64, 56, 10, 20.
                int m = XLength;
                for (int i = 0; i < muX.Count; ++i) m -= muX[i];
                while (m > 0)
                {
                    if (m > 64)
                    {
                        XCount.Add(64);
                        m -= 64;
                    }
                    else
                    {
                        XCount.Add(m);
                        m = 0;
                    }
                }
                for (int i = muX.Count - 1; i >= 0; --i) XCount.Add(muX[i]);

                // Y counts are built from YLength and the Y field in the same way.
                m = YLength;
                for (int i = 0; i < muY.Count; ++i) m -= muY[i];
                while (m > 0)
                {
                    if (m > 64)
                    {
                        YCount.Add(64);
                        m -= 64;
                    }
                    else
                    {
                        YCount.Add(m);
                        m = 0;
                    }
                }
                for (int i = muY.Count - 1; i >= 0; --i) YCount.Add(muY[i]);

                // Assigned last, so Available turns true and Routine stops querying only after
                // everything above is set.
                DeviceString = String;
            }
        }

        /// <summary>
        /// Byte 62 holds the record count; each 10-byte record from byte 2 holds status, id, then
        /// X, Y, width and height as little-endian 16-bit counts.
        /// </summary>
        public void DealPoint(byte[] data)
        {
            for (int t = 2; t < data[62] * 10 + 2; t += 10)
            {
                PaintPoint.PointInfo pt = new PaintPoint.PointInfo();
                pt.Status = data[t];
                pt.Id = data[t + 1];
                // Counts are divided by Scale and multiplied by LEDWidth / 1000, and Y is flipped
                // against the height YLength * LEDWidth / 1000; with Scale 1 and LEDWidth 5788, an
                // X count of 1000 gives 5788.
                pt.Point = new System.Drawing.PointF(((float)(data[t + 3] * (0x100) + data[t + 2]) / (float)Scale) * (float)LEDWidth * (float)0.001,
                    (float)(YLength * LEDWidth * 0.001f) - ((float)(data[t + 5] * (0x100) + data[t + 4]) / (float)Scale) * (float)LEDWidth * (float)0.001);
                // In FENBIMODE the size is divided by 2 on boards of size 55 and by 1.5 on others.
                if (Form1.FENBIMODE)
                {
                    if (DeviceEntity.BoardSize == 55)
                    {
                        pt.Size = new System.Drawing.SizeF(((float)(data[t + 7] * (0x100) + data[t + 6]) / (float)Scale) * (float)LEDWidth * (float)0.001 / 2,
                           ((float)(data[t + 9] * (0x100) + data[t + 8]) / (float)Scale) * (float)LEDWidth * (float)0.001 / 2);
                    }
                    else
                    {
                        pt.Size = new System.Drawing.SizeF(((float)(data[t + 7] * (0x100) + data[t + 6]) / (float)Scale) * (float)LEDWidth * (float)0.001 / 1.5f,
                           ((float)(data[t + 9] * (0x100) + data[t + 8]) / (float)Scale) * (float)LEDWidth * (float)0.001 / 1.5f);
                    }
                }
                else
                {
                    pt.Size = new System.Drawing.SizeF(((float)(data[t + 7] * (0x100) + data[t + 6]) / (float)Scale) * (float)LEDWidth * (float)0.001,
                           ((float)(data[t + 9] * (0x100) + data[t + 8]) / (float)Scale) * (float)LEDWidth * (float)0.001);
                }

                pt.Position = PaintPoint.PositonAngle;
                pt.Unit = 1;
                pt.Depth = 0;
                pt.Color = 0;
                pt.Type = 0;
                pt.TimeStamp = DateTime.Now.Ticks;
                pt.DeviceHeight = (float)(YLength * LEDWidth * 0.001f);
                pt.DeviceWidth = (float)(XLength * LEDWidth * 0.001f);
                // A known id with status 0 or 4 becomes 0 and is dropped, with 7 it becomes 2 and
                // is updated; a new id with 7 becomes 1 and is added. Other codes keep their raw
                // value.
                if (PaintPoint.Contacts.ContainsKey(pt.Id))
                {
                    if (pt.Status == 0 || pt.Status == 4)
                    {
                        pt.Status = 0;
                        PaintPoint.Contacts.Remove(pt.Id);
                    }
                    else if (pt.Status == 7)
                    {
                        pt.Status = 2;
                        PaintPoint.Contacts[pt.Id] = pt;
                    }
                }
                else
                {
                    if (pt.Status == 7)
                    {
                        pt.Status = 1;
                        PaintPoint.Contacts[pt.Id] = pt;
                    }
                }
                // Pen colours other than these four leave Color at 0.
                if (PaintPoint.PenColor == System.Drawing.Color.Black)
                {
                    pt.Color = 0;
                }
                else if (PaintPoint.PenColor == System.Drawing.Color.Red)
                {
                    pt.Color = 1;
                }
                else if (PaintPoint.PenColor == System.Drawing.Color.Green)
                {
                    pt.Color = 2;
                }
                else if (PaintPoint.PenColor == System.Drawing.Color.Blue)
                {
                    pt.Color = 3;
                }
                int b = PaintPoint.ButtonType(ref pt);
                // ButtonType's result only counts for contacts with nonzero status: zero on a
                // press gives Type 4, zero on a later report leaves 0, positive gives -1. Negative
                // results and lifted contacts fall through to the size test.
                if (b >= 0 && pt.Status != 0)
                {

                    if (b == 0 && pt.Status == 1)
                    {
                        pt.Type = 4;
                    }
                    else if (b > 0)
                    {
                        pt.Type = -1;
                    }
                }
                else if (pt.Size.Width + pt.Size.Height > 2 * Form1.Finger_Width)
                {
                    pt.Type = 1;
                    PaintPoint.LastContacts[pt.Id] = pt;
                }
                else
                {
                    pt.Type = 0;
                    if (PaintPoint.LastContacts.ContainsKey(pt.Id))
                    {
                        // 500000 ticks are 50 ms, so a small contact within 50 ms of a differently
                        // typed entry keeps that type; the entry is only written here when the id
                        // is new.
                        if (PaintPoint.LastContacts[pt.Id].Type != pt.Type && pt.TimeStamp - PaintPoint.LastContacts[pt.Id].TimeStamp < 500000)
                        {
                            pt.Type = PaintPoint.LastContacts[pt.Id].Type;
                        }
                    }
                    else
                    {
                        PaintPoint.LastContacts[pt.Id] = pt;
                    }

                }


                PaintPoint.PointList.Enqueue(PaintPoint.ToPixel(pt));
                // Outside meeting mode the point is also rotated by PositonAngle, truncated to
                // tenths and queued in PointSendList.
                if (Form1.MEETINGMODE == 0)
                {
                    pt.DeviceWidth = (int)(XLength * LEDWidth / 1000);
                    pt.DeviceHeight = (int)(YLength * LEDWidth / 1000);
                    // Angle 1 maps (x, y) to (y, width - x), angle 2 to (height - y, x), angle 3
                    // mirrors both axes; angles 1 and 2 also swap the size and device dimensions.
                    if (PaintPoint.PositonAngle == 1)
                    {
                        float ft = pt.Point.X;
                        pt.Point.X = pt.Point.Y;
                        pt.Point.Y = (float)(XLength * LEDWidth / 1000) - ft;

                        // Swaps without a temporary: width 3 and height 5 become 8 and 3, then 5
                        // and 3.
                        pt.Size.Width = (pt.Size.Width + pt.Size.Height);
                        pt.Size.Height = (pt.Size.Width - pt.Size.Height);
                        pt.Size.Width = (pt.Size.Width - pt.Size.Height);

                        pt.DeviceHeight = (int)(XLength * LEDWidth / 1000);
                        pt.DeviceWidth = (int)(YLength * LEDWidth / 1000);
                    }
                    else if (PaintPoint.PositonAngle == 2)
                    {
                        float ft = pt.Point.Y;
                        pt.Point.Y = pt.Point.X;
                        pt.Point.X = (float)(YLength * LEDWidth / 1000) - ft;

                        pt.Size.Width = (pt.Size.Width + pt.Size.Height);
                        pt.Size.Height = (pt.Size.Width - pt.Size.Height);
                        pt.Size.Width = (pt.Size.Width - pt.Size.Height);

                        pt.DeviceHeight = (int)(XLength * LEDWidth / 1000);
                        pt.DeviceWidth = (int)(YLength * LEDWidth / 1000);
                    }
                    else if (PaintPoint.PositonAngle == 3)
                    {
                        pt.Point.X = (float)(XLength * LEDWidth / 1000) - pt.Point.X;
                        pt.Point.Y = (float)(YLength * LEDWidth / 1000) - pt.Point.Y;
                    }

                    // Truncates toward zero to one decimal: 12.37 becomes 12.3.
                    pt.Point.X = (int)(pt.Point.X * 10) * 0.1f;
                    pt.Point.Y = (int)(pt.Point.Y * 10) * 0.1f;

                    pt.Size.Width = (int)(pt.Size.Width * 10) * 0.1f;
                    pt.Size.Height = (int)(pt.Size.Height * 10) * 0.1f;

                    PaintPoint.PointSendList.Enqueue(pt);
                }
            }
        }
    }
}
