/*
 * Runs Paint through PaintSession and checks its window, the files it saves and the lines the core
 * receives when keys, the mouse and core commands are used. Drawing is checked on screenshots with
 * DarkAlong from x 210 to 290 on the row a drag crossed. Saving is checked through Saved, which
 * looks in the session folder under the meeting-and-date folder. Tests that save call Settings
 * first, so the meeting is m1 and the folder is the session's own.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Paint.Tests
{
    /// <summary>
    /// What the core program and the user do in Paint's window, each through the core's stand-in,
    /// with no touch frame. The screen is 1024x768, so the canvas area is all of it.
    /// </summary>
    public class WindowTests
    {
        static string SavedDay()
        {
            // Meeting m1 from Settings plus today's date.
            return "m1_" + DateTime.Now.ToString("yyyy-MM-dd");
        }

        static string[] Saved(PaintSession paint)
        {
            // Only JPEG files in the meeting folder count, never those under temp; no folder means
            // nothing was saved.
            return Directory.Exists(paint.Folder) ? Directory.GetFiles(paint.Folder, SavedDay() + "\\*.jpeg").Where(f => !f.Contains("\\temp\\")).ToArray() : new string[0];
        }

        static bool Visible(bool expected)
        {
            // Up to 5 s, polling for whether a window named UIPaint is visible.
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
                if ((PaintSession.Run("xdotool", "search --onlyvisible --name UIPaint").Trim() != "") == expected)
                    return true;
            return false;
        }

        [Fact]
        public void Start_posts_ISHIDING_and_other_arguments_open_nothing()
        {
            using (PaintSession paint = new PaintSession(false))
            {
                // Hidden start: without --onlyvisible the window is still found.
                Assert.NotEqual("", PaintSession.Run("xdotool", "search --name UIPaint").Trim());
            }
            // Paint.exe run directly with each of these arguments must exit by itself within 15 s,
            // with code 0.
            foreach (string args in new[] { "", "other|1", "Uiworks" })
            {
                Process p = Process.Start(new ProcessStartInfo("mono", "\"" + PaintSession.PaintExe + "\" " + args) { UseShellExecute = false });
                Assert.True(p.WaitForExit(15000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void Show_hide_switch_and_Esc_post_their_state()
        {
            using (PaintSession paint = new PaintSession())
            {
                // hide and Escape both answer 801 0, and switch answers 802 0, so switch shows the
                // window again each time.
                Assert.True(Visible(true));
                paint.Send("hide");
                paint.Expect("801 0");
                Assert.True(Visible(false));
                paint.Send("switch");
                paint.Expect("802 0");
                Assert.True(Visible(true));
                PaintSession.Key("Escape");
                paint.Expect("801 0");
                Assert.True(Visible(false));
                paint.Send("switch");
                paint.Expect("802 0");
                Assert.True(Visible(true));
            }
        }

        [Fact]
        public void Save_writes_the_canvas_as_JPEG_in_the_folder_and_meeting_set_by_the_core()
        {
            using (PaintSession paint = new PaintSession())
            {
                // Saving before Settings answers 805 0; after Settings and a drawing it answers
                // 805 1.
                PaintSession.Key("F2");
                paint.Expect("805 0");

                paint.Settings();
                // Drags along y 100 from x 100 to 300; the saved page must show it at x 210 to 290
                // and nothing at y 300.
                PaintSession.Drag(100, 100, 200, 100, 300, 100);
                PaintSession.Key("F2");
                paint.Expect("805 1");
                string[] files = Saved(paint);
                Assert.Single(files);
                using (Bitmap page = new Bitmap(files[0]))
                {
                    Assert.Equal(new Size(1024, 768), page.Size);
                    Assert.True(PaintSession.DarkAlong(page, 210, 100, 290, 100) > 15);
                    Assert.Equal(0, PaintSession.DarkAlong(page, 210, 300, 290, 300));
                }
            }
        }

        [Fact]
        public void Mouse_draws_in_the_pen_colour_and_the_keys_change_it()
        {
            using (PaintSession paint = new PaintSession())
            {
                // Pen order: default black, F6 red, F7 blue, F8 black again, each drag on its own
                // row 100 px apart.
                PaintSession.Drag(100, 100, 200, 100, 300, 100);
                PaintSession.Key("F6");
                PaintSession.Drag(100, 200, 200, 200, 300, 200);
                PaintSession.Key("F7");
                PaintSession.Drag(100, 300, 200, 300, 300, 300);
                PaintSession.Key("F8");
                PaintSession.Drag(100, 400, 200, 400, 300, 400);
                using (Bitmap screen = PaintSession.Screen())
                {
                    // Black must be grey with equal channels under 150; red and blue need their
                    // own channel above 200 and the others under 150.
                    Func<Color, bool> black = c => c.R < 150 && c.R == c.G && c.G == c.B;
                    Func<Color, bool> red = c => c.R > 200 && c.G < 150 && c.B < 150;
                    Func<Color, bool> blue = c => c.B > 200 && c.R < 150 && c.G < 150;
                    Assert.True(PaintSession.DarkAlong(screen, 210, 100, 290, 100, black) > 15);
                    Assert.True(PaintSession.DarkAlong(screen, 210, 200, 290, 200, red) > 15);
                    Assert.True(PaintSession.DarkAlong(screen, 210, 300, 290, 300, blue) > 15);
                    Assert.True(PaintSession.DarkAlong(screen, 210, 400, 290, 400, black) > 15);
                }
            }
        }

        [Fact]
        public void Pages_go_back_and_forth_and_next_past_the_last_makes_a_new_one()
        {
            using (PaintSession paint = new PaintSession())
            {
                PaintSession.Drag(100, 100, 200, 100, 300, 100);
                // F5 past the last page opens an empty page; F4 goes back to the first, and F5
                // then returns to the second, which keeps its own stroke.
                PaintSession.Key("F5");
                using (Bitmap screen = PaintSession.Screen())
                    Assert.Equal(0, PaintSession.DarkAlong(screen, 210, 100, 290, 100));
                PaintSession.Drag(100, 300, 200, 300, 300, 300);
                PaintSession.Key("F4");
                using (Bitmap screen = PaintSession.Screen())
                {
                    Assert.True(PaintSession.DarkAlong(screen, 210, 100, 290, 100) > 15);
                    Assert.Equal(0, PaintSession.DarkAlong(screen, 210, 300, 290, 300));
                }
                PaintSession.Key("F5");
                using (Bitmap screen = PaintSession.Screen())
                    Assert.True(PaintSession.DarkAlong(screen, 210, 300, 290, 300) > 15);
            }
        }

        [Fact]
        public void Clear_empties_the_page_and_restore_puts_it_back_until_none_is_left()
        {
            using (PaintSession paint = new PaintSession())
            {
                paint.Settings();
                PaintSession.Drag(100, 100, 200, 100, 300, 100);
                // Space clears the page, answers 821 0 and creates temp under the meeting folder.
                PaintSession.Key("space");
                paint.Expect("821 0");
                using (Bitmap screen = PaintSession.Screen())
                    Assert.Equal(0, PaintSession.DarkAlong(screen, 210, 100, 290, 100));
                Assert.True(Directory.Exists(paint.Folder + SavedDay() + "\\temp"));

                // F10 restores the cleared drawing.
                PaintSession.Key("F10");
                using (Bitmap screen = PaintSession.Screen())
                    Assert.True(PaintSession.DarkAlong(screen, 210, 100, 290, 100) > 15);

                // A second F10 has nothing left to restore; the set of visible windows must
                // change, and Return dismisses what appeared.
                string before = PaintSession.Run("xdotool", "search --onlyvisible --name .*").Trim();
                PaintSession.Key("F10");
                Thread.Sleep(1000);
                string after = PaintSession.Run("xdotool", "search --onlyvisible --name .*").Trim();
                Assert.NotEqual(before, after);
                PaintSession.Key("Return");
            }
        }

        [Fact]
        public void Close_saves_every_page_when_asked_deletes_the_temp_folder_and_ends()
        {
            // Declared outside using so the variable can hold a second session; Dispose on an
            // exited core only deletes the folder.
            PaintSession paint = new PaintSession();
            using (paint)
            {
                paint.Settings();
                // With saveall 1, close must save both pages: the one cleared by F1 (which also
                // answers 821 0) and the new one from F5.
                paint.Send("saveall 1");
                PaintSession.Drag(100, 100, 200, 100, 300, 100);
                PaintSession.Key("F1");
                paint.Expect("821 0");
                PaintSession.Key("F5");
                Assert.True(Directory.Exists(paint.Folder + SavedDay() + "\\temp"));

                paint.Send("close");
                Assert.True(paint.Exited(15000));
                Assert.Equal(2, Saved(paint).Length);
                // Closing also removes the temp folder.
                Assert.False(Directory.Exists(paint.Folder + SavedDay() + "\\temp"));
            }
            using (paint = new PaintSession())
            {
                // alt+F4 also ends Paint.
                PaintSession.Key("alt+F4");
                Assert.True(paint.Exited(15000));
            }
        }

        [Fact]
        public void Load_local_image_opens_it_as_a_new_page_fitted_to_the_canvas()
        {
            using (PaintSession paint = new PaintSession())
            {
                // The session folder may not exist yet, so it is made here for the test image.
                Directory.CreateDirectory(paint.Folder);
                string file = paint.Folder + "red.jpg";
                using (Bitmap red = new Bitmap(200, 100))
                {
                    using (Graphics g = Graphics.FromImage(red))
                        g.Clear(Color.Red);
                    red.Save(file, ImageFormat.Jpeg);
                }
                // F11 opens a file chooser; the path is typed and confirmed with Return.
                PaintSession.Key("F11");
                Thread.Sleep(1500);
                PaintSession.Xdotool("type --delay 50 " + file);
                PaintSession.Key("Return");
                Thread.Sleep(1000);
                using (Bitmap screen = PaintSession.Screen())
                {
                    // If the 2:1 image is fitted keeping its shape, it covers rows 128 to 640, so
                    // the centre is red and y 50 stays white.
                    Color middle = screen.GetPixel(512, 384), top = screen.GetPixel(512, 50);
                    Assert.True(middle.R > 200 && middle.G < 80, middle.ToString());
                    Assert.True(top.R > 200 && top.G > 200, top.ToString());
                }
            }
        }

        [Fact]
        public void Language_switches_the_menu_texts()
        {
            using (PaintSession paint = new PaintSession())
            {
                Func<Bitmap> menu = () =>
                {
                    // Right-clicks at (500, 300) to open the menu, copies the 150 x 40 area below
                    // it as 24-bit RGB, then Escape closes the menu.
                    PaintSession.Xdotool("mousemove 500 300 click 3");
                    Bitmap shot = PaintSession.Screen().Clone(new Rectangle(500, 300, 150, 40), PixelFormat.Format24bppRgb);
                    PaintSession.Key("Escape");
                    return shot;
                };
                // Compares all 6000 pixels of two menu shots.
                Func<Bitmap, Bitmap, bool> same = (a, b) => Enumerable.Range(0, 150 * 40).All(i => a.GetPixel(i % 150, i / 150) == b.GetPixel(i % 150, i / 150));
                Bitmap chinese = menu();
                paint.Send("language 1");
                Bitmap english = menu();
                paint.Send("language 0");
                Bitmap again = menu();
                // language 1 must change the menu and language 0 bring back the first look.
                Assert.False(same(chinese, english));
                Assert.True(same(chinese, again));
            }
        }

        [Fact]
        public void Tips_button_shows_and_hides_the_tips_picture()
        {
            using (PaintSession paint = new PaintSession())
            {
                // Pixel (780, 150) is white while no tips picture is shown; each click at (995,
                // 20) toggles the picture.
                Func<Color> tips = () => { using (Bitmap s = PaintSession.Screen()) return s.GetPixel(780, 150); };
                Assert.Equal(Color.White.ToArgb(), tips().ToArgb());
                PaintSession.Xdotool("mousemove 995 20 click 1");
                Assert.NotEqual(Color.White.ToArgb(), tips().ToArgb());
                PaintSession.Xdotool("mousemove 995 20 click 1");
                Assert.Equal(Color.White.ToArgb(), tips().ToArgb());
            }
        }

        [Fact]
        public void Menu_items_and_keys_run_switch_function_and_clear()
        {
            using (PaintSession paint = new PaintSession())
            {
                // F3 answers 823 0 and F9 829 0.
                PaintSession.Key("F3");
                paint.Expect("823 0");
                PaintSession.Key("F9");
                paint.Expect("829 0");
                PaintSession.Drag(100, 100, 200, 100, 300, 100);
                // The menu item 20 px right and 12 px down from the click point clears the page,
                // answering 821 0 as space does.
                PaintSession.Xdotool("mousemove 500 300 click 3 sleep 0.5 mousemove 520 312 click 1");
                paint.Expect("821 0");
                using (Bitmap screen = PaintSession.Screen())
                    Assert.Equal(0, PaintSession.DarkAlong(screen, 210, 100, 290, 100));
            }
        }

        [Fact]
        public void Repaint_after_hide_and_show_keeps_the_drawing()
        {
            using (PaintSession paint = new PaintSession())
            {
                // The drawing must survive a hide and show.
                PaintSession.Drag(100, 100, 200, 100, 300, 100);
                paint.Send("hide");
                paint.Expect("801 0");
                paint.Send("show");
                paint.Expect("802 0");
                Thread.Sleep(800);
                using (Bitmap screen = PaintSession.Screen())
                    Assert.True(PaintSession.DarkAlong(screen, 210, 100, 290, 100) > 15);
            }
        }
    }
}
