/*
 * Takes touch, mouse and button input and draws it onto the whiteboard bitmaps. DecodeTouch turns
 * Windows touch messages into Contact entries kept by touch ID, and UpdateCanvas then redraws
 * them; mouse drags draw straight onto the gb and go surfaces while no touch is active. showPaint
 * and hidePaint switch the form on and off and tell the INTR_POT window about each change with a
 * posted message. The remaining methods save the canvases as image files and write the meeting
 * number into the top-right corner of each page.
 */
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

        /// <summary>
        /// Set to 0 by showPaint and to 1 by hidePaint.
        /// </summary>
        private static int UIPAINTSTATUS = 0;
        /// <summary>
        /// Counts calls to showPaint; saveAllImage writes files only once this is above zero.
        /// </summary>
        private static int SHOWED = 0;
        private const int WM_COPYDATA = 74;

        private const int WM_UIPAINTPOSITION = WM_USER + 610;
        private const int WM_UIPAINTERASERTHRESHOLD = WM_USER + 611;
        private const int WM_UIPAINTSWITCH = WM_USER + 612;
        private const int WM_UIPAINT_ISHIDING = WM_USER + 613;
        private const int WM_UIPAINT_ISSHOWING = WM_USER + 614;
        private const int WM_UIPAINT_MEETINGID = WM_USER + 615;
        /// <summary>
        /// Uses the WM_COPYDATA number, so the save-folder message is told apart from the other
        /// WM_COPYDATA traffic by its number alone.
        /// </summary>
        private const int WM_UIPAINT_SAVE_FOLDER = WM_COPYDATA;
        private const int WM_UIPAINT_SAVE_ALL = WM_USER + 617;
        private const int WM_UIPAINT_SAVE_END = WM_USER + 618;

        /// <summary>
        /// Both are set only on a touch-down, so showPaint can drop a contact that is still held
        /// down when the form is shown again.
        /// </summary>
        private Contact lastContact;
        private TOUCHINPUT lastTOUCHINPUT;

        // mouse
        private bool mouse = false;
        private Point lastmouse;
        /// <summary>
        /// Time of the latest right-button press.
        /// </summary>
        private DateTime right = DateTime.Now;
        #endregion

        #region "--------------方法"

        /// <summary>
        /// The low 16 bits of WParam give the number of points packed into this message. Returns
        /// false if the touch data can't be read, and otherwise true when at least one point was
        /// handled.
        /// </summary>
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
                    // TOUCHINPUT coordinates are in hundredths of a pixel, so x = 12345 becomes
                    // 123.45.
                    contact = new Contact(input.x / 100F, input.y / 100F);
                }
                else
                {
                    contact = new Contact(input.x / 100F, input.y / 100F, input.cxContact / 100F, input.cyContact / 100F);
                }
                Contact ct = contact;
                // A known ID keeps its stored Contact object, which is renewed with the new data,
                // so every point of one finger updates the same instance.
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
                        // The contact's GenerateOldRectangle result is queued in removed before
                        // the ID is dropped, so UpdateCanvas gets the lifted contact's area
                        // through removed.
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

            // Redraws once for the whole batch, after every point has been applied.
            UpdateCanvas();

            CloseTouchInputHandle(m.LParam);
            return (any);
        }

        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            // The mouse is ignored while any finger is down, so the touch-generated mouse messages
            // add no strokes of their own.
            if (contacts.Count > 0)
            {
                return;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // The first move with the button held starts the stroke at the current point
                // rather than from an old position.
                if (!mouse)
                {
                    mouse = true;
                    lastmouse = e.Location;
                }

                gb.DrawLine(ColoredPen, lastmouse, e.Location);
                go.DrawLine(ColoredPen, lastmouse, e.Location);

                // Only the changed area is copied to the screen: the union of 4×4 boxes around
                // both ends. From (10,10) to (20,15) that gives x=8, y=8, width 14, height 9.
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

        private void pictureBoxF1_Click(object sender, EventArgs e)
        {
            // Saves origin as a GIF in the working directory, named by the current second.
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
            // Saves the current drawing first, then clears both surfaces to white and copies the
            // whole buffer to the screen.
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

        private void showPaint()
        {

            UIPAINTSTATUS = 0;
            SHOWED++;
            // Removes a contact still held down before the form was hidden, so it is redrawn as
            // lifted and not left on the canvas.
            if (lastContact != null && (lastTOUCHINPUT.dwFlags & TOUCHEVENTF_DOWN) != 0)
            {
                removed.Add(lastContact.GenerateOldRectangle());
                contacts.Remove(lastTOUCHINPUT.dwID);
            }
            UpdateCanvas();
            // Clears every contact still tracked after the redraw, so the next touch starts from
            // an empty set.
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
            // When the form has never been shown, nothing is written and true is returned.
            if (SHOWED > 0)
            {
                DateTime dt = System.DateTime.Now;
                string folderName = MEETINGID + "_" + dt.ToString("yyyy-MM-dd");
                // The name is MEETINGID plus the date; if the meeting id has characters that a
                // file name can't hold, nothing is saved.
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
                        // The names use current ticks plus the index, which keeps the files of one
                        // pass distinct. A failed save returns false at once, and the pages saved
                        // before it stay on disk.
                        BufferList[i].Save(folder + "\\" + (System.DateTime.Now.Ticks + i) + ".jpeg", ImageFormat.Jpeg);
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
            // Puts the text in the top-right corner: x is the form width minus the measured text
            // width, and y is 0.
            meetingNumberSize = gb.MeasureString(meetingNumber, new Font("微软雅黑", 50f)).ToSize();
            Graphics.FromImage(buffer).DrawString(meetingNumber, new Font("微软雅黑", 50f), new SolidBrush(Color.Black), this.Width - meetingNumberSize.Width, 0);
        }

        private void cleanAllMeetingNumber(string meetingNumber)
        {
            // Measures the string it is given, so it must receive the number that was drawn for
            // the white box to cover it exactly.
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

        #endregion
    }
}
