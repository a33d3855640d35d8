/*
 * Runs a hidden, maximized, borderless whiteboard window that draws touch contacts queued by
 * PaintPoint into page bitmaps, takes commands from a controlling window through posted messages
 * and WM_COPYDATA, and mirrors the board to an MQTT broker. Three background threads share static
 * state: checkMqttConnected builds and reconnects the client, DealPoint drains
 * PaintPoint.PointList into contacts and calls UpdateCanvas under a lock on BufferList, and
 * sendData turns PaintPoint.PointSendList into gzip-compressed JSON publishes. Each page is a pair
 * of bitmaps: buffer is what the screen shows, including eraser outlines, and origin holds ink
 * only and is used to repaint areas after overlays. Save, clear, restore and page changes write
 * JPEG files under SAVE_IMAGE_URL and enqueue image messages so remote viewers stay in step with
 * the board.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.IO.Compression;
using Paint.Properties;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Security.Cryptography.X509Certificates;
using com.force.json;
using System.Net.Security;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
namespace Paint
{
    public partial class Form1 : Form
    {
        public DeviceEntity deviceEntity;//硬件对象
        /// <summary>
        /// Window handle that every status and button-feedback PostMessage in this class is sent
        /// to.
        /// </summary>
        public static IntPtr INTR_POT;//核心程序句柄
        /// <summary>
        /// Set to 1 by WM_COPYDATA key "1" when the save path contains "LocalMode"; while it is 1,
        /// checkMqttConnected never connects and SendNowImage and clearFunction enqueue nothing for
        /// the broker.
        /// </summary>
        public static int MEETINGMODE = 0;//会议模式 0远程模式，1本地模式
        public static int LANGUAGE = 0;//语言选择 0中文，1英文，2繁体，3日文
        /// <summary>
        /// Follows WM_POT2UIPAINT_MODE: true only when that message's WParam is 1, which is also
        /// copied into PaintPoint.fenbimodle.
        /// </summary>
        public static bool FENBIMODE = false;//fenbi模式，开启时缩小触摸面积
        /// <summary>
        /// clearFunction compares RestoreList.Count against this value before it pushes a new
        /// snapshot, so at most this many snapshot files stay on disk.
        /// </summary>
        static int MAXRESTORECOUNT = 3;//恢复操作的最大次数
        static string CONFIG_URL = "";//配置文件路径
        static string USERNAME = "";//用户名
        static string LOGINTYPE = "";//登录方式CLOUD，LOCAL
        /// <summary>
        /// Prefix of every save directory; the meeting id and date are appended with no separator,
        /// so a value of "D:\\Pics\\" with meeting "123" gives "D:\\Pics\\123_" plus the date.
        /// </summary>
        static string SAVE_IMAGE_URL = "";//保存图片路径
        static bool SAVEALLIMAGEEXIT = false;//退出的时候保存全部图片
        static string NICKNAME = null;//昵称
        /// <summary>
        /// While this is empty, checkMqttConnected neither creates nor connects a client; once set
        /// it is the MQTT client id and the suffix of both topics.
        /// </summary>
        static string CLIENTID = "";//板卡ID
        /// <summary>
        /// sendData publishes nothing while this is empty; it is also written into every outgoing
        /// args object as meetno.
        /// </summary>
        static string MEETINGID = "";//会议ID
        public static bool UPLOADBOOL = false;//是否图片需要上传至服务器
        /// <summary>
        /// Replaced by the WParam of WM_POT2UIPAINT_ERASERTHRESHOLD.
        /// </summary>
        public static double Finger_Width = 11;//触摸笔笔头
        /// <summary>
        /// Displayed bitmap of each page, index-aligned with OriginList. The list object itself is
        /// the lock that keeps UpdateCanvas on the DealPoint thread and NewCanvas in the MQTT
        /// receive callback from touching the page at the same time.
        /// </summary>
        private static List<Bitmap> BufferList = new List<Bitmap>();
        /// <summary>
        /// Ink-only bitmap of each page at the same index as BufferList; UpdateCanvas copies
        /// regions from it to wipe overlays drawn only on the displayed bitmap.
        /// </summary>
        private static List<Image> OriginList = new List<Image>();//用于保存每一页的原始数据
        /// <summary>
        /// Index into BufferList and OriginList of the page being drawn on; NewCanvas sets it to
        /// the index the new page will take.
        /// </summary>
        private static int CurrentCanvas = 0;//画板起始页
        /// <summary>
        /// The tips button is a square of side Width * tipScale placed Width * tipScale *
        /// offsetScale from the right edge; at a width of 1920 that is a side of 115 and an X of
        /// 1920 - 109 = 1811.
        /// </summary>
        static float tipScale = 0.06f;
        static float offsetScale = 0.95f;
        /// <summary>
        /// Paths of temporary JPEG snapshots taken by clearFunction before each clear;
        /// RestoreOperate pops the newest, draws it back and deletes its file.
        /// </summary>
        private Stack<string> RestoreList = new Stack<string>();
        /// <summary>
        /// Set by WM_COPYDATA key "5"; checkMqttConnected creates no client while it is null.
        /// </summary>
        private static string MQTT_BROKER_ADDRESS = null;

        /// <summary>
        /// Example of the JSON envelope (ver, time, seq, from_user, to_user, msg_type, clientid,
        /// args) that sendData and the upload reply assemble.
        /// </summary>
        public static string messageTest=
            "{\"ver\":\"v1.0.0\",\"time\":1475048767204,\"seq\":\"1475048767204_toapp\",\"from_user\":\"user@mail.example\",\"to_user\":\"server\",\"msg_type\":\"BOARDMQTT/USER/POTBOARD/LIVESTART/REQ\",\"clientid\":\"POTID\",\"args\":{\"meetno\":\"12345\"}}";

        //Topic：发布到"V1/POT/USER/PUB/客户端ID"，订阅"V1/POT/USER/SUB/客户端ID"
        private static string PUBTOPICNAME = "V1/POT/USER/PUB/"; // definisce il topic di Publish(BYOD订阅的内容)
        /// <summary>
        /// Both topics get CLIENTID appended: every publish goes to PUBTOPICNAME plus the id, and
        /// the subscription made after each successful connect is SUBTOPICNAME plus the id.
        /// </summary>
        private static string SUBTOPICNAME = "V1/POT/USER/SUB/"; // definisce il topic di Subscribe(BYOD发布的主题)
        /// <summary>
        /// Shared by all three threads; WM_COPYDATA key "5" sets it to null so checkMqttConnected
        /// builds a new client for the new broker address on its next pass.
        /// </summary>
        public static MqttClient client = null;

        #region 手机端与极简板连接参数
        /// <summary>
        /// Posts the message to the target window's queue and returns without waiting for it to be
        /// handled.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        [DllImport("user16.dll")]
         public static extern int PostMessage(IntPtr hwnd,int wMsg,short WparamLo,short WparamHi,short LParamLo,short LparamHi);

        /// <summary>
        /// Win32 check used by NetWorkStatus; checkMqttConnected calls it on every 100 ms pass
        /// before trying to connect.
        /// </summary>
        [DllImport("wininet.dll")]//检测是否连接互联网
        private static extern bool InternetGetConnectedState(int Description, int ReservedValue);

        private const int TWF_WANTPALM = 0x00000002;

        /// <summary>
        /// WndProc only marks this message handled; the points that get drawn arrive through
        /// PaintPoint.PointList instead.
        /// </summary>
        public const int WM_TOUCH = 0x0240;

        //触屏笔事件
        private const int TOUCHEVENTF_MOVE = 0x0001;
        private const int TOUCHEVENTF_DOWN = 0x0002;
        private const int TOUCHEVENTF_UP = 0x0004;
        private const int TOUCHEVENTF_INRANGE = 0x0008;
        private const int TOUCHEVENTF_PRIMARY = 0x0010;
        private const int TOUCHEVENTF_NOCOALESCE = 0x0020;
        private const int TOUCHEVENTF_PEN = 0x0040;
        private const int TOUCHEVENTF_PALM = 0x0080;

        //触摸结构
        private const int TOUCHINPUTMASKF_TIMEFROMSYSTEM = 0x0001;
        private const int TOUCHINPUTMASKF_EXTRAINFO = 0x0002;
        private const int TOUCHINPUTMASKF_CONTACTAREA = 0x0004;
        //来自USB Demo的消息
        private const int WM_USER = 0x0400;
        /// <summary>
        /// These values overlap the WM_POT2UIPAINT_* block below: WM_UIPAINTHIDE and
        /// WM_POT2UIPAINT_HIDE are both WM_USER + 600, and the SHOW and CLOSE pairs match too, so
        /// each WndProc case handles the message under either name.
        /// </summary>
        private const int WM_UIPAINTHIDE = (WM_USER + 600);
        private const int WM_UIPAINTSHOW = (WM_USER + 601);
        private const int WM_UIPAINTNEW = (WM_USER + 602);
        private const int WM_UIPAINTNEXT = (WM_USER + 603);
        private const int WM_UIPAINTPREVIOUS = (WM_USER + 604);
        private const int WM_UIPAINTCLEAR = (WM_USER + 605);
        private const int WM_UIPAINTPENRED = (WM_USER + 606);
        private const int WM_UIPAINTPENBLUE = (WM_USER + 607);
        private const int WM_UIPAINTPENBLACK = (WM_USER + 608);
        private const int WM_UIPAINTCLOSE = (WM_USER + 609);

        //Pot与UIPaint之间的消息 
        private const int WM_POT2UIPAINT_COPYDATA = 0x004A;

        /// <summary>
        /// Messages from the controlling window to this form; the WParam carries the argument, such
        /// as an angle index, a threshold, a flag or a packed position.
        /// </summary>
        private const int WM_POT2UIPAINT_HIDE = (WM_USER + 600);
        private const int WM_POT2UIPAINT_SHOW = (WM_USER + 601);
        private const int WM_POT2UIPAINT_CLOSE = (WM_USER + 609);
        /// <summary>
        /// WParam 0 to 3 selects PaintPoint.PositonAngle; a change of angle clears the page and the
        /// restore history.
        /// </summary>
        private const int WM_POT2UIPAINT_TOUCHSENSOR_ANGLE = (WM_USER + 610);
        private const int WM_POT2UIPAINT_ERASERTHRESHOLD = (WM_USER + 611);
        private const int WM_POT2UIPAINT_SWITCH = (WM_USER + 612);
        private const int WM_POT2UIPAINT_SAVEALL = (WM_USER + 613);
        private const int WM_POT2UIPAINT_RESTORE = (WM_USER + 614);
        private const int WM_POT2UIPAINT_BUTTONTYPE = (WM_USER + 615);
        private const int WM_POT2UIPAINT_LANGUAGE = (WM_USER + 616);
        private const int WM_POT2UIPAINT_UPLOAD2SERVER = (WM_USER + 617);
        /// <summary>
        /// WParam packs two 16-bit values: the low word is the first argument to
        /// PaintPoint.InitialButtonSize and the high word the second, so 0x00500060 gives 96 and
        /// 80.
        /// </summary>
        private const int WM_POT2UIPAINT_BUTTON_SIZE = (WM_USER + 620);
        /// <summary>
        /// Each of these hands its WParam to PaintPoint.InitialButtonPosition for one on-board
        /// button.
        /// </summary>
        private const int WM_POT2UIPAINT_BUTTON_CLEAR = (WM_USER + 621);
        private const int WM_POT2UIPAINT_BUTTON_SAVE = (WM_USER + 622);
        private const int WM_POT2UIPAINT_BUTTON_SWITCH = (WM_USER + 623);
        private const int WM_POT2UIPAINT_BUTTON_PRE = (WM_USER + 624);
        private const int WM_POT2UIPAINT_BUTTON_NEXT = (WM_USER + 625);
        private const int WM_POT2UIPAINT_BUTTON_RED = (WM_USER + 626);
        private const int WM_POT2UIPAINT_BUTTON_BLUE = (WM_USER + 627);
        private const int WM_POT2UIPAINT_BUTTON_BLACK = (WM_USER + 628);
        private const int WM_POT2UIPAINT_BUTTON_FUNC = (WM_USER + 629);

        /// <summary>
        /// WParam 1 turns FENBIMODE on, and any other value turns it off.
        /// </summary>
        private const int WM_POT2UIPAINT_MODE = (WM_USER + 618);
        
        /// <summary>
        /// Messages this form posts back to INTR_POT to report visibility, save results and button
        /// presses.
        /// </summary>
        private const int WM_UIPAINT2POT_ISHIDING = (WM_USER + 801);
        private const int WM_UIPAINT2POT_ISSHOWING = (WM_USER + 802);
        public const int WM_UIPAINT2POT_TOUCHSENSOR_SIZE = (WM_USER + 803);
        public const int WM_UIPAINT2POT_TOUCHSENSOR_LIGHT = (WM_USER + 804);
        /// <summary>
        /// Posted with wParam 1 after a save whose tips flag is set succeeds, and with wParam 0
        /// when a save or a temporary rescale fails.
        /// </summary>
        public const int WM_UIPAINT2POT_SAVE_END = (WM_USER + 805);
        public const int WM_UIPAINT2POT_TOUCHSENSOR_TYPE = (WM_USER + 806);
        public const int WM_UIPAINT2POT_FINISH_SCAN = (WM_USER + 807);
        //按钮反馈
        public const int WM_UIPAINT2POT_BUTTON_CLEAR = (WM_USER + 821);
        public const int WM_UIPAINT2POT_BUTTON_SAVE = (WM_USER + 822);
        public const int WM_UIPAINT2POT_BUTTON_SWITCH = (WM_USER + 823);
        public const int WM_UIPAINT2POT_BUTTON_PRE = (WM_USER + 824);
        public const int WM_UIPAINT2POT_BUTTON_NEXT = (WM_USER + 825);
        public const int WM_UIPAINT2POT_BUTTON_RED = (WM_USER + 826);
        public const int WM_UIPAINT2POT_BUTTON_BLUE = (WM_USER + 827);
        public const int WM_UIPAINT2POT_BUTTON_BLACK = (WM_USER + 828);
        public const int WM_UIPAINT2POT_BUTTON_FUNC = (WM_USER + 829);

        //This is the Message for when the display changes.
        private const int WM_DISPLAYCHANGE = 126;

        /// <summary>
        /// Runs sendData; like the other two worker threads it is a background thread, so it does
        /// not keep the process alive.
        /// </summary>
        private Thread sendMqttThread = null;
        private Thread checkMqtt = null;

        //处理数据的线程
        private Thread DealPointThread = null;

        //直播开始、直播数据、直播结束的消息类型
        private const string LIVESTART = "BOARDMQTT/USER/POTBOARD/LIVESTART/REQ";
        /// <summary>
        /// msg_type values of the live stream; sendData writes these strings literally instead of
        /// using the constants.
        /// </summary>
        private const string LIVEDATA = "BOARDMQTT/USER/POTBOARD/LIVEDATA/REQ";
        private const string LIVEEND = "BOARDMQTT/USER/POTBOARD/LIVEEND/REQ";
        
        //上传图片请求及结果的消息类型
        private const string UPLOAD = "BOARDMQTT/SER/IMAGE/UPLOAD/REQ";
        /// <summary>
        /// msg_type of the reply that client_MqttMsgPublishReceived publishes for every message it
        /// receives.
        /// </summary>
        private const string UPLOADRES = "BOARDMQTT/SER/IMAGE/UPLOAD/RES";

        // struct describing console touch input:
        //结构体描述控制台触摸
        public struct TOUCHINPUT
        {
            /// <summary>
            /// Field order and sizes follow the Win32 TOUCHINPUT layout, whose x and y are in
            /// hundredths of a physical pixel; touchInputSize is taken from Marshal.SizeOf of this
            /// struct to pass as cbSize.
            /// </summary>
            public int x;
            public int y;
            public IntPtr hSource;
            public int dwID;
            public int dwFlags;
            public int dwMask;
            public int dwTime;
            public IntPtr dwExtraInfo;
            public int cxContact;
            public int cyContact;
        } // TOUCHINPUT

        /// <summary>
        /// Matches the Win32 COPYDATASTRUCT layout so WndProc can read a WM_COPYDATA LParam with
        /// Message.GetLParam.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;       //用于传递数字   
            public int cbData;     //lpData中数据大小   
            public IntPtr lpData;    //发送给接收程序的数据   
        }

        [DllImport("user32")]
        public static extern bool RegisterTouchWindow(IntPtr hWnd, uint ulFlags);

        [DllImport("user32")]
        public static extern bool UnregisterTouchWindow(IntPtr hWnd);

        [DllImport("user32")]
        public static extern bool IsTouchWindow(IntPtr hWnd, out uint ulFlags);

        /// <summary>
        /// Fills pInputs with up to cInputs entries for a WM_TOUCH handle; cbSize must equal the
        /// managed struct size.
        /// </summary>
        [DllImport("user32")]
        public static extern bool GetTouchInputInfo(IntPtr hTouchInput, int cInputs,
            [In, Out] TOUCHINPUT[] pInputs, int cbSize);

        [DllImport("user32")]
        public static extern void CloseTouchInputHandle(IntPtr lParam);
        #endregion
        #region 画板参数
        /// <summary>
        /// PEM bytes of the certificate whose thumbprint ValidateServerCertificate accepts when the
        /// normal TLS chain check reports errors.
        /// </summary>
        public static byte[] serverCrtData = Encoding.UTF8.GetBytes("-----BEGIN CERTIFICATE-----MIIDmDCCAoACCQC45SpUGYJGRDANBgkqhkiG9w0BAQUFADCBjjELMAkGA1UEBhMCQ04xETAPBgNVBAgMCFNoYW5naGFpMREwDwYDVQQHDAhTaGFuZ2hhaTESMBAGA1UECgwJVWl3b3Jrc0NBMRAwDgYDVQQLDAdVaXdvcmtzMRIwEAYDVQQDDAlVaXdvcmtzQ0ExHzAdBgkqhkiG9w0BCQEWEHl6Y3VpQHVpd29ya3MuY24wIBcNMTYxMTA5MTUyOTIzWhgPMjExNjEwMTYxNTI5MjNaMIGKMQswCQYDVQQGEwJDTjERMA8GA1UECAwIU2hhbmdoYWkxETAPBgNVBAcMCFNoYW5naGFpMRAwDgYDVQQKDAdVaXdvcmtzMRAwDgYDVQQLDAdVaXdvcmtzMRAwDgYDVQQDDAdVaXdvcmtzMR8wHQYJKoZIhvcNAQkBFhB5emN1aUB1aXdvcmtzLmNuMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAkHwGQqIOWBinzfp1K/bpjvGjx5VCJWMiAQB2qMQp2KNTaAzy/QOmHFkgo1t3TJ7bM4Uu1ZxRfhqILAGMEPUNNuTla2LqbWSqe11D7XXoKbTpqw6Y7tz4xPQ8cYVgVFvj5pQyab0QsoU0ZQHHQkEUIdITgUD+oPDgS2yFwjgkPKtbfMlLuBCKC+/PUNN82ntXomkp2+OvVfyK96YdkZ53O1H6/Dn38p3/PYKsEjxHMauwtzMokS/nYqvzKutWZH4cKGeqAIXbgyq4ib7U6MmBQ+CQdJyaIe3szFOVmCsMybXAZmFvzQxyESFfAeIBUp07ochpJd8AkLJK4RJKbb3H3QIDAQABMA0GCSqGSIb3DQEBBQUAA4IBAQCqxqRAhBILQ2qCi6JrtcYh9jFAEtk2XOpOmYq5QE2z/GmfaMKUA4jsGEcesKY8WrmVE/FxaN4BPwvUDtFz7SkSCi9zm+wnu/x4yp51VUYIIDsj467FqQDZ79Oq+Fz+MN6oHuXR8McD1HXmAI1LO63yxFnIwmYAC/Ir+puNAcmwpIHVt6VzBqWnfgLnnIWrWHW1sQebxrXzGaxevuWuAyXEDBitjVn/0OE1KbOQrAd8JJIpSPWm//NbnoOVe7+MtMn1Tw3SFkqQwfoXmVrBW/uL6HcJ5xIrGHAwH+d6h7AjxinN4eAP5QaKGwgNoDikVyMZWxXo9FoMaAesqGIxqSeu-----END CERTIFICATE-----");

        private NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        /// <summary>
        /// Tray menu items; WM_POT2UIPAINT_LANGUAGE reapplies their localized text from resources
        /// after changing the UI culture.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem Clear;
        private System.Windows.Forms.ToolStripMenuItem Save;
        private System.Windows.Forms.ToolStripMenuItem Switch;
        private System.Windows.Forms.ToolStripMenuItem PrePage;
        private System.Windows.Forms.ToolStripMenuItem NextPage;
        private System.Windows.Forms.ToolStripMenuItem RedPen;
        private System.Windows.Forms.ToolStripMenuItem BluePen;
        private System.Windows.Forms.ToolStripMenuItem BlackPen;
        private System.Windows.Forms.ToolStripMenuItem Function;
        private System.Windows.Forms.ToolStripMenuItem Restore;
        private System.Windows.Forms.ToolStripMenuItem LoadImage;

        /// <summary>
        /// Kept as a field so the language handler can reapply localized resources after
        /// InitializeComponent has finished.
        /// </summary>
        private ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));//主程序语言
        /// <summary>
        /// Byte size of TOUCHINPUT for GetTouchInputInfo's cbSize argument.
        /// </summary>
        private int touchInputSize = Marshal.SizeOf(new TOUCHINPUT());

        Bitmap WaterMark = Resources.watermark;

        /// <summary>
        /// Color set by the red, blue and black actions; UpdateCanvas builds each stroke pen from
        /// this color and width times contact.Bord.
        /// </summary>
        Pen ColoredPen = new Pen(Color.Black, 1);

        SoundPlayer player = new SoundPlayer("C:\\tap.wav");

        /// <summary>
        /// Ids of contacts that reported Status 0; UpdateCanvas deletes them from contacts only
        /// after drawing, so a stroke's final segment still renders.
        /// </summary>
        List<int> toRemove = new List<int>();
        /// <summary>
        /// Live touch contacts keyed by PaintPoint point Id; DealPoint creates and updates them and
        /// UpdateCanvas draws and prunes them.
        /// </summary>
        Dictionary<int, Contact> contacts = new Dictionary<int, Contact>();
        /// <summary>
        /// Eraser rectangles from the previous UpdateCanvas pass; the next pass restores them from
        /// origin to wipe the outline and bridges them to the new eraser position.
        /// </summary>
        List<Rectangle> erased = new List<Rectangle>();
        /// <summary>
        /// Rectangles that UpdateCanvas restores from origin, adds to the screen refresh list and
        /// then empties.
        /// </summary>
        List<Rectangle> removed = new List<Rectangle>();

        /// <summary>
        /// 提示文本显示
        /// </summary>
        private PictureBox tipsPic;
        /// <summary>
        /// Small button in the top right corner that toggles the tipsPic help image.
        /// </summary>
        private PictureBox tips;

        /// <summary>
        /// Displayed bitmap of the current page, drawn through gb; it gets ink plus eraser
        /// outlines.
        /// </summary>
        Bitmap buffer = null;
        /// <summary>
        /// Ink-only bitmap of the current page, drawn through go; it never gets eraser outlines.
        /// </summary>
        Image origin=null;
        Bitmap background=null;
        /// <summary>
        /// Graphics on buffer, recreated whenever buffer is replaced by a page change or resize.
        /// </summary>
        Graphics gb = null;
        /// <summary>
        /// Graphics on origin, recreated together with gb.
        /// </summary>
        Graphics go = null;
        /// <summary>
        /// Window Graphics from CreateGraphics, used to copy buffer to the screen outside Paint
        /// events.
        /// </summary>
        Graphics gp = null;
        /// <summary>
        /// Scratch Graphics for the save and rescale bitmaps.
        /// </summary>
        Graphics gs = null;

        /// <summary>
        /// When true, UpdateCanvas joins consecutive points of a stroke with a filled Bezier
        /// ribbon; when false, it draws only a dot at each point.
        /// </summary>
        bool line = true;

        #endregion

        /// <summary>
        /// InitializeComponent also calls HidePaint first, so the form starts hidden and the
        /// controlling window gets an is-hiding notice.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 检测mqtt服务器连接
        /// </summary>

        private void checkMqttConnected()
        {
            // Never returns; every 100 ms, in remote mode with a client id and a network
            // connection, it either creates the TLS client once the broker address is known or, if
            // that client is disconnected, tries to connect, subscribe and resend the current
            // page.
            while (true)
            {
                #region 连接发送消息的连接
                //如果不是本地模式才可以连接

                if (!CLIENTID.Equals("") && NetWorkStatus()&& MEETINGMODE==0)
                {
                    // A null client means either no client has been made yet or WM_COPYDATA key
                    // "5" discarded it for a new broker.
                    if (client == null)
                    {
                        try
                        {
                            if (MQTT_BROKER_ADDRESS != null)
                            {
                                // Port 8883 with TLS 1.0; the server certificate goes through
                                // ValidateServerCertificate and no client certificate is supplied.
                                client = new MqttClient(MQTT_BROKER_ADDRESS, 8883, true, uPLibrary.Networking.M2Mqtt.MqttSslProtocols.TLSv1_0,
                                new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                                //添加从服务端返回数据回调的方法
                                client.MqttMsgPublishReceived += client_MqttMsgPublishReceived;
                            }
                        }
                        catch (Exception e1)
                        {
                            System.Diagnostics.Debug.WriteLine("连接服务器失败!" + e1.ToString());
                            client = null;

                            // continue goes straight to the next pass and skips the 100 ms sleep
                            // at the bottom of the loop.
                            continue;
                        }
                    }
                    else
                    {
                        if (!client.IsConnected)
                        {
                            try
                            {
                                // Connect returns the broker's CONNACK return code, in which 0
                                // means the connection was accepted.
                                byte code = client.Connect(CLIENTID);
                                //连接到服务器
                                if (code == 0)
                                {
                               
                                    System.Diagnostics.Debug.WriteLine("连接成功" );
                                    //订阅来自服务端的消息
                                    client.Subscribe(new string[] { SUBTOPICNAME + CLIENTID }, new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE });
                                    // Right after each successful connect the current page is
                                    // queued as an image, so viewers joining or rejoining see the
                                    // whole board first.
                                    SendNowImage();
                                }
                                else
                                {
                                    System.Diagnostics.Debug.WriteLine("连接失败");
                                }
                            }
                            catch (Exception e2)
                            {
                                System.Diagnostics.Debug.WriteLine("尝试重连失败!失败信息" + e2.ToString());

                            }
                        }
                    }
                }

                #endregion
                Thread.Sleep(100);
            }
        }


        /// <summary>
        /// Runs on the MQTT client's thread for each publish on the subscribed topic. The payload
        /// is gzip JSON whose args hold app_toptic and an optional base64 image; a non-empty image
        /// becomes a new page that is echoed back, and every message is answered with an UPLOADRES
        /// reply with state "0".
        /// </summary>
        private void client_MqttMsgPublishReceived(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("返回数据");
            // Incoming payloads are expected to be gzip-compressed UTF-8 JSON, the same encoding
            // the publishes here use.
            string receivemsg = System.Text.Encoding.UTF8.GetString(GZipDeCompress(e.Message));
            JSONObject receStr = new JSONObject(receivemsg);
            JSONObject resData = (JSONObject)receStr.get("args");

            string app_toptic = resData.getString("app_toptic");

            string imgBase64 = resData.getString("image");

            if (!"".Equals(imgBase64))
            {
                //与画点线程互斥，画板不在画线时被替换
                lock (BufferList)
                {
                    // NewCanvas appends the image as a new last page and makes it current;
                    // SendNowImage then queues that page so other viewers switch to it.
                    NewCanvas(Base64ToImage(imgBase64));
                    SendNowImage();
                }
            }

            //回复上传成功
            JSONObject MessToPhone = new JSONObject();

            //将时间戳转成字符串
            string loginSeq = System.DateTime.Now.Ticks.ToString();
            // time and seq are DateTime.Now.Ticks, that is, 100-nanosecond units since year 1 in
            // local time, not Unix milliseconds.
            MessToPhone.put("ver", "v1.0.0");
            MessToPhone.put("time", loginSeq);
            MessToPhone.put("clientid", CLIENTID);
            MessToPhone.put("seq", loginSeq);

            MessToPhone.put("from_user", USERNAME);
            MessToPhone.put("to_user", "");
            MessToPhone.put("msg_type", UPLOADRES);

            JSONObject args = new JSONObject();

            // The requester's app_toptic value is returned unchanged so the reply can be matched
            // to its request.
            args.put("app_toptic", app_toptic);
            args.put("state", "0");
            args.put("meetno", MEETINGID);
            MessToPhone.put("args", args);
            string jsonMess = MessToPhone.ToString();
            try
            {
                //发送回复主题
                if (client != null && client.IsConnected)
                {
                    // Sent with QoS 0 and no retain flag, so a reply is lost if the link drops
                    // before delivery.
                    client.Publish(PUBTOPICNAME + CLIENTID, GZipCompress(Encoding.UTF8.GetBytes(jsonMess)), MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, false);

                    System.Diagnostics.Debug.WriteLine("回复的主题:" + PUBTOPICNAME + CLIENTID);
                    System.Diagnostics.Debug.WriteLine("回复的数据" + jsonMess);

                }
            }
            catch (Exception e1)
            {
                System.Diagnostics.Debug.WriteLine("发送回复消息失败!", e1.ToString());
            }
        }

        /// <summary>
        /// 验证服务端证书是否有效
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts any certificate the platform validated without errors. Otherwise it accepts
            // only a certificate whose thumbprint equals that of the embedded serverCrtData, so a
            // self-signed broker certificate works when it is exactly that one.
            if (sslPolicyErrors == SslPolicyErrors.None) //无错误，则直接通过有效性验证
                return true;
            if (certificate is X509Certificate2)
            {
                X509Certificate2 cert2 = (X509Certificate2)certificate;
                // Parsed from the embedded PEM bytes on every validation; Thumbprint is the SHA-1
                // hash as uppercase hex, the same format on both sides.
                X509Certificate2 cert3 = new X509Certificate2(serverCrtData);
                //给定的serverCrt

                if (cert3.Thumbprint.Equals(cert2.Thumbprint))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 发送画板数据到服务器
        /// </summary>
        public static void sendData()
        {
            // Never returns; every 100 ms it dequeues the points PaintPoint has queued and
            // publishes them as one gzip JSON LIVEDATA message.
            string timeStamp;
            string sendData;
            string sendData1;
            int l;
            // Selects the message kind, 0 for LIVESTART, 1 for LIVEDATA and 2 for LIVEEND; it
            // starts at 1 and the loop never changes it.
            int flagData = 1;
            while (true)
            {
                sendData = "";
                sendData1 = "";
                l = 0;
                timeStamp = System.DateTime.Now.Ticks.ToString();
                // Without a meeting id or known board dimensions nothing is dequeued, so queued
                // points wait until both are set.
                if (!MEETINGID.Equals("") && DeviceEntity.YLength != 0 && DeviceEntity.XLength != 0)
                {

                    if (flagData == 0)
                    {
                        sendData = "{\"ver\": \"v1.0.0\",\"time\":" + timeStamp + ",\"seq\":\"" + timeStamp + "_toboard\",\"from_user\": \"" + USERNAME + "" +
                        "\",\"to_user\": \"\",\"msg_type\": \"BOARDMQTT/USER/POTBOARD/LIVESTART/REQ\",\"args\": {\"meetno\":\"" + MEETINGID + "\"}}";
                        sendData1 = "";
                    }
                    else if (flagData == 1)
                    {

                        // The frames array is opened here and each dequeued point appends one
                        // object; sendData1 closes the array and adds device size, meeting and
                        // board ids.
                        sendData = "{\"ver\": \"v1.0.0\",\"time\":" + timeStamp + ",\"seq\":\"" + timeStamp + "_toboard\",\"from_user\": \"" + USERNAME + "\",\"to_user\": \"\",\"msg_type\": \"BOARDMQTT/USER/POTBOARD/LIVEDATA/REQ\",\"args\": {\"data\": {\"frames\": [[";

                        // Board size comes from LED counts times LEDWidth / 1000, so XLength 200
                        // and LEDWidth 5000 give a dev_width of 1000.
                        sendData1 = "]],\"dev_width\": " + (int)(DeviceEntity.XLength*DeviceEntity.LEDWidth/1000) + ",\"dev_height\":" + (int)(DeviceEntity.YLength * DeviceEntity.LEDWidth / 1000)
                            + ",\"len_unit\": 1 },\"meetno\": \"" + MEETINGID + "\",\"potid\": \"" + CLIENTID + "\"},\"clientid\": \"" + CLIENTID + "\"}";

                        // At angles 1 and 2 the board is turned a quarter turn, so width and
                        // height are swapped.
                        if (PaintPoint.PositonAngle == 1 || PaintPoint.PositonAngle == 2)
                        {
                            sendData1 = "]],\"dev_width\": " + (int)(DeviceEntity.YLength * DeviceEntity.LEDWidth / 1000) + ",\"dev_height\":" + (int)(DeviceEntity.XLength * DeviceEntity.LEDWidth / 1000)
                            + ",\"len_unit\": 1 },\"meetno\": \"" + MEETINGID + "\",\"potid\": \"" + CLIENTID + "\"},\"clientid\": \"" + CLIENTID + "\"}";
                        }
                        // The count is taken once, so points enqueued while this loop runs wait
                        // for the next pass; l also gates the publish below.
                        l = PaintPoint.PointSendList.Count;
                        for (int i = 0; i < l; i++)
                        {
                            PaintPoint.PointInfo tmp = PaintPoint.PointSendList.Dequeue();
                            // Type 4 and above (4 is queued by clearFunction, 5 by a save to
                            // upload) carry no point, Type 3 carries a base64 page image in img,
                            // and Types 0 and 1 carry the point's color, depth, size, id, status
                            // and position.
                            if (tmp.Type >= 0)
                            {
                               //橡皮 
                                if (tmp.Type>=4)
                                {
                                    sendData = sendData + "{\"img\":\"\",\"pt\":{},\"t\":" + tmp.Type + 
                                  ",\"ts\":" + tmp.TimeStamp + "}";
                                }
                                else if (tmp.Type == 3)
                                {
                                    sendData = sendData + "{\"img\":\"" + tmp.imgPath + "\",\"pt\":{},\"t\":" +
                                 tmp.Type + ",\"ts\":" + tmp.TimeStamp + "}";
                                }
                                else if(tmp.Type==0 ||tmp.Type==1)
                                {
                                    sendData = sendData + "{\"img\":\"\",\"pt\":{\"c\":" + tmp.Color + 
                                       ",\"d\":" + tmp.Depth + ",\"h\":" + tmp.Size.Height 
                                       + ",\"id\":" + tmp.Id + ",\"s\":" + tmp.Status + 
                                       ",\"w\":" + tmp.Size.Width + ",\"x\":" + tmp.Point.X
                                       + ",\"y\":" + tmp.Point.Y 
                                       + "},\"t\":" + tmp.Type + ",\"ts\":" + tmp.TimeStamp + "}";
                                }

                                // Separates entries with commas but places none after the last
                                // dequeued item.
                                if (i != l - 1)
                                {
                                    sendData = sendData + ",";
                                }
                            }
                        }
                    }
                    else if (flagData == 2)
                    {
                        sendData = "{\"ver\": \"v1.0.0\",\"time\":" + timeStamp + ",\"seq\":\"" + timeStamp + "_toboard\",\"from_user\": \"" + USERNAME + "\",\"to_user\": \"\",\"msg_type\": \"BOARDMQTT/USER/POTBOARD/LIVEEND/REQ\",\"args\": {\"meetno\":" + MEETINGID + "}}";
                        sendData1 = "";
                    }
                    try
                    {
                        // Passes that dequeued nothing publish nothing.
                        if (client != null && client.IsConnected && l > 0)
                        {
                            client.Publish(PUBTOPICNAME + CLIENTID, GZipCompress(Encoding.UTF8.GetBytes(sendData + sendData1)), MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, false);
                            System.Diagnostics.Debug.WriteLine("发送的数据:" + sendData + sendData1);
                        }
                    }
                    catch (Exception e1)
                    {
                        System.Diagnostics.Debug.WriteLine("发送数据失败!失败信息", e1.ToString());
                    }
                }
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// In remote mode, queues a Type 3 message carrying the current page: the page is saved as
        /// a temporary JPEG, reloaded, rescaled to the board's physical size, base64-encoded, and
        /// the file is deleted. If saving fails, the message is still queued with no image set.
        /// </summary>
        private void SendNowImage()
        {
            //是否在本地模式
            if (MEETINGMODE == 0)
            {
                PaintPoint.PointInfo tmepPoint1;
                //然后发送新的图片
                tmepPoint1 = new PaintPoint.PointInfo();
                tmepPoint1.Type = 3;

                try
                {
                    string path = saveFunction(true, false);
                    if (path != "")
                    {
                        // Reading the bytes into a MemoryStream first leaves no handle open on the
                        // file, so File.Delete below can remove it.
                        Image tempImg_tmep = Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
                        tempImg_tmep = GetScaleImage(tempImg_tmep);
                        tmepPoint1.imgPath = Convert.ToBase64String(ImageToBytes(tempImg_tmep));
                        tempImg_tmep.Dispose();
                        File.Delete(path);
                    }

                }
                catch (Exception e1)
                {
                    System.Diagnostics.Debug.WriteLine("发送当前图片出错!,错误信息:" + e1.ToString());
                }
                //发送图片更换请求
                PaintPoint.PointSendList.Enqueue(tmepPoint1);
            }
        }
        #region Window Methods

        /// <summary>
        /// Hides the form, places the tips button, starts the MQTT, point-processing and sending
        /// threads, creates page 0, registers for touch and reads the connected devices.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            //Hide the form right away.
            this.Hide();

            ShowInTaskbar = false;

            // The tips button is a square of side Width * tipScale, shifted left from the right
            // edge by 95 percent of that side.
            tips.Size = new Size((int)(this.Width * tipScale), (int)(this.Width * tipScale));
            tips.Location = new Point(this.Width-(int)(this.Width*tipScale*offsetScale), (int)(0));
            tips.BackColor = Color.Transparent;

          

            //Start the thread for messages
            checkMqtt = new Thread(checkMqttConnected);
            checkMqtt.IsBackground = true;
            checkMqtt.Start();

            //Launch Thread of Deal Touch Point
            DealPointThread = new Thread(DealPoint);
            DealPointThread.IsBackground = true;
            DealPointThread.Start();

            //Launch Thread of Try and Send Data
            sendMqttThread = new Thread(sendData);
            sendMqttThread.IsBackground = true;
            sendMqttThread.Start();
           
            // Creates page 0, so buffer, origin and their Graphics objects exist before the first
            // page change or drawing pass.
            NewCanvas();
            //Try create new WM_TOUCH
            try
            {
                // Flags 0 asks for coalesced touch input without palm reporting; the catch covers
                // systems where user32 has no RegisterTouchWindow export.
                if (!RegisterTouchWindow(this.Handle, 0))
                {
                    
                    System.Windows.Forms.MessageBox.Show("ERROR: Could not register window for multi-touch");
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("RegisterTouchWindow API not available", "MTScratchpadWMTouch ERROR");
            }

            // Reads the attached devices and lets PaintPoint fit the canvas to them, as is done
            // again on every device arrival or removal.
            DeviceManager.Refresh();
            PaintPoint.AdaptCanvas();
        }
        #region 重写侦测事件函数，因为桌面程序不支持触摸事件。
        /// <summary>
        /// Handles device changes and the control messages from INTR_POT. Every message still goes
        /// to base.WndProc, and for the ones handled here the Result is then set to 1.
        /// </summary>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {

            bool handled;

            switch (m.Msg)
            {
                // WParam 0x8000 is DBT_DEVICEARRIVAL and 0x8004 is DBT_DEVICEREMOVECOMPLETE; other
                // device events are left to the base handler.
                case 0x0219://WM_DEVICECHANGE

                    handled = false;

                    switch (m.WParam.ToInt32())
                    {

                        //Indicates a device arrived or was removed.
                        case 0x8000:
                        case 0x8004:

                            DeviceManager.Refresh();
                            PaintPoint.AdaptCanvas();
                            break;

                    }

                    break;
                case WM_TOUCH:
                    handled = true;

                    break;

                case WM_UIPAINTHIDE:

                    handled = true;
                    HidePaint();

                    break;
                case WM_UIPAINTSHOW:

                    handled = true;
                    ShowPaint();

                    break;
                // WParam 1 turns FENBIMODE on; any other value turns it off.
                case WM_POT2UIPAINT_MODE:
                    handled = true;
                    PaintPoint.fenbimodle = m.WParam.ToInt32();
                    if (PaintPoint.fenbimodle == 1)
                    {
                        FENBIMODE = true;
                    }
                    else
                    {
                        FENBIMODE = false;
                    }

                        break;
                // Shutdown sequence: optionally save every page, delete today's temp folder, send
                // a fixed three-byte command to each valid device, then Close and kill the process
                // so the worker threads cannot keep it alive.
                case WM_POT2UIPAINT_CLOSE:
                    #region 保存所有的图片
                    if (SAVEALLIMAGEEXIT)
                    {
                        SaveAllImage();
                    }
                    #endregion
                    #region 删除临时目录
                    try
                    {
                        string tempPath = "";
                        // Builds the same directory as saveFunction, such as "D:\\Pics\\123_" plus
                        // the date plus "\\temp", falling back to "c:\\temp" when SAVE_IMAGE_URL
                        // does not exist.
                        tempPath = SAVE_IMAGE_URL.Trim() + MEETINGID + "_" + DateTime.Now.ToString("yyyy-MM-dd");
                        if (!Directory.Exists(SAVE_IMAGE_URL))
                        {
                            tempPath = "c:\\";
                        }
                        tempPath += "\\temp";
                        if (Directory.Exists(tempPath))
                        {
                            Directory.Delete(tempPath, true);
                        }
                    }
                    catch (Exception e1)
                    {
                        System.Diagnostics.Debug.WriteLine("删除临时目录失败!" + e1.ToString());
                    }
                    #endregion
                    #region 发送闭幕指令给硬件
                    List<DeviceEntity> allDevices = DeviceManager.GetAllDevices();
                    if (allDevices.Count > 0)
                    {
                        foreach (DeviceEntity device in allDevices)
                        {
                            if (device.Valid)
                            {
                                device.Send(new byte[] { 0xff, 0xdf, 0x01 });
                            }
                        }

                    }
                    #endregion
                    System.Diagnostics.Debug.WriteLine("即将关闭");
                    Close();

                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                    handled = true;

                    break;

                // The page and the restore history are cleared only when the angle actually
                // changes; values outside 0 to 3 keep the old angle. AdaptCanvas runs in every
                // case.
                case WM_POT2UIPAINT_TOUCHSENSOR_ANGLE:
                    handled = true;
                    switch (m.WParam.ToInt32())
                    {
                        case 0:
                            if (PaintPoint.PositonAngle != 0)
                            {
                                Clear_Canvas();
                                RestoreList.Clear();
                            }
                            PaintPoint.PositonAngle = 0;
                            break;
                        case 1:
                            if (PaintPoint.PositonAngle != 1)
                            {
                                Clear_Canvas();
                                RestoreList.Clear();
                            }
                            PaintPoint.PositonAngle = 1;
                            break;
                        case 2:
                            if (PaintPoint.PositonAngle != 2)
                            {
                                Clear_Canvas();
                                RestoreList.Clear();
                            }
                            PaintPoint.PositonAngle = 2;
                            break;
                        case 3:
                            if (PaintPoint.PositonAngle != 3)
                            {
                                Clear_Canvas();
                                RestoreList.Clear();
                            }
                            PaintPoint.PositonAngle = 3;
                            break;
                        default:
                            break;
                    }

                    PaintPoint.AdaptCanvas();

                    break;


                case WM_POT2UIPAINT_ERASERTHRESHOLD:

                    // The WParam is taken as a whole number of the same units as the default of
                    // 11.
                    Finger_Width = m.WParam.ToInt32();
                    handled = true;
                    break;
                //控制画板显示隐藏
                case WM_POT2UIPAINT_SWITCH:
                    // Toggles between shown and hidden based on PaintPoint.UipaintShown, which
                    // ShowPaint and HidePaint keep current.
                    handled = true;
                    if (PaintPoint.UipaintShown)
                    {
                        HidePaint();
                    }
                    else
                    {
                        ShowPaint();
                    }
                    break;
                // Values other than 0 and 1 leave SAVEALLIMAGEEXIT unchanged.
                case WM_POT2UIPAINT_SAVEALL:
                    //界面保存的命令
                    //1代表关闭的时候保存，0代表不需要保存
                    if (m.WParam.ToInt32() == 1)
                    {
                        SAVEALLIMAGEEXIT = true;
                    }
                    else if (m.WParam.ToInt32() == 0)
                    {
                        SAVEALLIMAGEEXIT = false;
                    }


                    handled = true;
                    break;
                // Acknowledged only; the restore itself is triggered from F10 or the tray menu.
                case WM_POT2UIPAINT_RESTORE:


                    handled = true;


                    break;
                // Button type 1 also resets the button size to 0 by 0.
                case WM_POT2UIPAINT_BUTTONTYPE://笔记或者全屏
                    handled = true;
                    PaintPoint.buttonType = m.WParam.ToInt32();
                    if (PaintPoint.buttonType == 1)
                    {
                        PaintPoint.InitialButtonSize(0, 0);
                    }
                    break;

                case WM_POT2UIPAINT_BUTTON_SIZE:
                    handled = true;
                    // Unpacks the low and high 16 bits of WParam as the two size arguments.
                    PaintPoint.InitialButtonSize((m.WParam.ToInt32()) & 0xFFFF, (m.WParam.ToInt32()) >> 16);
                    break;
                // Each button case passes WParam to InitialButtonPosition and, if that throws,
                // calls it again with 0 and logs the exception.
                case WM_POT2UIPAINT_BUTTON_CLEAR:
                    handled = true;
                    try
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.ClearContentButton, m.WParam.ToInt32());
                    }
                    catch (Exception e1)
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.ClearContentButton, 0);
                        System.Diagnostics.Debug.WriteLine("ClearContentButton,异常:" + e1.ToString());
                    }
                    break;
                case WM_POT2UIPAINT_BUTTON_SAVE:
                    handled = true;
                    try
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.SaveUipaintButton, m.WParam.ToInt32());
                    }
                    catch (Exception e1)
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.SaveUipaintButton, 0);
                        System.Diagnostics.Debug.WriteLine("SaveUipaintButton,异常:" + e1.ToString());
                    }
                    break;
                case WM_POT2UIPAINT_BUTTON_SWITCH:
                    handled = true;
                    try
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.SwitchUipaintButton, m.WParam.ToInt32());
                    }
                    catch (Exception e1)
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.SwitchUipaintButton, 0);
                        System.Diagnostics.Debug.WriteLine("SwitchUipaintButton,异常:" + e1.ToString());
                    }
                    break;
                case WM_POT2UIPAINT_BUTTON_PRE:
                    handled = true;
                    try
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.PreviousButton, m.WParam.ToInt32());
                    }
                    catch (Exception e1)
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.PreviousButton, 0);
                        System.Diagnostics.Debug.WriteLine("PreviousButton,异常:" + e1.ToString());
                    }
                    break;
                case WM_POT2UIPAINT_BUTTON_NEXT:
                    handled = true;
                    try
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.NextButton, m.WParam.ToInt32());
                    }
                    catch (Exception e1)
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.NextButton, 0);
                        System.Diagnostics.Debug.WriteLine("NextButton,异常:" + e1.ToString());
                    }
                    break;
                case WM_POT2UIPAINT_BUTTON_RED:
                    handled = true;
                    try
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.RedPenButton, m.WParam.ToInt32());
                    }
                    catch (Exception e1)
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.RedPenButton, 0);
                        System.Diagnostics.Debug.WriteLine("RedPenButton,异常:" + e1.ToString());
                    }
                    break;
                case WM_POT2UIPAINT_BUTTON_BLUE:
                    handled = true;
                    try
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.BluePenButton, m.WParam.ToInt32());
                    }
                    catch (Exception e1)
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.BluePenButton, 0);
                        System.Diagnostics.Debug.WriteLine("BluePenButton,异常:" + e1.ToString());
                    }
                    break;
                case WM_POT2UIPAINT_BUTTON_BLACK:
                    handled = true;
                    try
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.BlackPenButton, m.WParam.ToInt32());
                    }
                    catch (Exception e1)
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.BlackPenButton, 0);
                        System.Diagnostics.Debug.WriteLine("BlackPenButton,异常:" + e1.ToString());
                    }
                    break;
                case WM_POT2UIPAINT_BUTTON_FUNC:
                    handled = true;
                    try
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.FunctionButton, m.WParam.ToInt32());
                    }
                    catch (Exception e1)
                    {
                        PaintPoint.InitialButtonPosition(ref PaintPoint.FunctionButton, 0);
                        System.Diagnostics.Debug.WriteLine("FunctionButton,异常:" + e1.ToString());
                    }
                    break;
                // Sets the UI culture on this thread, which is the UI thread, then reapplies the
                // localized strings to the tray menu items and the form. Unknown values fall back
                // to simplified Chinese.
                case WM_POT2UIPAINT_LANGUAGE:
                    handled = true;
                    LANGUAGE = m.WParam.ToInt32();

                    switch (LANGUAGE)
                    {
                        case 0:
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                            break;
                        case 1:
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                            break;
                        case 2:
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-TW");
                            break;
                        case 3:
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                            break;
                        default:
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                            break;
                    }
                    resources.ApplyResources(Clear, "Clear");
                    resources.ApplyResources(Save, "Save");
                    resources.ApplyResources(Switch, "Switch");
                    resources.ApplyResources(PrePage, "PrePage");
                    resources.ApplyResources(NextPage, "NextPage");
                    resources.ApplyResources(RedPen, "RedPen");
                    resources.ApplyResources(BluePen, "BluePen");
                    resources.ApplyResources(BlackPen, "BlackPen");
                    resources.ApplyResources(Function, "Function");
                    resources.ApplyResources(LoadImage, "LoadImage");
                    resources.ApplyResources(Restore, "Restore");
                    // "$this" is the resource key for the form itself.
                    resources.ApplyResources(this, "$this");

                    break;
                case WM_POT2UIPAINT_UPLOAD2SERVER:
                    handled = true;
                    // Only WParam 1 turns uploading on; every other value turns it off.
                    UPLOADBOOL = (m.WParam.ToInt32() == 1);
                    break;

                // The payload is text of the form "key|value" in the system ANSI code page; for
                // example "3|BOARD01" sets CLIENTID. A value that itself contains '|' is cut at
                // the first one.
                case WM_POT2UIPAINT_COPYDATA:
                    #region 接收核心程序发送过来的信息
                    handled = true;
                    COPYDATASTRUCT cds = new COPYDATASTRUCT();
                    Type mytype = cds.GetType();
                    cds = (COPYDATASTRUCT)m.GetLParam(mytype);

                    //接收
                    byte[] strbyte = new byte[cds.cbData / 2];
                    System.Runtime.InteropServices.Marshal.Copy(cds.lpData, strbyte, 0, strbyte.Length);
                    string[] receStr = Encoding.Default.GetString(strbyte).Split('|');
                    switch (receStr[0])
                    {
                        case "0"://会议ID
                            MEETINGID = receStr[1];
                            break;
                        case "1"://保存图片的路径
                            // Collapses doubled backslashes to single ones before the path is
                            // used.
                            SAVE_IMAGE_URL = receStr[1].Replace("\\\\","\\");
                            //判读是否为本地模式
                            MEETINGMODE = SAVE_IMAGE_URL.Contains("LocalMode") ? 1 : 0;
                            break;
                        case "2"://配置文件
                            CONFIG_URL = receStr[1];
                            break;
                        case "3"://板卡ID
                            CLIENTID = receStr[1];
                            break;
                        case "4"://登录验证方式
                            LOGINTYPE = receStr[1];
                            break;
                        case "5"://MQTT Server Address
                            MQTT_BROKER_ADDRESS = receStr[1];
                            // Dropping the client makes checkMqttConnected build a new one for
                            // this address on its next pass.
                            client = null;
                            break;
                        case "6":
                            NICKNAME = receStr[1];
                            break;
                        case "7"://登录的用户名
                            USERNAME = receStr[1];
                            break;

                    }
                    break;
                #endregion
                default:

                    handled = false;
                    break;

            }

            // Runs for every message, handled or not; the Result of a handled message is then
            // overwritten with 1.
            base.WndProc(ref m);

            if (handled)
            {

                m.Result = new IntPtr(1);

            }

        }

        #endregion
        /// <summary>
        /// Never returns. It takes a snapshot count of PaintPoint.PointList and dequeues from it:
        /// Status 1 on a button runs that button's action, and other points create, update or end a
        /// contact and trigger a redraw. After one redraw the loop breaks, so remaining points wait
        /// for the next pass.
        /// </summary>
        public void DealPoint()
        {
            while (true)
            {
                if (PaintPoint.PointList.Count > 0)
                {
                    int l = PaintPoint.PointList.Count;
                    for (int o = 0; o < l; o++)
                    {
                        PaintPoint.PointInfo tmpPoint = PaintPoint.PointList.Dequeue();

                        // Status 1 is the only status that triggers a button, so each press fires
                        // once no matter how many further points follow on the same button.
                        if (tmpPoint.Status == 1)
                        {
                            switch (tmpPoint.buttonId)
                            {
                                //清屏
                                case PaintPoint.CLEARCONTENTBUTTON:
                                    clearFunction();
                                    break;
                                //保存
                                case PaintPoint.SAVEUIPAINTBUTTON:
                                    saveFunction(false, true);
                                    //保存反馈按钮
                                    PostMessage(INTR_POT, WM_UIPAINT2POT_BUTTON_SAVE, 0, 0);
                                    break;
                                //切换
                                case PaintPoint.SWITCHUIPAINTTBUTTON:
                                    switchFunction();

                                    break;
                                case PaintPoint.PREVIOUSBUTTON:
                                    preFunction();
                                    PostMessage(INTR_POT, WM_UIPAINT2POT_BUTTON_PRE, 0, 0);
                                    break;
                                case PaintPoint.NEXTBUTTON:
                                    nextFunction();
                                    PostMessage(INTR_POT, WM_UIPAINT2POT_BUTTON_NEXT, 0, 0);
                                    break;
                                case PaintPoint.REDPENBUTTON:
                                    redFunction();
                                    PostMessage(INTR_POT, WM_UIPAINT2POT_BUTTON_RED, 0, 0);
                                    break;
                                case PaintPoint.BLUEPENBUTTON:
                                    blueFunction();
                                    PostMessage(INTR_POT, WM_UIPAINT2POT_BUTTON_BLUE, 0, 0);
                                    break;
                                case PaintPoint.BLACKBUTTON:
                                    blackFunction();
                                    PostMessage(INTR_POT, WM_UIPAINT2POT_BUTTON_BLACK, 0, 0);
                                    break;
                                case PaintPoint.FUNCTIONBUTTON:
                                    functionFunction();
                                    break;
                            };
                        }

                        // Points on a button with a nonzero status never draw; Status 0 on a
                        // button still goes on so a contact with that id can be ended.
                        if (tmpPoint.buttonId >= 0 && tmpPoint.Status != 0)
                        {

                        }
                        else
                        {

                            Contact c = null;

                            // Status 0 ends a known contact, and any other status moves it to the
                            // new position and size.
                            if (contacts.ContainsKey(tmpPoint.Id))
                            {
                                c = contacts[tmpPoint.Id];

                                if (tmpPoint.Status == 0)
                                {
                                    c.Remove();
                                }
                                else
                                {
                                    c.Renew(tmpPoint.Point.X, tmpPoint.Point.Y, tmpPoint.Size.Width, tmpPoint.Size.Height);
                                }
                            }
                            else
                            {
                                // An ending point for an unknown id on a button has nothing to end
                                // and is skipped.
                                if (tmpPoint.buttonId >= 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    c = new Contact(tmpPoint.Point.X, tmpPoint.Point.Y, tmpPoint.Size.Width, tmpPoint.Size.Height);
                                }
                            }

                            c.Type = tmpPoint.Type;

                            // The contact is stored for every status; Status 0 also queues its id
                            // in toRemove so UpdateCanvas deletes it after drawing the final
                            // segment.
                            if (tmpPoint.Status == 1)
                            {

                                contacts[tmpPoint.Id] = c;

                            }

                            else if (tmpPoint.Status == 0)
                            {

                                contacts[tmpPoint.Id] = c;
                                toRemove.Add(tmpPoint.Id);
                            }
                            else if (tmpPoint.Status == 2)
                            {

                                contacts[tmpPoint.Id] = c;

                            }



                            // Locked on BufferList so the MQTT callback cannot swap buffer, gb or
                            // go through NewCanvas while a pass is drawing.
                            try
                            {
                                lock (BufferList)
                                {
                                    UpdateCanvas();
                                }
                            }
                            catch (Exception e1)
                            {
                                System.Diagnostics.Debug.WriteLine("更新Update失败!" + e1.ToString());
                                // A failed redraw moves on to the next dequeued point, while a
                                // successful one reaches the break below and ends the pass.
                                continue;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Sleeps only when the queue is empty, so bursts of points are processed back
                    // to back.
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Redraws what changed since the last pass. It wipes overlays by copying origin back,
        /// draws pen strokes on both bitmaps, paints eraser circles white and bridges them to the
        /// previous eraser position, outlines the erasers on buffer only, and copies just the
        /// changed rectangles to the screen. It does nothing unless the form is maximized.
        /// </summary>
        private void UpdateCanvas()
        {
            if (WindowState != FormWindowState.Maximized)
            {
                return;
            }

            double sizeFactor = Screen.PrimaryScreen.Bounds.Width + Screen.PrimaryScreen.Bounds.Height;
            List<DeviceEntity> allDevices = DeviceManager.GetAllDevices();
            foreach (DeviceEntity device in allDevices)
            {
                if (device.Available && DeviceEntity.XLength != 0 && DeviceEntity.YLength != 0 && DeviceEntity.LEDWidth != 0)
                {
                    //对物理画板尺寸
                    sizeFactor = (Screen.PrimaryScreen.Bounds.Width + Screen.PrimaryScreen.Bounds.Height) * 2 * Finger_Width / ((DeviceEntity.XLength + DeviceEntity.YLength) * DeviceEntity.LEDWidth / 1000);
                    break;
                }
            }
            List<Rectangle> refresh = new List<Rectangle>();

            foreach (KeyValuePair<int, Contact> kvp in contacts)
            {
                Contact contact = kvp.Value;

                // Copies origin over the previous rectangle of each Type 0 and Type 2 contact; ink
                // is on both bitmaps, so this removes only what was drawn on buffer alone.
                if (contact.Type == 0 || contact.Type == 2)
                {
                    //擦除之前画的和橡皮擦
                    gb.DrawImage(origin, contact.GenerateOldRectangle(), contact.GenerateOldRectangle(), GraphicsUnit.Pixel);
                    refresh.Add(contact.GenerateOldRectangle());
                }

            }

            foreach (Rectangle r in removed)
            {
                gb.DrawImage(origin, r, r, GraphicsUnit.Pixel);
            }

            // Restoring last pass's eraser rectangles removes the eraser outlines drawn only on
            // buffer.
            foreach (Rectangle r in erased)
            {
                gb.DrawImage(origin, r, r, GraphicsUnit.Pixel);
            }

            List<Rectangle> erase = new List<Rectangle>();

            foreach (KeyValuePair<int, Contact> kvp in contacts)
            {
                Contact contact = kvp.Value;

                // A Type 1 contact not in Status 2 becomes an eraser rectangle centred on it; X
                // 100, Y 50, Width 20 and Height 10 give (90, 45, 20, 10), with Rectangle.Ceiling
                // rounding up.
                if (contact.Type == 1 && contact.Status != 2)
                    erase.Add(Rectangle.Ceiling(new RectangleF(contact.X - contact.Width / 2, contact.Y - contact.Height / 2, contact.Width, contact.Height)));
            }
            int cnt = erase.Count;

            foreach (KeyValuePair<int, Contact> kvp in contacts)
            {
                Contact contact = kvp.Value;

                if (contact.Type == 2 && contact.Status != 2)
                {
                    erase.Add(Rectangle.Ceiling(new RectangleF(contact.X - contact.Width / 2, contact.Y - contact.Height / 2, contact.Width, contact.Height)));
                }
            }

            while (erase.Count > cnt)
            {
                erase.RemoveAt(erase.Count - 1);
            }

            foreach (KeyValuePair<int, Contact> kvp in contacts)
            {
                Contact contact = kvp.Value;

                Rectangle r = contact.GenerateRectangle();

                if (contact.Type == 1)
                {
                }
                else
                {
                    // Only pen contacts marked Refresh draw, and the flag is cleared so the same
                    // position is not drawn again on the next pass.
                    if (contact.Type == 0 && contact.Refresh)
                    {
                        contact.Refresh = false;

                        Pen currentPen = new Pen(ColoredPen.Color, contact.Bord * ColoredPen.Width);
                        //判断是否展出曲线
                        if (line)
                        {
                            PointF pos, posn, off;
                            float rpos, rposn;
                            double len;

                            // Stroke radius at each end is a quarter of width plus height, so a
                            // contact of 8 by 12 has a radius of 5.
                            pos = contact.OldPoint;
                            posn = contact.Point;
                            rpos = (contact.OldSize.Width + contact.OldSize.Height) / 4.0f;//起点半径
                            rposn = (contact.Size.Width + contact.Size.Height) / 4.0f;//终点半径
                            float R = Math.Abs(rpos - rposn);
                            len = Math.Sqrt((pos.X - posn.X) * (pos.X - posn.X) + (pos.Y - posn.Y) * (pos.Y - posn.Y));

                            // When one end circle lies inside the other, no ribbon is built and
                            // only the end dot is drawn.
                            if (len > R)
                            {
                                off = contact.OldControlPoint;
                                //贝塞尔曲线控制点
                                PointF offn = contact.ControlPoint;

                                PointF d = new PointF(off.X - pos.X, off.Y - pos.Y);
                                //pos和off组成向量
                                double lend = Math.Sqrt(d.X * d.X + d.Y * d.Y);

                                // Edge points at radius rpos on either side of pos, normal to the
                                // direction toward the old control point; pos (0,0), off (10,0)
                                // and rpos 5 give tmpp (0,-5) and tmpn (0,5).
                                PointF tmpp = new PointF((float)(pos.X + d.Y * rpos / lend), (float)(pos.Y - d.X * rpos / lend));
                                PointF tmpn = new PointF((float)(pos.X - d.Y * rpos / lend), (float)(pos.Y + d.X * rpos / lend));

                                // If the old control point sits on pos, the direction is taken
                                // toward the new control point instead, and if that also sits on
                                // pos, toward the end point.
                                if (lend <= 0.1f)
                                {
                                    lend = Math.Sqrt((offn.X - pos.X) * (offn.X - pos.X) + (offn.Y - pos.Y) * (offn.Y - pos.Y));

                                    PointF pres = offn;
                                    if (lend <= 0.1f)
                                    {
                                        lend = len;
                                        pres = posn;
                                    }

                                    tmpp = new PointF((float)(pos.X + (pres.Y - pos.Y) * rpos / lend), (float)(pos.Y - (pres.X - pos.X) * rpos / lend));
                                    tmpn = new PointF((float)(pos.X - (pres.Y - pos.Y) * rpos / lend), (float)(pos.Y + (pres.X - pos.X) * rpos / lend));
                                }

                                PointF d2;
                                double lend2;

                                PointF tmpp2, tmpn2;

                                d2 = new PointF(posn.X - offn.X, posn.Y - offn.Y);
                                lend2 = Math.Sqrt(d2.X * d2.X + d2.Y * d2.Y);

                                // Same construction at the end point, normal to the direction from
                                // the new control point, with the same two fallbacks.
                                tmpp2 = new PointF((float)(posn.X + d2.Y * rposn / lend2), (float)(posn.Y - d2.X * rposn / lend2));
                                tmpn2 = new PointF((float)(posn.X - d2.Y * rposn / lend2), (float)(posn.Y + d2.X * rposn / lend2));

                                if (lend2 <= 0.1f)
                                {
                                    lend2 = Math.Sqrt((posn.X - off.X) * (posn.X - off.X) + (posn.Y - off.Y) * (posn.Y - off.Y));

                                    PointF pres = off;
                                    if (lend2 <= 0.1f)
                                    {
                                        lend2 = len;
                                        pres = pos;
                                    }

                                    tmpp2 = new PointF((float)(posn.X + (posn.Y - pres.Y) * rposn / lend2), (float)(posn.Y - (posn.X - pres.X) * rposn / lend2));
                                    tmpn2 = new PointF((float)(posn.X - (posn.Y - pres.Y) * rposn / lend2), (float)(posn.Y + (posn.X - pres.X) * rposn / lend2));
                                }

                                double tlen, tlen2;

                                tlen = Math.Sqrt((tmpp.X - tmpp2.X) * (tmpp.X - tmpp2.X) + (tmpp.Y - tmpp2.Y) * (tmpp.Y - tmpp2.Y));
                                tlen2 = Math.Sqrt((tmpn.X - tmpn2.X) * (tmpn.X - tmpn2.X) + (tmpn.Y - tmpn2.Y) * (tmpn.Y - tmpn2.Y));

                                // Bezier handles start at each edge point and run along the
                                // stroke's start and end directions, scaled by that edge's length
                                // over the centre length, so the two sides bend like the centre
                                // line.
                                PointF ctrlp = new PointF((float)(tmpp.X + d.X * tlen / len), (float)(tmpp.Y + d.Y * tlen / len));
                                PointF ctrln = new PointF((float)(tmpn.X + d.X * tlen2 / len), (float)(tmpn.Y + d.Y * tlen2 / len));

                                PointF ctrlp2 = new PointF((float)(tmpp2.X - d2.X * tlen / len), (float)(tmpp2.Y - d2.Y * tlen / len));
                                PointF ctrln2 = new PointF((float)(tmpn2.X - d2.X * tlen2 / len), (float)(tmpn2.Y - d2.Y * tlen2 / len));

                                // The outline runs along one edge, across the end, back along the
                                // other edge and across the start; Winding fill keeps
                                // self-overlapping parts filled.
                                GraphicsPath path = new GraphicsPath();
                                path.FillMode = FillMode.Winding;

                                path.AddBezier(tmpp, ctrlp, ctrlp2, tmpp2);
                                path.AddLine(tmpp2, tmpn2);
                                path.AddBezier(tmpn2, ctrln2, ctrln, tmpn);
                                path.AddLine(tmpn, tmpp);

                                // Ink goes to both origin and buffer, so later overlay wipes that
                                // copy from origin keep it.
                                go.FillPath(currentPen.Brush, path);
                                gb.FillPath(currentPen.Brush, path);
                                // The refresh rectangle grows to cover the old and new contact
                                // rectangles and every ribbon point padded by its radius plus 2,
                                // so no part of the stroke is left off screen.
                                r = Rectangle.Union(r, contact.GenerateOldRectangle());

                                PointF[] center = { pos, ctrlp, ctrln, ctrlp2, ctrln2 };
                                float[] width = { rpos, rpos, rpos, rposn, rposn };
                                for (int i = 0; i < 5; i++)
                                {
                                    r = Rectangle.Union(r, new Rectangle((int)(center[i].X - width[i] - 2), (int)(center[i].Y - width[i] - 2), (int)(width[i] * 2 + 5), (int)(width[i] * 2 + 5)));
                                }
                            }

                            // End dot of diameter (w + h) / 2 inset by 0.2 on each side; for 8 by
                            // 12 that is 9.6 wide, starting 4.8 left of and above the point.
                            go.FillEllipse(currentPen.Brush, contact.Point.X - (contact.Size.Width + contact.Size.Height) / 4 + 0.2f, contact.Point.Y - (contact.Size.Width + contact.Size.Height) / 4 + 0.2f, (contact.Size.Width + contact.Size.Height) / 2 - 0.4f, (contact.Size.Width + contact.Size.Height) / 2 - 0.4f);
                            gb.FillEllipse(currentPen.Brush, contact.Point.X - (contact.Size.Width + contact.Size.Height) / 4 + 0.2f, contact.Point.Y - (contact.Size.Width + contact.Size.Height) / 4 + 0.2f, (contact.Size.Width + contact.Size.Height) / 2 - 0.4f, (contact.Size.Width + contact.Size.Height) / 2 - 0.4f);
                        }
                        else
                        {
                            go.FillEllipse(currentPen.Brush, contact.Point.X - (contact.Size.Width + contact.Size.Height) / 4, contact.Point.Y - (contact.Size.Width + contact.Size.Height) / 4, (contact.Size.Width + contact.Size.Height) / 2, (contact.Size.Width + contact.Size.Height) / 2);
                            gb.FillEllipse(currentPen.Brush, contact.Point.X - (contact.Size.Width + contact.Size.Height) / 4, contact.Point.Y - (contact.Size.Width + contact.Size.Height) / 4, (contact.Size.Width + contact.Size.Height) / 2, (contact.Size.Width + contact.Size.Height) / 2);
                        }
                    }
                    refresh.Add(r);

                }

            }

            // Ended contacts are removed only now, after their last segment has been drawn.
            foreach (int i in toRemove)
            {
                contacts.Remove(i);
            }

            toRemove.Clear();

            refresh.AddRange(removed);
            removed.Clear();

            // Sorts erasers by diagonal length, largest first, so larger circles are painted
            // before smaller ones.
            for (int i = 0; i < erase.Count; i++)
            {
                for (int j = i + 1; j < erase.Count; j++)
                {
                    if (erase[i].Width * erase[i].Width + erase[i].Height * erase[i].Height < erase[j].Width * erase[j].Width + erase[j].Height * erase[j].Height)
                    {
                        Rectangle r = erase[i];
                        erase[i] = erase[j];
                        erase[j] = r;
                    }
                } // for j
            } // for i

            for (int i = 0; i < erase.Count; i++)
            {
                // White goes into origin as well, so erased ink is gone for good and is not
                // brought back by later copies from origin.
                go.FillEllipse(new SolidBrush(Color.White), erase[i]);
                gb.FillEllipse(new SolidBrush(Color.White), erase[i]);

                bool flag = false;

                // Gap is the sum of horizontal and vertical separation and is 0 when the
                // rectangles overlap; under 100 pixels, for example a new rectangle 50 to the
                // right of an old one, two white quadrilaterals fill the path between them. Each
                // previous rectangle is used for at most one bridge.
                for (int j = 0; j < erased.Count; j++)
                {
                    int dist = 0;
                    if (erased[j].Left > erase[i].Right) dist += erased[j].Left - erase[i].Right;
                    if (erased[j].Right < erase[i].Left) dist += erase[i].Left - erased[j].Right;
                    if (erased[j].Top > erase[i].Bottom) dist += erased[j].Top - erase[i].Bottom;
                    if (erased[j].Bottom < erase[i].Top) dist += erase[i].Top - erased[j].Bottom;

                    if (dist < 100)
                    {
                        float X1 = erase[i].Left, X2 = erase[i].Right, Y1 = erase[i].Bottom, Y2 = erase[i].Top;
                        float X3 = erased[j].Left, X4 = erased[j].Right, Y3 = erased[j].Bottom, Y4 = erased[j].Top;

                        PointF[] ps = new PointF[4];

                        ps[0].X = X1;
                        ps[0].Y = Y1;
                        ps[1].X = X2;
                        ps[1].Y = Y2;
                        ps[2].X = X4;
                        ps[2].Y = Y4;
                        ps[3].X = X3;
                        ps[3].Y = Y3;

                        go.FillPolygon(new SolidBrush(Color.White), ps);
                        gb.FillPolygon(new SolidBrush(Color.White), ps);

                        ps[0].X = X1;
                        ps[0].Y = Y2;
                        ps[1].X = X2;
                        ps[1].Y = Y1;
                        ps[2].X = X4;
                        ps[2].Y = Y3;
                        ps[3].X = X3;
                        ps[3].Y = Y4;

                        go.FillPolygon(new SolidBrush(Color.White), ps);
                        gb.FillPolygon(new SolidBrush(Color.White), ps);


                        refresh.Add(Rectangle.Union(erase[i], erased[j]));

                        erased.RemoveAt(j);

                        flag = true;

                        break;
                    }
                }
                //畫出橡皮檫形狀
                gb.DrawEllipse(new Pen(Color.FromArgb(160, Color.Black), 1), new Rectangle(erase[i].X, erase[i].Y, erase[i].Width - 1, erase[i].Height - 1));
                // Unbridged erasers are refreshed alone; bridged ones were already covered by the
                // union added above.
                if (!flag) refresh.Add(erase[i]);
            }

            // Last pass's eraser rectangles are refreshed so their wiped outlines reach the
            // screen; this pass's rectangles then take their place for the next pass.
            refresh.AddRange(erased);
            erased.Clear();

            erased.AddRange(erase);

            go.Flush();
            gb.Flush();

            // Copies only the changed regions from buffer to the window.
            foreach (Rectangle r in refresh)
            {
                try
                {
                    gp.DrawImage(buffer, r, r, GraphicsUnit.Pixel);
                    gp.Flush();
                }
                catch (Exception e1)
                {
                    System.Diagnostics.Debug.WriteLine("1284行:" + e1.ToString());
                }
            }

        }

        /// <summary>
        /// 关闭清除WinTouch
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {

            // Errors during device disposal or touch unregistration are ignored so closing always
            // completes.
            try
            {

                DeviceManager.Dispose();
                UnregisterTouchWindow(this.Handle);
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #region 画板初始化

        #region Create New Canvas and Clear Canvas
        /// <summary>
        /// Appends a new blank white page, optionally with img fitted into the canvas area by
        /// TranslateImg, makes it current and shows it. Both bitmaps take the form's current size.
        /// </summary>
        private void NewCanvas(Image img = null)
        {
            try
            {

                // Set before the Add calls below: with 3 pages this is 3, the index the new page
                // receives.
                CurrentCanvas = BufferList.Count;
                buffer = new Bitmap(this.Width, this.Height);
                gb = Graphics.FromImage(buffer);
                //设置画布模式
                gb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                gb.Clear(Color.White);

                if (img != null)
                {
                    gb.DrawImage(img, TranslateImg(img));
                }

                gb.Flush();
                origin = new Bitmap(this.Width, this.Height);
                go = Graphics.FromImage(origin);
                //设置画布模式
                go.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                go.Clear(Color.White);

                if (img != null)
                {
                    go.DrawImage(img, TranslateImg(img));
                }

                go.Flush();

                BufferList.Add(buffer);
                OriginList.Add(origin);
                // A new window Graphics is taken each time a page is created.
                gp = CreateGraphics();
                gp.DrawImage(buffer, new Point(0, 0));
                gp.Flush();
            }
            catch (System.InvalidOperationException e1)
            {
                System.Diagnostics.Debug.WriteLine("操作同一对象,InvalidOperationException:" + e1.ToString());
            }
            catch (Exception e1)
            {
                System.Diagnostics.Debug.WriteLine("新建新的一页,未知错误!e:" + e1.ToString());
            }
        }

        /// <summary>
        /// Moves forward one page, creating a new page when already on the last one, and queues the
        /// new current page for remote viewers. Does nothing when no page exists.
        /// </summary>
        private void NextCanvas()
        {
            try
            {
                if (BufferList.Count == 0) return;

                CurrentCanvas++;

                if (CurrentCanvas >= BufferList.Count)
                {
                    NewCanvas();
                }
                else
                {
                    buffer = BufferList[CurrentCanvas];
                    gb = Graphics.FromImage(buffer);
                    gb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    origin = OriginList[CurrentCanvas];
                    go = Graphics.FromImage(origin);
                    go.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                    Repaint();
                }
                SendNowImage();

            }
            catch (System.InvalidOperationException e1)
            {
                System.Diagnostics.Debug.WriteLine("操作同一对象,InvalidOperationException:" + e1.ToString());
            }
            catch (Exception e1)
            {
                System.Diagnostics.Debug.WriteLine("下一页,未知错误!e:" + e1.ToString());
            }
        }



        /// <summary>
        /// Moves back one page, staying on page 0 at the start; the page is still redrawn and
        /// resent even when it does not change.
        /// </summary>
        private void PreviousCanvas()
        {
            try
            {
                if (BufferList.Count == 0) return;


                CurrentCanvas--;

                if (CurrentCanvas < 0) CurrentCanvas = 0;

                buffer = BufferList[CurrentCanvas];
                gb = Graphics.FromImage(buffer);
                gb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                origin = OriginList[CurrentCanvas];
                go = Graphics.FromImage(origin);
                go.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                Repaint();
                SendNowImage();
            }
            catch (System.InvalidOperationException e1)
            {
                System.Diagnostics.Debug.WriteLine("操作同一对象,InvalidOperationException:" + e1.ToString());
            }
            catch (Exception e1)
            {
                System.Diagnostics.Debug.WriteLine("上一页,未知错误!e:" + e1.ToString());
            }
        }

        /// <summary>
        /// Blanks both bitmaps of the current page, shows the result and tells INTR_POT the clear
        /// is done.
        /// </summary>
        private void Clear_Canvas()
        {
            try
            {
                gb.Clear(Color.White);
                gb.Flush();
                go.Clear(Color.White);
                go.Flush();
                gp.DrawImage(buffer, new Point(0, 0));
                gp.Flush();
                PostMessage(INTR_POT, WM_UIPAINT2POT_BUTTON_CLEAR, 0, 0);
            }
            catch (System.InvalidOperationException e1)
            {
                System.Diagnostics.Debug.WriteLine("操作同一对象,InvalidOperationException:" + e1.ToString());
            }
            catch (Exception e1)
            {
                System.Diagnostics.Debug.WriteLine("清屏出现错误!" + e1.ToString());
            }
        }

        /// <summary>
        /// Writes the ink-only bitmap as a PNG named by the local time into the working directory.
        /// </summary>
        private void Save_Canvas()
        {
            origin.Save(Environment.CurrentDirectory + "\\" + DateTime.Now.ToString("yyyy-MM-dd hh-mm-ss") + ".png", ImageFormat.Png);
        }
        /// <summary>
        /// Keys that a presentation remote can send map to the same actions as the board buttons
        /// and the tray menu; Escape hides the board.
        /// </summary>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            #region 由PPT远程翻页器发来的按钮功能
            if (e.KeyCode == Keys.Escape)
            {
                this.HidePaint();
                return;
            }

            //清屏
            if (e.KeyCode == Keys.Space || e.KeyCode == Keys.F1)
            {
                clearFunction();
                return;
            }
            //保存
            if (e.KeyCode == Keys.F2)
            {
                saveFunction(false, true);
                return;
            }
            //切换
            if (e.KeyCode == Keys.F3)
            {
                switchFunction();
                return;
            }
            //上一页
            if (e.KeyCode == Keys.F4)
            {
                preFunction();
                return;
            }
            //下一页
            if (e.KeyCode == Keys.F5)
            {
                nextFunction();
                return;
            }
            //红笔
            if (e.KeyCode == Keys.F6)
            {
                redFunction();
                return;
            }
            //蓝笔
            if (e.KeyCode == Keys.F7)
            {
                blueFunction();
                return;
            }
            //黑笔
            if (e.KeyCode == Keys.F8)
            {
                blackFunction();
                return;
            }
            //功能
            if (e.KeyCode == Keys.F9)
            {
                functionFunction();
                return;
            }
            //恢复
            if (e.KeyCode == Keys.F10)
            {
                restoreFunction();
                return;
            }

            //加载本地图片
            if (e.KeyCode == Keys.F11)
            {
                loadLocalImageFunction();
                return;
            }
            #endregion
        }

        /// <summary>
        /// Ignored before the first page exists and while not maximized.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (buffer == null) return;

            if (WindowState != FormWindowState.Maximized) return;
            Repaint();
        }

        /// <summary>
        /// If the form size differs from the page bitmaps, both are stretched into new bitmaps of
        /// the form size, without keeping the aspect ratio, and replace the list entries; the page
        /// is then drawn to the screen.
        /// </summary>
        private void Repaint()
        {
            if (this.Width != buffer.Width || this.Height != buffer.Height)
            {
                Image bufferimg = buffer;

                Image originimg = origin;

                buffer = new Bitmap(this.Width, this.Height);
                gb = Graphics.FromImage(buffer);
                gb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                gb.Clear(Color.White);
                gb.DrawImage(bufferimg, new Rectangle(0, 0, buffer.Width, buffer.Height), new Rectangle(0, 0, bufferimg.Width, bufferimg.Height), GraphicsUnit.Pixel);
                gb.Flush();

                origin = new Bitmap(this.Width, this.Height);
                go = Graphics.FromImage(origin);
                go.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                go.Clear(Color.White);
                go.DrawImage(originimg, new Rectangle(0, 0, origin.Width, origin.Height), new Rectangle(0, 0, originimg.Width, originimg.Height), GraphicsUnit.Pixel);
                go.Flush();

                BufferList[CurrentCanvas] = buffer;
                OriginList[CurrentCanvas] = origin;
            }

            gp = CreateGraphics();
            gp.DrawImage(buffer, new Point(0, 0));
            gp.Flush();

        }

        /// <summary>
        /// Paints through the stored gp instead of e.Graphics, so this needs a page to exist
        /// already.
        /// </summary>
        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                gp.DrawImage(buffer, new Point(0, 0));
                gp.Flush();
            }
            catch (Exception e1)
            {
                System.Diagnostics.Debug.WriteLine("e:" + e1.ToString());
            }
        }
        #endregion 
        #endregion
        #region 助手工具
        /// <summary>
        /// Registers the new window handle for USB notifications each time a handle is created.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            Native.RegisterForUsbEvents(this.Handle);
        }


        //判断网络是否连接到服务器
        public static bool NetWorkStatus()
        {
            // Passes 0 for both arguments, so only the returned connected flag is used.
            return InternetGetConnectedState(0, 0);
        }

        /// <summary>  
        /// 压缩  data:压缩内容字节数组  
        /// </summary>  
        public static byte[] GZipCompress(byte[] bytes)
        {
            // ToArray is read after the GZipStream is disposed, which writes the gzip footer;
            // MemoryStream.ToArray still works on a closed stream.
            using (MemoryStream memStream = new MemoryStream())//byte to GzipStrean  
            {
                using (GZipStream compressedzipStream = new GZipStream(memStream, CompressionMode.Compress))
                {
                    compressedzipStream.Write(bytes, 0, bytes.Length);
                }
                return memStream.ToArray();
            }
        }

        /// <summary>  
        /// GZip解压  
        /// </summary>  
        public static byte[] GZipDeCompress(byte[] data)
        {
            // Reads 4 KB blocks until Read returns 0 and collects them; corrupt input throws out
            // of this method.
            using (MemoryStream memStream = new MemoryStream())
            {
                using (GZipStream CompressedzipStream = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                {
                    //CompressionMode.Decompress解压  
                    byte[] block = new byte[1024 * 4];
                    int readSize;
                    while ((readSize = CompressedzipStream.Read(block, 0, block.Length)) != 0)
                    {
                        memStream.Write(block, 0, readSize);
                    }
                }
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// 保存所有页的图片
        /// </summary>
        private bool SaveAllImage()
        {
            // Saves each page in turn by moving CurrentCanvas through every index; afterwards
            // CurrentCanvas is left on the last page. Returns false if any save throws.
            try
            {
                for (int i = 0; i < OriginList.Count; i++)
                {
                    CurrentCanvas = i;
                    saveFunction(false, false, true);

                }
            }
            catch (Exception e1)
            {
                System.Diagnostics.Debug.WriteLine("保存所有图片失败：" + e1.ToString());
                return false;
            }

            return true;

        }
        /// <summary>
        /// C#处理字节数组图片
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static byte[] ImageToBytes(Image image)
        {
            // Re-encodes in the image's own format. Images of other formats, such as the MemoryBmp
            // format of a Bitmap created in memory, write nothing and give an empty array.
            ImageFormat format = image.RawFormat;
            using (MemoryStream ms = new MemoryStream())
            {
                if (format.Equals(ImageFormat.Jpeg))
                {
                    image.Save(ms, ImageFormat.Jpeg);
                }
                else if (format.Equals(ImageFormat.Png))
                {
                    image.Save(ms, ImageFormat.Png);
                }
                else if (format.Equals(ImageFormat.Bmp))
                {
                    image.Save(ms, ImageFormat.Bmp);
                }
                else if (format.Equals(ImageFormat.Gif))
                {
                    image.Save(ms, ImageFormat.Gif);
                }
                else if (format.Equals(ImageFormat.Icon))
                {
                    image.Save(ms, ImageFormat.Icon);
                }
                // Rewinds and copies the whole stream into the result.
                byte[] buffer = new byte[ms.Length];
                //Position设为0  
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }
        #endregion
        #region 功能模块

        //显示画板窗口
        private void ShowPaint()
        {
            // Hides the mouse cursor while the board is shown and tells INTR_POT about it.
            PaintPoint.UipaintShown = true;
            PostMessage(INTR_POT, WM_UIPAINT2POT_ISSHOWING, 0, 0);
            System.Windows.Forms.Cursor.Hide();
            base.Show();
        }

        //隐藏画板窗口
        private void HidePaint()
        {
            // Restores the cursor, tells INTR_POT, and keeps the hidden form out of the taskbar.
            PaintPoint.UipaintShown = false;
            PostMessage(INTR_POT, WM_UIPAINT2POT_ISHIDING, 0, 0);
            System.Windows.Forms.Cursor.Show();
            this.Hide();

            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// In remote mode, first queues a Type 4 clear for viewers. It then saves a temporary
        /// snapshot of the page, pushes its path for restore, and clears the page. When the stack
        /// is full, the oldest file is deleted: from [a, b, c] with c on top, c and b are popped, a
        /// is deleted, then b and c go back, and the new snapshot makes [b, c, d].
        /// </summary>
        private void clearFunction()
        {
            string path = "";
            if (MEETINGMODE == 0)
            {
                PaintPoint.PointInfo tmepPoint1;
                //发送清屏消息
                tmepPoint1 = new PaintPoint.PointInfo();
                tmepPoint1.Type = 4;
                PaintPoint.PointSendList.Enqueue(tmepPoint1);
            }

            if (RestoreList.Count == MAXRESTORECOUNT)
            {
                string firstPath = RestoreList.Pop();
                string lastPath = RestoreList.Pop();
                System.IO.File.Delete(RestoreList.Pop());
                RestoreList.Push(lastPath);
                RestoreList.Push(firstPath);
            }
            path = saveFunction(true, false);

            if (!"".Equals(path))
            {
                RestoreList.Push(path);
            }
            Clear_Canvas();
        }
        /// <summary>
        /// 保存当前页
        /// </summary>
        /// <param name="temp"></param>
        private string saveFunction(bool temp, bool tips, bool saveAll = false)
        {
            // Saves the current page as JPEG and returns its path, or an empty string on failure.
            // temp puts the file in a temp subfolder, tips reports success and may queue an
            // upload, and saveAll writes the whole displayed bitmap of CurrentCanvas instead of
            // the cropped canvas area.
            string path = "";
            try
            {
                // With SAVE_IMAGE_URL empty, Substring throws, so the catch block posts a failed
                // SAVE_END and the method returns an empty path.
                System.Diagnostics.Debug.WriteLine("SAVE_IMAGE_URL.Substring(0, 1):" + SAVE_IMAGE_URL.Substring(0, 1));
                if (!Directory.Exists(SAVE_IMAGE_URL.Substring(0, 2)))
                {
                    path = "c:";
                }
                path = SAVE_IMAGE_URL.Trim() + MEETINGID + "_" + DateTime.Now.ToString("yyyy-MM-dd");

                //保存临时文件
                if (temp)
                {
                    path += "\\temp";
                }

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                //保存所有页时加上页号，时钟太粗时文件名也不重复
                path = path + "\\" + (DateTime.Now.Ticks + (saveAll ? CurrentCanvas : 0)).ToString() + ".jpeg";
                if (!saveAll)
                {
                    //原实际画板尺寸
                    Bitmap savebm = new Bitmap((int)PaintPoint.CanvasRectangle.Width, (int)PaintPoint.CanvasRectangle.Height);
                    gs = Graphics.FromImage(savebm);
                    gs.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    gs.Clear(Color.White);
                    //不带颜色和点的图片
                    gs.DrawImage(buffer, new RectangleF(0, 0, PaintPoint.CanvasRectangle.Width, PaintPoint.CanvasRectangle.Height), PaintPoint.CanvasRectangle, GraphicsUnit.Pixel);
                    gs.Flush();
                    savebm.Save(path, ImageFormat.Jpeg);
                }
                else
                {
                    BufferList[CurrentCanvas].Save(path, ImageFormat.Jpeg);
                }
                //通知保存完毕
                if (tips)
                {
                    // Success notice, optional upload request and a five-second tray balloon are
                    // only for saves with tips set; temporary and save-all saves are silent.
                    PostMessage(INTR_POT, WM_UIPAINT2POT_SAVE_END, 1, 0);
                    #region 图片需要上传
                    if (UPLOADBOOL == true)
                    {
                        PaintPoint.PointInfo tmepPoint1;
                        //然后发送上传图片的命令
                        tmepPoint1 = new PaintPoint.PointInfo();
                        tmepPoint1.Type = 5;
                        PaintPoint.PointSendList.Enqueue(tmepPoint1);
                    }
                    #endregion
                    // Language values other than 0 to 3 show no balloon.
                    if (LANGUAGE == 0)
                    {
                        notifyIcon.ShowBalloonTip(5000, "图片保存成功", "图片保存路径:" + path, ToolTipIcon.Info);
                    }
                    else if (LANGUAGE == 1)
                    {
                        notifyIcon.ShowBalloonTip(5000, "Picture saved successfully", "Picture save path:" + path, ToolTipIcon.Info);

                    }
                    else if (LANGUAGE == 2)
                    {
                        notifyIcon.ShowBalloonTip(5000, "圖片保存成功", "圖片保存路徑:" + path, ToolTipIcon.Info);

                    }
                    else if (LANGUAGE == 3)
                    {
                        notifyIcon.ShowBalloonTip(5000, "画像が正常に保存され", "パス名前を付けて保存画像を保存:" + path, ToolTipIcon.Info);

                    }
                }

            }
            catch (Exception e1)
            {

                PostMessage(INTR_POT, WM_UIPAINT2POT_SAVE_END, 0, 0);
                System.Diagnostics.Debug.WriteLine("保存当前图片失败:" + e1.ToString());
                path = "";
            }

            return path;
        }

        private void switchFunction()
        {
            // Only tells INTR_POT the switch button was pressed; the window is not changed here.
            PostMessage(INTR_POT, WM_UIPAINT2POT_BUTTON_SWITCH, 0, 0);
        }

        private void preFunction()
        {

            // Page changes are ignored while the board is hidden.
            if (PaintPoint.UipaintShown)
            {
                PreviousCanvas();
            }
        }

        private void nextFunction()
        {

            if (PaintPoint.UipaintShown)
            {
                NextCanvas();
            }
        }

        private void redFunction()
        {
            // Stores the color in PaintPoint as well as in ColoredPen, which UpdateCanvas uses to
            // build each stroke pen.
            PaintPoint.PenColor = Color.Red;
            ColoredPen.Color = PaintPoint.PenColor;
        }

        private void blueFunction()
        {
            PaintPoint.PenColor = Color.Blue;
            ColoredPen.Color = PaintPoint.PenColor;
        }

        private void blackFunction()
        {
            PaintPoint.PenColor = Color.Black;
            ColoredPen.Color = PaintPoint.PenColor;
        }

        private void functionFunction()
        {
            PostMessage(INTR_POT, WM_UIPAINT2POT_BUTTON_FUNC, 0, 0);
        }

        private void restoreFunction()
        {
            RestoreOperate();
        }

        /// <summary>
        /// Opens a JPEG as a new last page. Image.FromFile keeps the file locked until Dispose,
        /// which is why the image is disposed right after NewCanvas has drawn it into both bitmaps.
        /// </summary>
        private void loadLocalImageFunction()
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = false;
            fileDialog.Title = "请选择文件";
            fileDialog.Filter = "jpg|*.jpg|jpeg|*.jpeg";
            fileDialog.InitialDirectory = SAVE_IMAGE_URL;
            if (!Directory.Exists(SAVE_IMAGE_URL))
            {
                fileDialog.InitialDirectory = "c:\\";
            }
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Image img = Image.FromFile(fileDialog.FileName);
                    NewCanvas(img);
                    img.Dispose();

                    SendNowImage();
                }
                catch (System.InvalidOperationException e1)
                {
                    System.Diagnostics.Debug.WriteLine("操作同一对象,InvalidOperationException:" + e1.ToString());
                }
                catch (Exception e1)
                {
                    System.Diagnostics.Debug.WriteLine("加载本地图片,未知错误!e:" + e1.ToString());
                }
            }

        }

        /// <summary>
        /// Takes the newest snapshot from RestoreList, draws it stretched into the canvas area,
        /// copies the result into origin, shows and queues it, and deletes its file. With nothing
        /// left to restore it shows a message in the current language.
        /// </summary>
        private void RestoreOperate()
        {
            try
            {
                if (RestoreList.Count > 0)
                {
                    string path = RestoreList.Pop();
                    // FromFile keeps the file open, so Dispose has to come before File.Delete
                    // below.
                    Image img = Image.FromFile(path);
                    gb.Clear(Color.White);
                    // Stretching into CanvasRectangle reverses the crop made by saveFunction,
                    // which saved only that rectangle.
                    gb.DrawImage(img, PaintPoint.CanvasRectangle);
                    gb.Flush();
                    go.Clear(Color.White);
                    go.DrawImage(buffer, new Point(0, 0));
                    go.Flush();
                    gp.Clear(Color.White);
                    gp.DrawImage(buffer, new Point(0, 0));
                    gp.Flush();
                    SendNowImage();
                    img.Dispose();
                    File.Delete(path);
                }
                else
                {
                    if (LANGUAGE == 0)
                    {
                        MessageBox.Show("这是最后一张了!");
                    }
                    else if (LANGUAGE == 1)
                    {
                        MessageBox.Show("This is the last one!");

                    }
                    else if (LANGUAGE == 2)
                    {
                        MessageBox.Show("這是最後一張了!");

                    }
                    else if (LANGUAGE == 3)
                    {
                        MessageBox.Show("これが最後のものです!");

                    }
                }
            }
            catch (System.InvalidOperationException e1)
            {
                System.Diagnostics.Debug.WriteLine("操作同一对象,InvalidOperationException:" + e1.ToString());
            }
            catch (Exception e1)
            {
                System.Diagnostics.Debug.WriteLine("恢复画板,未知错误!e:" + e1.ToString());
            }

        }

        #region 按钮功能
        private void 清屏ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            clearFunction();
        }

        private void 保存ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            saveFunction(false, true);
        }

        private void 切换ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            switchFunction();
        }

        private void 上一页ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            preFunction();
        }

        private void 下一页ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            nextFunction();
        }


        private void 红笔ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            redFunction();
        }

        private void 蓝笔ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            blueFunction();
        }

        private void 黑笔ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            blackFunction();
        }

        private void 功能ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            functionFunction();
        }

        private void 恢复ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            restoreFunction();
        }

        private void 加载本地图片ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            loadLocalImageFunction();
        }

        /// <summary>
        /// When the board's LED counts are known, returns a copy scaled to the board's physical
        /// size (XLength 200, YLength 100 and LEDWidth 5000 give 1000 by 500, or 500 by 1000 at
        /// angles 1 and 2). The copy goes through a temporary JPEG so the result has Jpeg as its
        /// RawFormat, which ImageToBytes can encode. Otherwise the input comes back unchanged.
        /// </summary>
        private Image GetScaleImage(Image bm)
        {
            System.Diagnostics.Debug.WriteLine("转换之前:");
            System.Diagnostics.Debug.WriteLine("bm.Size.Height:" + bm.Height);
            System.Diagnostics.Debug.WriteLine("bm.Size.Width:" + bm.Width);
            System.Diagnostics.Debug.WriteLine("bm base64位编码:" + Convert.ToBase64String(ImageToBytes(bm)));

            int imgHeight, imgWidth;

            Image newbm = bm;
            string path = "";
            if (DeviceEntity.XLength > 0 && DeviceEntity.YLength > 0)
            {
                if (PaintPoint.PositonAngle == 0 || PaintPoint.PositonAngle == 3)
                {
                    imgWidth = (int)(DeviceEntity.XLength * DeviceEntity.LEDWidth * 0.001f);//需要转换数据格式，否则计算出问题
                    imgHeight = (int)(DeviceEntity.YLength * DeviceEntity.LEDWidth * 0.001f);
                }
                else
                {
                    imgHeight = (int)(DeviceEntity.XLength * DeviceEntity.LEDWidth * 0.001f);//需要转换数据格式，否则计算出问题
                    imgWidth = (int)(DeviceEntity.YLength * DeviceEntity.LEDWidth * 0.001f);
                }


                newbm = new Bitmap(imgWidth, imgHeight);
                gs = Graphics.FromImage(newbm);
                gs.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                gs.Clear(Color.White);
                gs.DrawImage(bm, new RectangleF(0, 0, newbm.Width, newbm.Height), new RectangleF(0, 0, bm.Width, bm.Height), GraphicsUnit.Pixel);
                gs.Flush();

                //先保存临时图片
                try
                {
                    // Uses the same temp directory as saveFunction, with a fallback to "c:\\temp"
                    // when SAVE_IMAGE_URL does not exist.
                    path = SAVE_IMAGE_URL.Trim() + MEETINGID + "_" + DateTime.Now.ToString("yyyy-MM-dd");
                    if (!Directory.Exists(SAVE_IMAGE_URL))
                    {
                        path = "c:\\";
                    }

                    path += "\\temp";

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    path = path + "\\" + DateTime.Now.Ticks.ToString() + ".jpeg";
                    newbm.Save(path, ImageFormat.Jpeg);
                    newbm = Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
                    File.Delete(path);
                }
                catch (Exception e1)
                {
                    // On failure the scaled bitmap is returned as created in memory, and INTR_POT
                    // receives a failed SAVE_END.
                    PostMessage(INTR_POT, WM_UIPAINT2POT_SAVE_END, 0, 0);
                    System.Diagnostics.Debug.WriteLine("保存当前图片失败:" + e1.ToString());
                    path = "";
                }




            }
            System.Diagnostics.Debug.WriteLine("转换之后:");
            System.Diagnostics.Debug.WriteLine("newbm.Size.Height:" + newbm.Height);
            System.Diagnostics.Debug.WriteLine("newbm.Size.Width:" + newbm.Width);
            System.Diagnostics.Debug.WriteLine("newbm base64位编码:" + Convert.ToBase64String(ImageToBytes(newbm)));
            return newbm;
        }
        /// <summary>
        /// Shows the help image for the current language and turns the button into a close icon, or
        /// hides the image and restores the info icon; the button is placed again each time.
        /// </summary>
        private void tips_Click(object sender, EventArgs e)
        {
            if (!tipsPic.Visible)
            {
                if (LANGUAGE == 0)//简体
                {
                    tipsPic.Image = Resources.tips;
                    tips.BackgroundImage = Resources.tips_close;
                    tips.Location = new Point(this.Width - (int)(this.Width * tipScale * offsetScale), (int)(0));
                    tipsPic.Visible = true;
                }
                else if (LANGUAGE == 1)
                {
                    tipsPic.Image = Resources.tips_english;
                    tips.BackgroundImage = Resources.tips_close;
                    tips.Location = new Point(this.Width - (int)(this.Width * tipScale * offsetScale), (int)(0));
                    tipsPic.Visible = true;
                }
                else if (LANGUAGE == 2)
                {
                    tipsPic.Image = Resources.tips_traditional;
                    tips.BackgroundImage = Resources.tips_close;
                    tips.Location = new Point(this.Width - (int)(this.Width * tipScale * offsetScale), (int)(0));
                    tipsPic.Visible = true;
                }
                else if (LANGUAGE == 3)
                {
                    tipsPic.Image = Resources.tips_japan;
                    tips.BackgroundImage = Resources.tips_close;
                    tips.Location = new Point(this.Width - (int)(this.Width * tipScale * offsetScale), (int)(0));
                    tipsPic.Visible = true;
                }
            }
            else
            {
                tips.BackgroundImage = Resources.tips_info;
                tips.Location = new Point(this.Width - (int)(this.Width * tipScale * offsetScale), (int)(0));
                tipsPic.Visible = false;
            }
        }

        /// <summary>
        /// Decodes base64 into an image. The MemoryStream is not disposed because GDI+ needs the
        /// stream open for the life of an Image made from it; invalid base64 throws
        /// FormatException.
        /// </summary>
        public Image Base64ToImage(string base64String)
        {

            byte[] arr = Convert.FromBase64String(base64String);
            MemoryStream ms = new MemoryStream(arr, 0, arr.Length);
            ms.Write(arr, 0, arr.Length);
            Image image = Image.FromStream(ms, true);
            return image;
        }

        /// <summary>
        /// 计算图片缩放后的尺寸，以实际画板大小呈现
        /// </summary>
        /// <param name="img"></param>
        public RectangleF TranslateImg(Image img)
        {
            float imgWidth = img.Width;
            float imgHeight = img.Height;
            float ImgScale = imgWidth / imgHeight;
            float scale = (PaintPoint.CanvasRectangle.Width) / (PaintPoint.CanvasRectangle.Height);
            RectangleF tempRetangle = new RectangleF(0, 0, 0, 0);
            if (ImgScale - scale > 0.1f)
            {
                tempRetangle.Width = PaintPoint.CanvasRectangle.Width;
                tempRetangle.Height = (PaintPoint.CanvasRectangle.Width) / ImgScale;
                tempRetangle.X = PaintPoint.CanvasRectangle.X;
                tempRetangle.Y = PaintPoint.CanvasRectangle.Y + (PaintPoint.CanvasRectangle.Height - tempRetangle.Height) / 2;
            }
            else if (ImgScale - scale < -0.1f)
            {
                tempRetangle.Height = PaintPoint.CanvasRectangle.Height;
                tempRetangle.Width = (PaintPoint.CanvasRectangle.Height) * ImgScale;
                tempRetangle.Y = PaintPoint.CanvasRectangle.Y;
                tempRetangle.X = PaintPoint.CanvasRectangle.X + (PaintPoint.CanvasRectangle.Width - tempRetangle.Width) / 2;
            }
            else
            {
                tempRetangle = PaintPoint.CanvasRectangle;
            }
            return tempRetangle;
        }

        #endregion


        #endregion

        #region 隐形窗体
        /// <summary>
        /// Container that owns the tray icon and menu, so Dispose releases them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除资源
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the container's components only on an explicit dispose, then lets the base
            // form release the window.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.HidePaint();
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Clear = new System.Windows.Forms.ToolStripMenuItem();
            this.Save = new System.Windows.Forms.ToolStripMenuItem();
            this.Switch = new System.Windows.Forms.ToolStripMenuItem();
            this.PrePage = new System.Windows.Forms.ToolStripMenuItem();
            this.NextPage = new System.Windows.Forms.ToolStripMenuItem();
            this.RedPen = new System.Windows.Forms.ToolStripMenuItem();
            this.BluePen = new System.Windows.Forms.ToolStripMenuItem();
            this.BlackPen = new System.Windows.Forms.ToolStripMenuItem();
            this.Function = new System.Windows.Forms.ToolStripMenuItem();
            this.Restore = new System.Windows.Forms.ToolStripMenuItem();
            this.LoadImage = new System.Windows.Forms.ToolStripMenuItem();
            this.tipsPic = new System.Windows.Forms.PictureBox();
            this.tips = new System.Windows.Forms.PictureBox();
            this.contextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tipsPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tips)).BeginInit();
            this.SuspendLayout();

            // 
            // notifyIcon
            // 

            this.notifyIcon.Icon = Resources.UI;
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            //
            // contextMenuStrip
            //
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] 
                                                    {
                                                    this.Clear, 
                                                    this.Save, 
                                                    this.Switch,
                                                    this.PrePage, 
                                                    this.NextPage, 
                                                    this.RedPen, 
                                                    this.BluePen, 
                                                    this.BlackPen, 
                                                    this.Function,
                                                    this.Restore,
                                                    this.LoadImage });
            this.contextMenuStrip.Name = "contextMenuStrip";
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            // 
            // Clear
            // 
            this.Clear.Name = "Clear";
            resources.ApplyResources(this.Clear, "Clear");
            this.Clear.Click += new System.EventHandler(this.清屏ToolStripMenuItem_Click);
            // 
            // Save
            // 
            this.Save.Name = "Save";
            resources.ApplyResources(this.Save, "Save");
            this.Save.Click += new System.EventHandler(this.保存ToolStripMenuItem_Click);
            // 
            // Switch
            // 
            this.Switch.Name = "Switch";
            resources.ApplyResources(this.Switch, "Switch");
            this.Switch.Click += new System.EventHandler(this.切换ToolStripMenuItem_Click);
            // 
            // PrePage
            // 
            this.PrePage.Name = "PrePage";
            resources.ApplyResources(this.PrePage, "PrePage");
            this.PrePage.Click += new System.EventHandler(this.上一页ToolStripMenuItem_Click);
            // 
            // NextPage
            // 
            this.NextPage.Name = "NextPage";
            resources.ApplyResources(this.NextPage, "NextPage");
            this.NextPage.Click += new System.EventHandler(this.下一页ToolStripMenuItem_Click);
            // 
            // RedPen
            // 
            this.RedPen.Name = "RedPen";
            resources.ApplyResources(this.RedPen, "RedPen");
            this.RedPen.Click += new System.EventHandler(this.红笔ToolStripMenuItem_Click);
            // 
            // BluePen
            // 
            this.BluePen.Name = "BluePen";
            resources.ApplyResources(this.BluePen, "BluePen");
            this.BluePen.Click += new System.EventHandler(this.蓝笔ToolStripMenuItem_Click);
            // 
            // BlackPen
            // 
            this.BlackPen.Name = "BlackPen";
            resources.ApplyResources(this.BlackPen, "BlackPen");
            this.BlackPen.Click += new System.EventHandler(this.黑笔ToolStripMenuItem_Click);
            // 
            // Function
            // 
            this.Function.Name = "Function";
            resources.ApplyResources(this.Function, "Function");
            this.Function.Click += new System.EventHandler(this.功能ToolStripMenuItem_Click);
            // 
            // Restore
            // 
            this.Restore.Name = "Restore";
            resources.ApplyResources(this.Restore, "Restore");
            this.Restore.Click += new System.EventHandler(this.恢复ToolStripMenuItem_Click);

            // 
            // LoadImage
            // 
            this.LoadImage.Name = "LoadImage";
            resources.ApplyResources(this.LoadImage, "LoadImage");
            this.LoadImage.Click += new System.EventHandler(this.加载本地图片ToolStripMenuItem_Click);


            //
            // 初始化提示组件
            //

            
            resources.ApplyResources(this.tipsPic, "tipsPic");
            this.tipsPic.Image = Resources.tips;
            this.tipsPic.Name = "tipsPic";
            this.tipsPic.TabStop = false;
            this.tips.BackColor = Color.Transparent;
            this.tips.BackgroundImage = Resources.tips_info;
            resources.ApplyResources(this.tips, "tips");
            this.tips.Name = "tips";
            this.tips.TabStop = false;
            this.tips.Click += new System.EventHandler(this.tips_Click);


            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            
            this.BackColor = System.Drawing.Color.White;
            this.ContextMenuStrip = this.contextMenuStrip;
            this.Controls.Add(this.tips);
            this.Controls.Add(this.tipsPic);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form1";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseUp);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.contextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tipsPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tips)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
        #endregion
    }

}
