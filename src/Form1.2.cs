using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

namespace Paint
{
    public partial class Form1 : Form
    {

        #region "--------------定义变量与结构体"

        private static double Finger_Width = 11;
        private static int UIPAINTSTATUS = 0;
        private static int SHOWED = 0;
        private static String SAVE_IMAGE_URL = null;
        private static String MEETINGID = null;
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        };

        private List<Image> BufferList = new List<Image>();
        private List<Image> OriginList = new List<Image>();

        private int CurrentCanvas;

        private const int TWF_WANTPALM = 0x00000002;
        public const int WM_TOUCH = 0x0240;
        private const int TOUCHEVENTF_MOVE = 0x0001;
        private const int TOUCHEVENTF_DOWN = 0x0002;
        private const int TOUCHEVENTF_UP = 0x0004;
        private const int TOUCHEVENTF_INRANGE = 0x0008;
        private const int TOUCHEVENTF_PRIMARY = 0x0010;
        private const int TOUCHEVENTF_NOCOALESCE = 0x0020;
        private const int TOUCHEVENTF_PEN = 0x0040;
        private const int TOUCHEVENTF_PALM = 0x0080;
        private const int WM_COPYDATA = 74;
        public struct TOUCHINPUT
        {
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
        }

        private const int TOUCHINPUTMASKF_TIMEFROMSYSTEM = 0x0001;
        private const int TOUCHINPUTMASKF_EXTRAINFO = 0x0002;
        private const int TOUCHINPUTMASKF_CONTACTAREA = 0x0004;
        private int touchInputSize = Marshal.SizeOf((object)new TOUCHINPUT());

        private const int WM_USER = 0x400;
        private const int WM_UIPAINTHIDE = WM_USER + 600;
        private const int WM_UIPAINTSHOW = WM_USER + 601;
        private const int WM_UIPAINTNEW = WM_USER + 602;
        private const int WM_UIPAINTNEXT = WM_USER + 603;
        private const int WM_UIPAINTPREVIOUS = WM_USER + 604;
        private const int WM_UIPAINTCLEAR = WM_USER + 605;
        private const int WM_UIPAINTPENRED = WM_USER + 606;
        private const int WM_UIPAINTPENBLUE = WM_USER + 607;
        private const int WM_UIPAINTPENBLACK = WM_USER + 608;
        private const int WM_UIPAINTCLOSE = WM_USER + 609;
        private const int WM_UIPAINTPOSITION = WM_USER + 610;
        private const int WM_UIPAINTERASERTHREATHRESHOLD = WM_USER + 611;
        private const int WM_UIPAINTSWITCH = WM_USER + 612;
        private const int WM_UIPAINT_ISHIDING = WM_USER + 613;
        private const int WM_UIPAINT_ISSHOWING = WM_USER + 614;
        private const int WM_UIPAINT_MEETINGID = WM_USER + 615;
        private const int WM_UIPAINT_SAVE_FOLDER = 74;
        private const int WM_UIPAINT_SAVE_ALL = WM_USER + 617;
        private const int WM_UIPAINT_SAVE_END = WM_USER + 618;

        private const int WM_DISPLAYCHANGE = 0x007E;

        public static IntPtr INTR_POT = (IntPtr)0;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);


        [DllImport("user32")]
        public static extern bool RegisterTouchWindow(IntPtr hWnd, uint ulFlags);

        [DllImport("user32")]
        public static extern bool UnregisterTouchWindow(IntPtr hWnd);

        [DllImport("user32")]
        public static extern bool IsTouchWindow(IntPtr hWnd, out uint ulFlags);

        [DllImport("user32")]
        public static extern bool GetTouchInputInfo(
            IntPtr hTouchInput,
            int cInputs,
            [Out, In] TOUCHINPUT[] pInputs,
            int cbSize);

        [DllImport("user32")]
        public static extern void CloseTouchInputHandle(
            IntPtr lParam);

        private Image buffer;
        private Image origin;
        private Graphics gb, go, gp;

        private System.Drawing.Pen ColoredPen = new System.Drawing.Pen(Color.Black, 9);

        private Dictionary<int, Contact> contacts = new Dictionary<int, Contact>();
        private Contact lastContact;
        private TOUCHINPUT lastTOUCHINPUT;

        private List<Rectangle> erased = new List<Rectangle>();
        private List<Rectangle> removed = new List<Rectangle>();

        // mouse
        private bool mouse = false;
        private Point lastmouse;
        private DateTime right = DateTime.Now;
        #endregion

        #region "--------------方法"

        private void NewCanvas()
        {
            CurrentCanvas = BufferList.Count;

            buffer = new Bitmap(this.Width, this.Height);
            gb = Graphics.FromImage(buffer);
            gb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            gb.Clear(Color.White);
            BufferList.Add(buffer);
            drawMeetingNumber(MEETINGID);
            gb.Flush();

            origin = new Bitmap(this.Width, this.Height);
            go = Graphics.FromImage(origin);
            go.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            go.Clear(Color.White);
            go.Flush();
            OriginList.Add(origin);

            gp = this.CreateGraphics();
            gp.DrawImage(buffer, new Point(0, 0));
            gp.Flush();
        }

        private void NextCanvas()
        {
            if (BufferList.Count == 0)
            {
                return;
            }
            CurrentCanvas++;
            if (CurrentCanvas >= BufferList.Count)
            {
                CurrentCanvas = BufferList.Count - 1;
            }
            buffer = BufferList[CurrentCanvas];
            gb = Graphics.FromImage(buffer);
            gb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            origin = OriginList[CurrentCanvas];
            go = Graphics.FromImage(origin);
            go.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Repaint();
        }

        private void PreviousCanvas()
        {
            if (BufferList.Count == 0)
            {
                return;
            }
            CurrentCanvas--;
            if (CurrentCanvas < 0)
            {
                CurrentCanvas = 0;
            }
            buffer = BufferList[CurrentCanvas];
            gb = Graphics.FromImage(buffer);
            gb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            origin = OriginList[CurrentCanvas];
            go = Graphics.FromImage(origin);
            go.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Repaint();
        }

        #endregion

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            hidePaint();
            Cursor.Hide();

            try
            {
                if (!RegisterTouchWindow(this.Handle, 0))
                {
                    MessageBox.Show("ERROR: Could not register window for multi-touch");
                }
            }
            catch (Exception)
            {
                MessageBox.Show("RegisterTouchWindow API not available", "MTScratchpadWMTouch ERROR",
                    MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, 0);
            }

            DeviceManager.Refresh();
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            bool handled;
            switch (m.Msg)
            {
                case WM_COPYDATA:
                    {
                        handled = true;
                        COPYDATASTRUCT cds = new COPYDATASTRUCT();
                        Type mytype = cds.GetType();
                        cds = (COPYDATASTRUCT)m.GetLParam(mytype);
                        byte[] bytes = new byte[cds.cbData / 2];
                        Marshal.Copy(cds.lpData, bytes, 0, bytes.Length);
                        string[] param_copy = Encoding.Default.GetString(bytes).Split('|');
                        if ("0".Equals(param_copy[0]))
                        {
                            if (MEETINGID == null)
                            {
                                MEETINGID = "@" + param_copy[1];
                                NewCanvas();
                            }
                            else
                            {
                                cleanAllMeetingNumber(MEETINGID);
                                MEETINGID = "@" + param_copy[1];
                                drawAllMeetingNumber(MEETINGID);
                            }
                        }
                        else if ("1".Equals(param_copy[0]))
                        {
                            SAVE_IMAGE_URL = param_copy[1];
                            if (SAVE_IMAGE_URL == null)
                            {
                                SAVE_IMAGE_URL = "";
                            }
                        }
                        break;
                    }
                case WM_UIPAINT_SAVE_ALL:
                    {
                        handled = true;
                        if (saveAllImage())
                        {
                            PostMessage(INTR_POT, WM_UIPAINT_SAVE_END, 0, 0);
                        }
                        break;
                    }
                case 0x219:                     // WM_DEVICECHANGE
                    {
                        handled = false;
                        int hkid = (int)m.WParam;
                        if (hkid == 0x8000 || hkid == 0x8004)
                        {
                            DeviceManager.Refresh();
                        }
                        break;
                    }
                case WM_TOUCH:
                    {
                        handled = DecodeTouch(ref m);
                        break;
                    }
                case WM_UIPAINTHIDE:
                    {
                        handled = true;
                        hidePaint();
                        break;
                    }
                case WM_UIPAINTSHOW:
                    {
                        handled = true;
                        showPaint();
                        break;
                    }
                case WM_UIPAINTCLEAR:
                    {
                        handled = true;
                        Clear_Canvas();
                        break;
                    }
                case WM_UIPAINTCLOSE:
                    {
                        handled = true;
                        Close();
                        break;
                    }
                case WM_UIPAINTPENRED:
                    {
                        handled = true;
                        ColoredPen.Color = Color.Red;
                        break;
                    }
                case WM_UIPAINTPENBLUE:
                    {
                        handled = true;
                        ColoredPen.Color = Color.Blue;
                        break;
                    }
                case WM_UIPAINTPENBLACK:
                    {
                        handled = true;
                        ColoredPen.Color = Color.Black;
                        break;
                    }
                case WM_UIPAINTNEW:
                    {
                        handled = true;
                        NewCanvas();
                        break;
                    }
                case WM_UIPAINTNEXT:
                    {
                        handled = true;
                        NextCanvas();
                        break;
                    }
                case WM_UIPAINTPREVIOUS:
                    {
                        handled = true;
                        PreviousCanvas();
                        break;
                    }
                case WM_UIPAINTPOSITION:
                    {
                        handled = true;
                        int edition = m.WParam.ToInt32();
                        switch (edition)
                        {
                            case 0: Contact.BoardPosition = "DEVICE_HORIZONTA"; break;
                            case 1: Contact.BoardPosition = "DEVICE_VERTICAL"; break;
                        }
                        break;
                    }
                case WM_UIPAINTERASERTHREATHRESHOLD:
                    {
                        handled = true;
                        Finger_Width = m.WParam.ToInt32();
                        break;
                    }
                case WM_UIPAINTSWITCH:
                    {
                        handled = true;
                        if (UIPAINTSTATUS == 0)
                        {
                            hidePaint();
                        }
                        else if (UIPAINTSTATUS == 1)
                        {
                            showPaint();
                        }
                        break;
                    }
                case WM_DISPLAYCHANGE:
                    {
                        handled = true;
                        break;
                    }
                default:
                    {
                        handled = false;
                        break;
                    }
            }
            base.WndProc(ref m);
            if (handled)
            {
                m.Result = new IntPtr(1);
            }
        }
        private bool DecodeTouch(ref Message m)
        {
            // more than one touch could be the reason for the packaging.
            int inputCount = m.WParam.ToInt32() & 0xffff;
            TOUCHINPUT[] inputs = new TOUCHINPUT[inputCount];

            if (!GetTouchInputInfo(m.LParam, inputCount, inputs, touchInputSize))
            {
                return false;
            }

            bool any = false;

            for (int i = 0; i < inputCount; i++)
            {
                TOUCHINPUT input = inputs[i];

                Contact contact;
                if ((input.dwMask & TOUCHINPUTMASKF_CONTACTAREA) == 0)
                {
                    contact = new Contact(input.x / 100F, input.y / 100F);
                }
                else
                {
                    contact = new Contact(input.x / 100F, input.y / 100F, input.cxContact / 100F, input.cyContact / 100F);
                }
                Contact ct = contact;
                if (contacts.ContainsKey(input.dwID))
                {
                    ct = contacts[input.dwID];
                    ct.Renew(contact);
                }

                if ((input.dwFlags & TOUCHEVENTF_DOWN) != 0)
                {
                    contacts[input.dwID] = ct;
                    lastContact = ct;
                    lastTOUCHINPUT = input;
                }
                else if ((input.dwFlags & TOUCHEVENTF_UP) != 0)
                {
                    if (ct != null)
                    {
                        removed.Add(ct.GenerateOldRectangle());
                        contacts.Remove(input.dwID);
                    }
                }
                else if ((input.dwFlags & TOUCHEVENTF_MOVE) != 0)
                {
                    contacts[input.dwID] = ct;
                }
                any = true;
            }

            UpdateCanvas();

            CloseTouchInputHandle(m.LParam);
            return (any);
        }

        private void UpdateCanvas()
        {
            double MaxWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width + System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            foreach (DeviceEntity device in DeviceManager.GetAllDevices())
            {
                if (device.Available && device.XLength != 0 && device.YLength != 0 && device.LEDWidth != 0)
                {
                    MaxWidth = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width + System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height) * 2 * Finger_Width / ((device.XLength + device.YLength) * device.LEDWidth / 1000);
                    break;
                }
            }

            // new erased
            List<Rectangle> newerased = new List<Rectangle>();

            // restore origin
            foreach (KeyValuePair<int, Contact> pair in contacts)
            {
                Contact c = pair.Value;
                if (c.Type == 0 || c.Type == 2)
                {
                    gb.DrawImage(origin, c.GenerateOldRectangle(), c.GenerateOldRectangle(), GraphicsUnit.Pixel);
                    newerased.Add(c.GenerateOldRectangle());
                }
            }
            // restore removed contacts
            foreach (Rectangle r in removed)
            {
                gb.DrawImage(origin, r, r, GraphicsUnit.Pixel);
            }
            // restore erased
            foreach (Rectangle r in erased)
            {
                gb.DrawImage(origin, r, r, GraphicsUnit.Pixel);
            }

            // recheck erase status.
            foreach (KeyValuePair<int, Contact> pair in contacts)
            {
                Contact c = pair.Value;
                if (c.Type != 1 && c.Width + c.Height > MaxWidth)
                {
                    c.Type = 1; // be eraser
                }
            }

            // new erased
            List<Rectangle> newerasedrectangles = new List<Rectangle>();

            // erase
            foreach (KeyValuePair<int, Contact> pair in contacts)
            {
                Contact c = pair.Value;
                if (c.Type == 1)
                {
                    newerasedrectangles.Add(Rectangle.Ceiling(new RectangleF(
                            c.X - c.Width / 2,
                            c.Y - c.Height / 2,
                            c.Width,
                            c.Height)));
                }
            }
            int firstNew = newerasedrectangles.Count;
            foreach (KeyValuePair<int, Contact> pair in contacts)
            {
                Contact c = pair.Value;
                if (c.Type == 2)
                {
                    newerasedrectangles.Add(Rectangle.Ceiling(new RectangleF(
                            c.X - c.Width / 2,
                            c.Y - c.Height / 2,
                            c.Width,
                            c.Height)));
                }
            }
            while (newerasedrectangles.Count > firstNew)
            {
                newerasedrectangles.RemoveAt(newerasedrectangles.Count - 1);
            }

            // draw contacts
            foreach (KeyValuePair<int, Contact> pair in contacts)
            {
                Contact c = pair.Value;
                if (c.Type == 1)
                {
                    continue;
                }
                else if (c.Type == 0 && c.Refresh)
                {
                    c.Refresh = false;
                    c = Contact.ConvertContact(c);
                    Pen var = new Pen(ColoredPen.Color, c.Bord * ColoredPen.Width * (c.Width + c.Height) / (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height + System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width) * (DeviceEntity.DYLength + DeviceEntity.DXLength));
                    go.DrawLine(var, c.OldPoint, c.Point);
                    go.FillEllipse(ColoredPen.Brush, c.Point.X - var.Width / 2 + 0.25f, c.Point.Y - var.Width / 2 + 0.25f, var.Width - 1, var.Width - 0.5f);
                    gb.DrawLine(var, c.OldPoint, c.Point);
                    gb.FillEllipse(ColoredPen.Brush, c.Point.X - var.Width / 2 + 0.25f, c.Point.Y - var.Width / 2 + 0.25f, var.Width - 1, var.Width - 0.5f);
                }

                gb.FillEllipse(new SolidBrush(Color.FromArgb(40, Color.Black)),
                    c.X - c.Width / 2,
                    c.Y - c.Height / 2,
                    c.Width,
                    c.Height);
                newerased.Add(Rectangle.Union(c.GenerateRectangle(), c.GenerateOldRectangle()));
            }

            // add removed contacts
            newerased.AddRange(removed);
            removed.Clear();

            // sort newerasedrectangles
            for (int i = 0; i < newerasedrectangles.Count; i++)
            {
                for (int j = i + 1; j < newerasedrectangles.Count; j++)
                {
                    if (newerasedrectangles[i].Width * newerasedrectangles[i].Width + newerasedrectangles[i].Height * newerasedrectangles[i].Height < newerasedrectangles[j].Width * newerasedrectangles[j].Width + newerasedrectangles[j].Height * newerasedrectangles[j].Height)
                    {
                        Rectangle tmp = newerasedrectangles[i];
                        newerasedrectangles[i] = newerasedrectangles[j];
                        newerasedrectangles[j] = tmp;
                    }
                }
            }

            for (int i = 0; i < newerasedrectangles.Count; i++)
            {
                go.FillEllipse(new SolidBrush(Color.White), newerasedrectangles[i]);
                gb.FillEllipse(new SolidBrush(Color.White), newerasedrectangles[i]);

                // stop rounding corner
                bool erasedArea = false;
                for (int j = 0; j < erased.Count; j++)
                {
                    int distance = 0;
                    if (erased[j].Left > newerasedrectangles[i].Right)
                    {
                        distance += erased[j].Left - newerasedrectangles[i].Right;
                    }
                    if (erased[j].Right < newerasedrectangles[i].Left)
                    {
                        distance += newerasedrectangles[i].Left - erased[j].Right;
                    }
                    if (erased[j].Top < newerasedrectangles[i].Bottom)
                    {
                        distance += newerasedrectangles[i].Bottom - erased[j].Top;
                    }
                    if (erased[j].Bottom > newerasedrectangles[i].Top)
                    {
                        distance += erased[j].Bottom - newerasedrectangles[i].Top;
                    }

                    if (distance < 100)
                    {
                        PointF[] points = new PointF[4];
                        points[0].X = newerasedrectangles[i].Left;
                        points[0].Y = newerasedrectangles[i].Bottom;
                        points[1].X = newerasedrectangles[i].Right;
                        points[1].Y = newerasedrectangles[i].Top;
                        points[2].X = erased[j].Right;
                        points[2].Y = erased[j].Top;
                        points[3].X = erased[j].Left;
                        points[3].Y = erased[j].Bottom;
                        go.FillPolygon(new SolidBrush(Color.White), points);
                        gb.FillPolygon(new SolidBrush(Color.White), points);

                        points[0].X = newerasedrectangles[i].Left;
                        points[0].Y = newerasedrectangles[i].Top;
                        points[1].X = newerasedrectangles[i].Right;
                        points[1].Y = newerasedrectangles[i].Bottom;
                        points[2].X = erased[j].Right;
                        points[2].Y = erased[j].Bottom;
                        points[3].X = erased[j].Left;
                        points[3].Y = erased[j].Top;
                        go.FillPolygon(new SolidBrush(Color.White), points);
                        gb.FillPolygon(new SolidBrush(Color.White), points);

                        newerased.Add(Rectangle.Union(newerasedrectangles[i], erased[j]));
                        erased.RemoveAt(j);
                        erasedArea = true;
                        break;
                    }
                }
                gb.DrawEllipse(new Pen(Color.FromArgb(160, Color.Black), 1), new Rectangle(newerasedrectangles[i].X, newerasedrectangles[i].Y, newerasedrectangles[i].Width - 1, newerasedrectangles[i].Height - 1));
                if (!erasedArea)
                {
                    newerased.Add(newerasedrectangles[i]);
                }
            }

            // add erased
            newerased.AddRange(erased);
            erased.Clear();
            erased.AddRange(newerasedrectangles);

            drawMeetingNumber(MEETINGID);
            go.Flush();
            gb.Flush();

            // draw all regions
            foreach (Rectangle rect in newerased)
            {
                gp.DrawImage(buffer, rect, rect, GraphicsUnit.Pixel);
            }
            gp.Flush();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            Cursor.Show();
            DeviceManager.Dispose();
            try
            {
                UnregisterTouchWindow(this.Handle);
            }
            catch (Exception) { }
        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                hidePaint();
            }
            else if (e.KeyCode == Keys.Space)
            {
                Clear_Canvas();
            }
            else if (e.KeyCode == Keys.F1)
            {
                Clear_Canvas();
            }
            else if (e.KeyCode == Keys.F2)
            {
                NewCanvas();
            }
            else if (e.KeyCode == Keys.F3)
            {
                if (UIPAINTSTATUS == 0)
                {
                    hidePaint();
                }
                else if (UIPAINTSTATUS == 1)
                {
                    showPaint();
                }
            }
            else if (e.KeyCode == Keys.F4)
            {
                PreviousCanvas();
            }
            else if (e.KeyCode == Keys.F5)
            {
                NextCanvas();
            }
            else if (e.KeyCode == Keys.F6)
            {
                ColoredPen.Color = Color.Red;
            }
            else if (e.KeyCode == Keys.F7)
            {
                ColoredPen.Color = Color.Blue;
            }
            else if (e.KeyCode == Keys.F8)
            {
                ColoredPen.Color = Color.Black;
            }
        }

        private void Clear_Canvas()
        {
            gb.Clear(Color.White);
            drawMeetingNumber(MEETINGID);
            gb.Flush();
            go.Clear(Color.White);
            go.Flush();
            gp.DrawImage(buffer, new Point(0, 0));
            gp.Flush();
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            ColoredPen.Width = 25 / (float)10150 * this.Height;
            if (buffer == null)
            {
                return;
            }

            Repaint();
        }

        private void Repaint()
        {
            // resize buffer
            if (this.Width != buffer.Width || this.Height != buffer.Height)
            {
                Image tmpBuffer = buffer, tmpOrigin = origin;
                buffer = new Bitmap(this.Width, this.Height);
                gb = Graphics.FromImage(buffer);
                gb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                gb.Clear(Color.White);
                gb.DrawImage(tmpBuffer,
                    new Rectangle(0, 0, buffer.Width, buffer.Height),
                    new Rectangle(0, 0, tmpBuffer.Width, tmpBuffer.Height),
                    GraphicsUnit.Pixel);
                gb.Flush();
                origin = new Bitmap(this.Width, this.Height);
                go = Graphics.FromImage(origin);
                go.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                go.Clear(Color.White);
                go.DrawImage(tmpOrigin,
                    new Rectangle(0, 0, origin.Width, origin.Height),
                    new Rectangle(0, 0, tmpOrigin.Width, tmpOrigin.Height),
                    GraphicsUnit.Pixel);
                go.Flush();
                BufferList[CurrentCanvas] = buffer;
                OriginList[CurrentCanvas] = origin;
            }

            gp = this.CreateGraphics();
            gp.DrawImage(buffer, new Point(0, 0));
            gp.Flush();
        }

        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            if (contacts.Count > 0)
            {
                return;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (!mouse)
                {
                    mouse = true;
                    lastmouse = e.Location;
                }

                gb.DrawLine(ColoredPen, lastmouse, e.Location);
                go.DrawLine(ColoredPen, lastmouse, e.Location);

                Rectangle rect = Rectangle.Union(new Rectangle(Point.Subtract(lastmouse, new Size(2, 2)), new Size(4, 4)),
                    new Rectangle(Point.Subtract(e.Location, new Size(2, 2)), new Size(4, 4)));
                gb.Flush();

                go.Flush();

                gp.DrawImage(buffer, rect, rect, GraphicsUnit.Pixel);
                gp.Flush();

                lastmouse = e.Location;
            }
            else
                mouse = false;
        }

        private void Form1_MouseUp(object sender, MouseEventArgs e)
        {
        }

        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                right = DateTime.Now;
            }
        }

        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            gp.DrawImage(buffer, new Point(0, 0));
            gp.Flush();
        }

        private void pictureBoxF1_Click(object sender, EventArgs e)
        {
            origin.Save(Environment.CurrentDirectory + "\\" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".gif", ImageFormat.Gif);
        }

        private void pictureBoxF2_Click(object sender, EventArgs e)
        {
            ColoredPen.Color = Color.Black;
        }

        private void pictureBoxF3_Click(object sender, EventArgs e)
        {
            ColoredPen.Color = Color.Blue;
        }

        private void pictureBoxF4_Click(object sender, EventArgs e)
        {
            ColoredPen.Color = Color.Red;
        }

        private void pictureBoxF5_Click(object sender, EventArgs e)
        {
            origin.Save(Environment.CurrentDirectory + "\\" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".gif", ImageFormat.Gif);
            gb.Clear(Color.White);
            gb.Flush();
            go.Clear(Color.White);
            go.Flush();
            gp.DrawImage(buffer, new Point(0, 0));
            gp.Flush();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            NewCanvas();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            NextCanvas();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            PreviousCanvas();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Native.RegisterForUsbEvents(Handle);
        }

        private void showPaint()
        {

            UIPAINTSTATUS = 0;
            SHOWED++;
            if (lastContact != null && (lastTOUCHINPUT.dwFlags & TOUCHEVENTF_DOWN) != 0)
            {
                removed.Add(lastContact.GenerateOldRectangle());
                contacts.Remove(lastTOUCHINPUT.dwID);
            }
            UpdateCanvas();
            contacts.Clear();
            PostMessage(INTR_POT, WM_UIPAINT_ISSHOWING, 0, 0);
            Cursor.Hide();
            Show();
        }

        private void hidePaint()
        {
            UIPAINTSTATUS = 1;
            PostMessage(INTR_POT, WM_UIPAINT_ISHIDING, 0, 0);
            Cursor.Show();
            Hide();
        }

        private bool saveAllImage()
        {
            if (SHOWED > 0)
            {
                DateTime dt = System.DateTime.Now;
                string folderName = MEETINGID + "_" + dt.ToString("yyyy-MM-dd");
                if (folderName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    return false;
                }
                string folder = SAVE_IMAGE_URL.Trim() + "\\" + folderName;
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                for (int i = 0; i < BufferList.Count; i++)
                {
                    try
                    {
                        BufferList[i].Save(folder + "\\" + System.DateTime.Now.Ticks + ".jpeg", ImageFormat.Jpeg);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static Size meetingNumberSize;
        private void drawMeetingNumber(string meetingNumber)
        {
            meetingNumberSize = gb.MeasureString(meetingNumber, new Font("微软雅黑", 50f)).ToSize();
            Graphics.FromImage(buffer).DrawString(meetingNumber, new Font("微软雅黑", 50f), new SolidBrush(Color.Black), this.Width - meetingNumberSize.Width, 0);
        }

        private void cleanAllMeetingNumber(string meetingNumber)
        {
            Size size = gb.MeasureString(meetingNumber, new Font("微软雅黑", 50f)).ToSize();
            for (int i = 0; i < BufferList.Count; i++)
            {
                Graphics.FromImage(BufferList[i]).FillRectangle(new SolidBrush(Color.White), this.Width - size.Width, 0, size.Width, size.Height);
            }
        }

        private void drawAllMeetingNumber(string meetingNumber)
        {
            meetingNumberSize = gb.MeasureString(meetingNumber, new Font("微软雅黑", 50f)).ToSize();
            for (int i = 0; i < BufferList.Count; i++)
            {
                Graphics.FromImage(BufferList[i]).DrawString(meetingNumber, new Font("微软雅黑", 50f), new SolidBrush(Color.Black), this.Width - meetingNumberSize.Width, 0);
            }
        }

    }
}
