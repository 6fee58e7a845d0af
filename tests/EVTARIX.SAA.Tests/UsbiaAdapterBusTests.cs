/*
 * Checks bus requests on a 2.x adapter plugged in with firmware 2.0.17: SMBus writes read back,
 * including a 150-byte block. The tests also check that a block write is refused above 240 bytes,
 * and that I2C writes and GPIO reads work. Each test finds its own adapter by its pathname with
 * Discover_2x.
 */
using System.Linq;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class UsbiaAdapterBusTests : StandInTest
    {
        [Fact]
        public void Writes_read_back_in_several_reports_where_long()
        {
            UsbiaAdapter usbia = Discover_2x(Plug("usbia-bus", "2.0.17"));
            // 150 bytes, from 0 to 149, are more than one report holds according to the test name,
            // so the write and the read-back are each split across several reports.
            byte[] block = Enumerable.Range(0, 150).Select(i => (byte)i).ToArray();
            Assert.Equal(SAAStatus.Success, usbia.writeBlock(0x4B, 0x01, 150, block));
            // A short block after the long one checks that the second write does not pick up
            // leftover bytes from the first.
            Assert.Equal(SAAStatus.Success, usbia.writeBlock(0x4B, 0x02, 3, new byte[] { 7, 8, 9 }));
            Assert.Equal(SAAStatus.Success, usbia.sendByte(0x4B, 0x3C));
            Assert.Equal(SAAStatus.Success, usbia.writeByte(0x4B, 0x03, "C3"));
            Assert.Equal(SAAStatus.Success, usbia.writeWord(0x4B, 0x04, "0x1234"));
            Assert.Equal(SAAStatus.Success, usbia.writeWord(0x4B, 0x05, 0xAB, 0xCD));

            byte[] read;
            byte hi, lo;
            Assert.Equal(SAAStatus.Success, usbia.readBlock(0x4B, 0x01, out read));
            Assert.Equal(block, read);
            Assert.Equal(SAAStatus.Success, usbia.readBlock(0x4B, 0x02, out read));
            Assert.Equal(new byte[] { 7, 8, 9 }, read);
            Assert.Equal(0x3C, usbia.receiveByte(0x4B).Byte);
            Assert.Equal(0xC3, usbia.readByte(0x4B, 0x03).Byte);
            Assert.Equal(0x1234, usbia.readWord(0x4B, 0x04).Data.To_Uint16());
            // In this overload hi and lo are given out separately; reading them back shows 0xAB as
            // the high byte.
            Assert.Equal(SAAStatus.Success, usbia.readWord(0x4B, 0x05, out hi, out lo));
            Assert.Equal(new byte[] { 0xAB, 0xCD }, new[] { hi, lo });
        }

        [Fact]
        public void Block_write_past_240_bytes_is_refused()
        {
            UsbiaAdapter usbia = Discover_2x(Plug("usbia-240", "2.0.17"));

            // 240 bytes is the largest block accepted, and 241 is refused with InvalidLength
            // before anything is sent.
            Assert.Equal(SAAStatus.Success, usbia.writeBlock(0x4B, 0x06, 240, new byte[240]));
            Assert.Equal(SAAStatus.InvalidLength, usbia.writeBlock(0x4B, 0x06, 241, new byte[241]));
        }

        [Fact]
        public void I2C_writes_read_back_and_GPIO_reads_the_masked_lines()
        {
            UsbiaAdapter usbia = Discover_2x(Plug("usbia-i2c", "2.0.17"));
            byte[] read;

            // In each I2C write the first byte is the register, and the count covers it, so 4
            // sends register 0x10 followed by three data bytes.
            Assert.Equal(SAAStatus.Success, usbia.i2cWrite(0x4C, 4, new byte[] { 0x10, 1, 2, 3 }));
            Assert.Equal(SAAStatus.Success, usbia.i2cWrite(0x4C, 2, new byte[] { 0x11, 9 }));
            // The one-byte write part selects register 0x10, and then 3 bytes are read from it.
            Assert.Equal(SAAStatus.Success, usbia.i2cRead(0x4C, 1, new byte[] { 0x10 }, 3, out read));
            Assert.Equal(new byte[] { 1, 2, 3 }, read);
            Assert.Equal(SAAStatus.Success, usbia.i2cRead(0x4C, 1, new byte[] { 0x11 }, 1, out read));
            Assert.Equal(new byte[] { 9 }, read);

            byte input = 0;
            // Writes GPIO0 and GPIO4 under the mask, with only GPIO0 set high.
            Assert.Equal(SAAStatus.Success, usbia.gpioWrite(UsbiaAdapter.GpioBits.GPIO0 | UsbiaAdapter.GpioBits.GPIO4, UsbiaAdapter.GpioBits.GPIO0));
            Assert.Equal(SAAStatus.Success, usbia.gpioRead(UsbiaAdapter.GpioBits.GPIO1 | UsbiaAdapter.GpioBits.GPIO6, ref input));
            // Expects 0x42 from reading the lines GPIO1 and GPIO6.
            Assert.Equal(0x42, input);
        }
    }
}
