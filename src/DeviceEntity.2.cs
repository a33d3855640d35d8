using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
namespace Paint
{
    /// <summary>
    /// 设备实体。
    /// </summary>
    public class DeviceEntity : HIDDevice
    {

        /// <summary>
        /// 触摸框的X长度
        /// </summary>
        public static float DXLength = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

        /// <summary>
        /// 触摸框的Y长度
        /// </summary>
        public static float DYLength = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

        int deviceID;
        /// <summary>
        /// 设备ID
        /// </summary>
        public int DeviceID
        {
            get { return deviceID; }
        }
        static int deviceCount;

        /// <summary>
        /// 设备字符串。
        /// 如：iq_xxxxxx_xxxx
        /// </summary>
        public String DeviceString;
        string String;

        /// <summary>
        /// 设备类型
        /// 如：IQ或IB
        /// </summary>
        public string DeviceType;

        /// <summary>
        /// 设备维度
        /// 如：2D
        /// </summary>
        public string Dimension;

        /// <summary>
        /// 设备最大识别点个数
        /// </summary>
        public int PointMaxAmount;

        /// <summary>
        /// 设备X方向长
        /// </summary>
        public int XLength;
        /// <summary>
        /// 设备Y方向长
        /// </summary>
        public int YLength;
        /// <summary>
        /// 设备代表的放缩比例
        /// </summary>
        public int Scale;
        /// <summary>
        /// 设备代表的版本
        /// </summary>
        public string Version;
        /// <summary>
        /// 每分割X长度
        /// </summary>
        public List<int> XScat;
        /// <summary>
        /// 每分割Y长度
        /// </summary>
        public List<int> YScat;
        /// <summary>
        /// 电极分布向量集合
        /// </summary>
        public List<int> XCount;
        /// <summary>
        /// 电极排布向量集合
        /// </summary>
        public List<int> YCount;

        /// <summary>
        /// LED型号
        /// </summary>
        public string LEDType;

        /// <summary>
        /// 设备是否可用
        /// </summary>
        public bool Available
        {
            get
            {
                // A device counts as usable only once a device string has been fully parsed; until
                // then DeviceString stays empty.
                return Exists && Valid && DeviceString!="";
            }
        }
        /// <summary>
        /// 读取Device命令线程
        /// </summary>
        Thread thread;
        /// <summary>
        /// 读取Device命令线程的Routine
        /// </summary>
        void Routine()
        {
            // The loop runs until the device stops existing, so Dispose can end it by calling
            // Close and then joining the thread.
            while (Exists)
            {
                if (!Valid)
                {
                    Thread.Sleep(100);
                    continue;
                }
                // While no description has been parsed, the request sequence is resent about every
                // 300 ms and then at once again, with no pause after the last send.
                if (DeviceString == "")
                {
                    Send(new byte[] { 0xFF, 0xFE });
                    Thread.Sleep(100);
                    Send(new byte[] { 0xFF, 0xE8 });
                    Thread.Sleep(100);
                    Send(new byte[] { 0xFF, 0xFE });
                    Thread.Sleep(100);
                    Send(new byte[] { 0xFF, 0xDF, 0x01 });
                    continue;
                }
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// 类的构造函数
        /// </summary>
        /// <param name="path">设备的访问路径</param>
        internal DeviceEntity(string path)
            : base(path)
        {
            // Ids come from a shared static counter that is never reset or decremented, so ids are
            // not reused after a device is removed.
            deviceID = deviceCount++;
            DeviceString = "";
            String = "";
            XScat = new List<int>();
            YScat = new List<int>();
            XCount = new List<int>();
            YCount = new List<int>();
            thread = new Thread(new ThreadStart(Routine));
            thread.Start();
        }

        byte[] command;
        /// <summary>
        /// 设置当前命令
        /// </summary>
        /// <param name="c">命令</param>
        internal void SetCommand(byte[] c)
        {
            // Only the first command is sent at once; later calls just replace the stored command.
            if (command == null)
                Send(c);
            lock (this)
            {
                command = c;
            }
        }

        /// <summary>
        /// 数据接收事件的回调函数
        /// </summary>
        /// <param name="data"></param>
        protected override void DataReceived(byte[] data)
        {
            // Only reports whose second byte is 0xFA are handled; all other input is ignored.
            if (data[1] == 0xFA)
            {
                // A report not starting with 0x5F begins a new string; otherwise the text is
                // appended only while the buffer is empty or still ends with '_'. So a trailing
                // '_' marks a string that continues in the next report.
                if (data[2] != 0x5F)
                    String = "";
                if (String.EndsWith("_") || String == "")
                {
                    for (int i = 1; i < data.Length; i++)
                    {
                        if (data[i] == 0)
                        {
                            break;
                        }
                        // Bytes above 127 are skipped, and a zero byte ends the text of this
                        // report.
                        if (data[i] > 127)
                        {
                            continue;
                        }
                        String += ((Char)data[i]).ToString();
                    }
                    if (!String.EndsWith("_"))
                    {
                        ParseDeviceString();
                    }
                }
                return;

            }
        }
        /// <summary>
        /// 当前设备字符串所对应的LED宽度
        /// </summary>
        public double LEDWidth;

        /// <summary>
        /// 设备销毁函数
        /// </summary>
        internal void Dispose()
        {
            // Close must come first so that Exists turns false and the Routine loop can finish;
            // otherwise Join would block. Any exception from Join is swallowed.
            Close();
            try
            {
                thread.Join();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 设备字符串解析函数
        /// </summary>
        private void ParseDeviceString()
        {
            // Every field is reset before parsing, so values from an older string never survive a
            // new one. An unknown prefix leaves DeviceString empty, which keeps the device
            // unavailable and the request loop running.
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

            List<int> oldX = new List<int>();
            List<int> oldY = new List<int>();

            // Fields are split on '_' and identified by their first letter; a malformed number
            // throws here and is not caught.
            if (String.StartsWith("IB_") || String.StartsWith("IQ_"))
            {
                if (String.StartsWith("IQ_"))
                {
                    DeviceType = "IQ";
                }
                if (String.StartsWith("IB_"))
                {
                    DeviceType = "IB";
                }
                string[] ss_YY = String.Split('_');
                for (int i = 1; i < ss_YY.Length; i++)
                {
                    if (ss_YY[i].StartsWith("L"))
                    {
                        string[] ss = ss_YY[i].Substring(1).Split(',');
                        XLength = int.Parse(ss[0]);
                        YLength = int.Parse(ss[1]);
                        // The shared static board size takes the last parsed device, so with
                        // several frames attached, the last one parsed wins for all coordinate
                        // mapping.
                        DXLength = XLength;
                        DYLength = YLength;
                    }
                    if (ss_YY[i].StartsWith("P"))
                    {
                        PointMaxAmount = int.Parse(ss_YY[i].Substring(1));
                    }
                    if (ss_YY[i].StartsWith("S"))
                    {
                        string[] ss = ss_YY[i].Substring(1).Split(',');
                        int temp = 0;
                        for (int j = 0; j < ss.Length; j++)
                        {
                            if (ss[j].StartsWith("x") || ss[j].StartsWith("X"))
                            {
                                XScat.Add(int.Parse(ss[j].Substring(1)));
                                temp = 1;
                                continue;
                            }
                            if (ss[j].StartsWith("y") || ss[j].StartsWith("Y"))
                            {
                                YScat.Add(int.Parse(ss[j].Substring(1)));
                                temp = 2;
                                continue;
                            }
                            // In an S field, numbers before any x or y marker go into both lists,
                            // and numbers after a marker go to that axis only.
                            if (temp == 0 || temp == 1)
                            {
                                XScat.Add(int.Parse(ss[j]));
                            }
                            if (temp == 0 || temp == 2)
                            {
                                YScat.Add(int.Parse(ss[j]));
                            }
                        }
                    }
                    if (ss_YY[i].StartsWith("X"))
                    {
                        string[] ss = ss_YY[i].Substring(1).Split(',');
                        oldX.Clear();
                        for (int j = 0; j < ss.Length; j++)
                        {
                            oldX.Add(int.Parse(ss[j]));
                        }
                    }
                    if (ss_YY[i].StartsWith("Y"))
                    {
                        string[] ss = ss_YY[i].Substring(1).Split(',');
                        oldY.Clear();
                        for (int j = 0; j < ss.Length; j++)
                        {
                            oldY.Add(int.Parse(ss[j]));
                        }
                    }
                    if (ss_YY[i].StartsWith("V"))
                    {
                        Version = ss_YY[i].Substring(1);
                    }
                    if (ss_YY[i].StartsWith("E"))
                    {
                        Scale = int.Parse(ss_YY[i].Substring(1));
                    }
                    if(ss_YY[i].StartsWith("A"))
                    {
                        string[] ss = ss_YY[i].Substring(1).Split(',');
                        for (int j = 0; j < ss.Length; j++)
                        {
                            if (ss[j].StartsWith("TBDT"))
                            {
                                try
                                {
                                    // A malformed TBDT value leaves LEDWidth at its default of
                                    // 5788.
                                    LEDWidth = Double.Parse(ss[j].Substring(4));
                                }
                                catch (Exception) { }
                            }
                            if (ss[j].StartsWith("TM"))
                            {
                                LEDType = ss[j].Substring(2);
                            }
                        }
                    }
                }
                int tempCount;
                tempCount = XLength;
                for (int i = 0; i < oldX.Count; i++)
                {
                    tempCount -= oldX[i];
                }
                // Example: XLength 200 with an X field of 10,6 leaves 184, which gives XCount [64,
                // 64, 56, 6, 10]. Explicit counts are appended in reverse order after the 64-wide
                // chunks.
                while (tempCount > 0)
                {
                    if (tempCount > 64)
                    {
                        XCount.Add(64);
                        tempCount -= 64;
                    }
                    else
                    {
                        XCount.Add(tempCount);
                        tempCount = 0;
                    }
                }
                for (int i = oldX.Count - 1; i >= 0; i--)
                {
                    XCount.Add(oldX[i]);
                }
                tempCount = YLength;
                for (int i = 0; i < oldY.Count; i++)
                {
                    tempCount -= oldY[i];
                }
                while (tempCount > 0)
                {
                    if (tempCount > 64)
                    {
                        YCount.Add(64);
                        tempCount -= 64;
                    }
                    else
                    {
                        YCount.Add(tempCount);
                        tempCount = 0;
                    }
                }
                for (int i = oldY.Count - 1; i >= 0; i--)
                {
                    YCount.Add(oldY[i]);
                }
                // DeviceString is set last, so Available turns true only after every field has
                // been filled.
                DeviceString = String;
            }
        }
    }
}
