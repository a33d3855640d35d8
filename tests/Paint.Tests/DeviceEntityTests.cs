using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Paint.Tests
{
    /// <summary>
    /// The description string's rules, read by DeviceManager and DeviceEntity in this process from
    /// the frame's stand-in, as Paint reads them.
    /// </summary>
    public class DeviceEntityTests
    {
        static DeviceEntity Parse(string description, Action<DeviceEntity> check, bool available = true)
        {
            using (FrameSession frame = new FrameSession("BR01", description))
            {
                try
                {
                    DeviceManager.Refresh();
                    DeviceEntity device = DeviceManager.GetAllDevices()[0];
                    for (int i = 0; i < 50 && !device.Available; i++)
                        Thread.Sleep(100);
                    Assert.True(device.Valid);
                    Assert.True(frame.Received("FF FE 00"));
                    Assert.Equal(available, device.Available);
                    check(device);
                    return device;
                }
                finally
                {
                    DeviceManager.Dispose();
                }
            }
        }

        [Fact]
        public void Every_field_is_read_from_a_description_in_several_chunks()
        {
            Parse("IQ_D65_L150,90_P20_Sx1,2,y3,4_X10,20_Y30_V1.2_E4_ATBDT5000,TMabc_Kpadding_Kchunks", d =>
            {
                Assert.Equal("IQ", d.DeviceType);
                Assert.Equal(65, DeviceEntity.BoardSize);
                Assert.Equal(150, DeviceEntity.XLength);
                Assert.Equal(90, DeviceEntity.YLength);
                Assert.Equal(20, d.PointMaxAmount);
                Assert.Equal(new List<int> { 1, 2 }, d.XScat);
                Assert.Equal(new List<int> { 3, 4 }, d.YScat);
                Assert.Equal(new List<int> { 64, 56, 20, 10 }, d.XCount);
                Assert.Equal(new List<int> { 60, 30 }, d.YCount);
                Assert.Equal("1.2", d.Version);
                Assert.Equal(4, d.Scale);
                Assert.Equal(5000, DeviceEntity.LEDWidth);
                Assert.Equal("abc", d.LEDType);
            });
        }

        [Fact]
        public void Unprefixed_S_values_go_to_both_axes_and_a_bad_TBDT_keeps_5788()
        {
            Parse("IB_L130,64_S5,x6,7_ATBDTx", d =>
            {
                Assert.Equal("IB", d.DeviceType);
                Assert.Equal(new List<int> { 5, 6, 7 }, d.XScat);
                Assert.Equal(new List<int> { 5 }, d.YScat);
                Assert.Equal(new List<int> { 64, 64, 2 }, d.XCount);
                Assert.Equal(new List<int> { 64 }, d.YCount);
                Assert.Equal(5788, DeviceEntity.LEDWidth);
                Assert.Equal(1, d.Scale);
            });
        }

        [Fact]
        public void Remove_disposes_the_frame_and_Refresh_opens_it_again()
        {
            Parse(FrameSession.Description, d =>
            {
                DeviceManager.Remove(d.DevicePath);
                Assert.False(d.Available);
                Assert.NotSame(d, DeviceManager.GetAllDevices()[0]);
            });
        }

        [Fact]
        public void A_description_that_is_neither_IB_nor_IQ_leaves_the_frame_unavailable()
        {
            Parse("XX_L10,10_V4.9.B", d =>
            {
                Assert.Equal(0, DeviceEntity.XLength);
                Assert.Equal("", d.DeviceString);
            }, false);
        }
    }
}
