/*
 * Unit tests of PaintPoint's mapping from frame units to the 1024x768 screen, and of its hit tests
 * for buttons placed on the frame. Everything goes through static state: PositonAngle, buttonType,
 * ButtonSwitch and the DeviceEntity sizes, which the constructor resets before every test. Each
 * test calls AdaptCanvas after changing the angle or size and before ToPixel.
 */
using System.Drawing;
using Paint;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Paint.Tests
{
    // The run script gives these tests a 1024x768 screen. The frame is 2000 x 1000 units
    // (XLength 2000, YLength 1000, LEDWidth 1000) unless a test says otherwise.
    public class PaintPointTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so this undoes what earlier tests changed.
        /// </summary>
        public PaintPointTests()
        {
            DeviceEntity.XLength = 2000;
            DeviceEntity.YLength = 1000;
            DeviceEntity.LEDWidth = 1000;
            PaintPoint.PositonAngle = 0;
            PaintPoint.buttonType = 0;
            PaintPoint.ButtonSwitch = true;
        }

        /// <summary>
        /// A touch at frame position (x, y) sized w x h; the device size is each side times
        /// LEDWidth/1000, which is 2000 x 1000 with the defaults.
        /// </summary>
        static PaintPoint.PointInfo Touch(float x, float y, float w = 10, float h = 10)
        {
            PaintPoint.PointInfo p = new PaintPoint.PointInfo();
            p.Point = new PointF(x, y);
            p.Size = new SizeF(w, h);
            p.DeviceWidth = DeviceEntity.XLength * (float)DeviceEntity.LEDWidth / 1000;
            p.DeviceHeight = DeviceEntity.YLength * (float)DeviceEntity.LEDWidth / 1000;
            p.Position = PaintPoint.PositonAngle;
            return p;
        }

        /// <summary>
        /// The expected pixel is where frame point (0, 0) lands: (0, 128) at angle 0, (320, 768) at
        /// angle 1, (704, 0) with 704 = 320 + 384 at angle 2, and (1024, 640) with 640 = 128 + 512
        /// at angle 3.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 128)]
        [InlineData(1, 320, 768)]
        [InlineData(2, 704, 0)]
        [InlineData(3, 1024, 640)]
        public void ToPixel_turns_the_frame_origin_for_each_angle(int angle, float x, float y)
        {
            PaintPoint.PositonAngle = angle;
            PaintPoint.AdaptCanvas();
            PointF p = PaintPoint.ToPixel(Touch(0, 0)).Point;
            Assert.Equal(x, p.X, 2);
            Assert.Equal(y, p.Y, 2);
        }

        [Fact]
        public void ToPixel_letterboxes_a_narrow_frame_left_and_right_and_a_wide_one_top_and_bottom()
        {
            // 2000 x 1000 is 2:1, so the full width 1024 gives a height of 512 and bars of (768 -
            // 512) / 2 = 128 above and below.
            RectangleF wide = PaintPoint.AdaptCanvas();
            Assert.Equal(new RectangleF(0, 128, 1024, 512), wide);
            // Frame centre (1000, 500) maps to y 128 + 512 / 2 = 384; the 100-unit size scales by
            // 1024 / 2000 to 51.2.
            PaintPoint.PointInfo centre = PaintPoint.ToPixel(Touch(1000, 500, 100, 100));
            Assert.Equal(new PointF(512, 384), centre.Point);
            Assert.Equal(51.2f, centre.Size.Width, 3);
            Assert.Equal(0, centre.Unit);

            DeviceEntity.XLength = 1000;
            // A square frame takes the full height 768 and leaves bars of (1024 - 768) / 2 = 128
            // on either side.
            RectangleF square = PaintPoint.AdaptCanvas();
            Assert.Equal(new RectangleF(128, 0, 768, 768), square);
            Assert.Equal(new PointF(512, 384), PaintPoint.ToPixel(Touch(500, 500)).Point);
        }

        [Fact]
        public void AdaptCanvas_swaps_the_sides_for_angles_1_and_2_and_uses_the_screen_without_a_frame()
        {
            PaintPoint.PositonAngle = 2;
            // At angle 2 the frame counts as 1000 wide and 2000 tall, so a height of 768 gives a
            // width of 384 and an x offset of (1024 - 384) / 2 = 320.
            Assert.Equal(new RectangleF(320, 0, 384, 768), PaintPoint.AdaptCanvas());

            // With a zero frame size the canvas is the whole screen.
            DeviceEntity.XLength = 0;
            DeviceEntity.YLength = 0;
            PaintPoint.PositonAngle = 0;
            Assert.Equal(new RectangleF(0, 0, 1024, 768), PaintPoint.AdaptCanvas());
        }

        [Fact]
        public void ButtonCheck_rectangle_needs_the_whole_touch_inside_and_mirrors_for_angles_2_and_3()
        {
            PaintPoint.BUTTONINFO button = new PaintPoint.BUTTONINFO();
            button.buttonPoint = new PointF(100, 100);
            button.buttonSize = new SizeF(50, 50);
            // Accepted at 110 with size 10; rejected for the 20-unit touch at 135 and for the
            // touch starting on the button's left edge at 100.
            Assert.True(PaintPoint.ButtonCheck(Touch(110, 110), button));
            Assert.False(PaintPoint.ButtonCheck(Touch(135, 110, 20, 20), button));
            Assert.False(PaintPoint.ButtonCheck(Touch(100, 110), button));

            // Angle 3 mirrors both axes (1890 = 2000 - 110, 890 = 1000 - 110), and the unmirrored
            // point no longer hits.
            PaintPoint.PositonAngle = 3;
            Assert.True(PaintPoint.ButtonCheck(Touch(1890, 890), button));
            Assert.False(PaintPoint.ButtonCheck(Touch(110, 110), button));
        }

        [Fact]
        public void ButtonCheck_round_mirrors_the_centre_by_angle_and_needs_the_touch_within_the_radius()
        {
            // Type 1 is the round button; at angle 0 its centre (100, 50) is mirrored to (1900,
            // 950).
            PaintPoint.buttonType = 1;
            PaintPoint.BUTTONINFO button = new PaintPoint.BUTTONINFO();
            button.radiusPoint = new PointF(100, 50);
            // (1905, 955) is about 7.1 units from (1900, 950) and hits; (1917, 950) is 17 away and
            // misses.
            Assert.True(PaintPoint.ButtonCheck(Touch(1905, 955), button));
            Assert.False(PaintPoint.ButtonCheck(Touch(1917, 950), button));

            // The centre lands at (50, 900) for angle 1 and (1950, 100) for angle 2, and stays at
            // (100, 50) for angle 3.
            PaintPoint.PositonAngle = 1;
            Assert.True(PaintPoint.ButtonCheck(Touch(50, 900), button));
            PaintPoint.PositonAngle = 2;
            Assert.True(PaintPoint.ButtonCheck(Touch(1950, 100), button));
            PaintPoint.PositonAngle = 3;
            Assert.True(PaintPoint.ButtonCheck(Touch(100, 50), button));

            // Type 2 is neither shape, so even the exact centre misses.
            PaintPoint.buttonType = 2;
            Assert.False(PaintPoint.ButtonCheck(Touch(100, 50), button));
        }

        [Fact]
        public void ButtonType_takes_the_first_button_in_order_and_none_when_switched_off()
        {
            // Positions pack x in the low 16 bits and y in the high 16 bits, so 100 | (100 << 16)
            // is (100, 100).
            PaintPoint.InitialButtonSize(50, 50);
            PaintPoint.InitialButtonPosition(ref PaintPoint.ClearContentButton, 100 | (100 << 16));
            PaintPoint.InitialButtonPosition(ref PaintPoint.SaveUipaintButton, 100 | (100 << 16));
            PaintPoint.InitialButtonPosition(ref PaintPoint.FunctionButton, 300 | (100 << 16));
            PaintPoint.PointInfo touch = Touch(110, 110);
            // Clear and save sit on the same spot; clear is checked first, and its id is also
            // written into the touch.
            Assert.Equal(PaintPoint.CLEARCONTENTBUTTON, PaintPoint.ButtonType(ref touch));
            Assert.Equal(PaintPoint.CLEARCONTENTBUTTON, touch.buttonId);

            // Moving clear to (0, 0) lets the same touch fall through to save.
            PaintPoint.InitialButtonPosition(ref PaintPoint.ClearContentButton, 0);
            Assert.Equal(PaintPoint.SAVEUIPAINTBUTTON, PaintPoint.ButtonType(ref touch));
            touch = Touch(310, 110);
            Assert.Equal(PaintPoint.FUNCTIONBUTTON, PaintPoint.ButtonType(ref touch));
            touch = Touch(700, 700);
            Assert.Equal(-1, PaintPoint.ButtonType(ref touch));

            // With the switch off, not even the function button is found.
            PaintPoint.ButtonSwitch = false;
            touch = Touch(310, 110);
            Assert.Equal(-1, PaintPoint.ButtonType(ref touch));
        }
    }
}
