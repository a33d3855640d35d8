using System.Drawing;
using System.Threading;
using Xunit;

namespace Paint.Tests
{
    /// <summary>
    /// The touch frame found, read and drawn, Paint started by the core's stand-in with the frame's
    /// stand-in running. The frame is 120 x 68 LEDs of 5.788 units, raw units a tenth of an LED
    /// (E10), on a 1024x768 screen: raw x maps to x * 0.8533 pixels, raw y to
    /// 418 - (y - 300) * 0.8533, once the core's angle message has fitted the canvas to the frame.
    /// </summary>
    public class FrameTests
    {
        [Fact]
        public void Frame_is_found_queried_and_reported_to_the_core_and_found_again_after_a_restart()
        {
            FrameSession frame = new FrameSession("UI01");
            using (PaintSession paint = new PaintSession(false))
            {
                paint.Expect("806 1");
                paint.Expect("803 55");
                paint.Expect("804 " + (120 | 68 << 16));
                paint.Expect("806 2");
                paint.Expect("807 0");
                Assert.True(frame.Received("FF CB 00"));
                Assert.True(frame.Received("FF E8 00"));
                Thread.Sleep(1000);
                Assert.Equal(1, frame.Count("FF E8 00"));

                frame.Dispose();
                using (frame = new FrameSession("BR02", "IB_D86_L190,107_P10_V1.0_E10"))
                {
                    paint.Send("devicechange 0x8000");
                    paint.Expect("806 3");
                    paint.Expect("803 86");
                    Assert.True(frame.Received("FF FE 00"));
                    Assert.False(frame.Received("FF E8 00", 1500));

                    paint.Send("close");
                    Assert.True(frame.Received("FF DF 01"));
                }
            }
        }

        [Fact]
        public void Stroke_is_drawn_where_PaintPoint_puts_it_in_the_pen_colour()
        {
            using (FrameSession frame = new FrameSession())
            using (PaintSession paint = new PaintSession())
            {
                paint.Expect("807 0");
                paint.Send("angle 0");
                frame.Stroke(200, 800, 300);
                PaintSession.Key("F6");
                frame.Stroke(200, 800, 500);
                using (Bitmap screen = PaintSession.Screen())
                {
                    Assert.True(PaintSession.DarkAlong(screen, 200, 418, 650, 418, c => c.R < 100 && c.B < 100) > 18);
                    Assert.True(PaintSession.DarkAlong(screen, 200, 247, 650, 247, c => c.R > 200 && c.G < 100) > 18);
                    Assert.Equal(0, PaintSession.DarkAlong(screen, 200, 380, 650, 380));
                    Assert.Equal(0, PaintSession.DarkAlong(screen, 720, 418, 900, 418));
                }
            }
        }

        [Fact]
        public void Wide_contact_erases_unless_the_eraser_threshold_is_raised()
        {
            using (FrameSession frame = new FrameSession())
            using (PaintSession paint = new PaintSession())
            {
                paint.Expect("807 0");
                paint.Send("angle 0");
                frame.Stroke(200, 800, 300);
                frame.Stroke(400, 600, 300, 30, 2);
                using (Bitmap screen = PaintSession.Screen())
                {
                    Assert.True(PaintSession.DarkAlong(screen, 200, 418, 320, 418) > 15);
                    Assert.Equal(0, PaintSession.DarkAlong(screen, 370, 418, 480, 418));
                }
                frame.Stroke(200, 800, 100);
                frame.Stroke(250, 900, 100, 75, 4, 150);
                using (Bitmap screen = PaintSession.Screen())
                    Assert.Equal(0, PaintSession.DarkAlong(screen, 300, 589, 520, 589));
                paint.Send("eraser 40");
                frame.Stroke(400, 600, 500, 30, 3);
                using (Bitmap screen = PaintSession.Screen())
                    Assert.True(PaintSession.DarkAlong(screen, 370, 247, 480, 247) > 15);
            }
        }

        [Fact]
        public void Touch_on_a_rectangle_or_round_button_runs_it()
        {
            using (FrameSession frame = new FrameSession())
            using (PaintSession paint = new PaintSession())
            {
                paint.Expect("807 0");
                paint.Send("angle 0");
                paint.Send("buttonsize " + (100 | 100 << 16));
                paint.Send("btnclear " + (50 | 50 << 16));
                paint.Send("btnnext " + (300 | 50 << 16));
                frame.Stroke(200, 800, 300);
                frame.Touch(173, 507);
                paint.Expect("821 0");
                using (Bitmap screen = PaintSession.Screen())
                    Assert.Equal(0, PaintSession.DarkAlong(screen, 200, 418, 650, 418));
                frame.Touch(173 + 432, 507);
                paint.Expect("825 0");

                paint.Send("buttontype 1");
                frame.Touch(1056, 46);
                paint.Expect("821 0");
            }
        }

        [Fact]
        public void Angle_change_clears_the_page_and_turns_the_strokes()
        {
            using (FrameSession frame = new FrameSession())
            using (PaintSession paint = new PaintSession())
            {
                paint.Expect("807 0");
                paint.Send("angle 0");
                frame.Stroke(200, 800, 300);
                paint.Send("angle 1");
                paint.Expect("821 0");
                frame.Stroke(200, 800, 300);
                using (Bitmap screen = PaintSession.Screen())
                {
                    Assert.Equal(0, PaintSession.DarkAlong(screen, 200, 418, 500, 418));
                    Assert.True(PaintSession.DarkAlong(screen, 538, 280, 538, 620) > 18);
                }
            }
        }
    }
}
