/*
 * Checks process calls, block process calls, group commands and raw I2C transfers on a discovered
 * adapter. Each test confirms that written data comes back when read. Over-long I2C writes are
 * refused with InvalidLength.
 */
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class SMBusAdapterProcessCallI2CTests : StandInTest
    {
        [Fact]
        public void processCall_result_keeps_the_high_byte_first()
        {
            SMBusAdapter saa = Discover_1x();

            // The two value arguments are the high and then the low byte, and the result echoes
            // them: 0xA0, 0x0B gives 0xA00B.
            WordEncodedResult first = saa.processCall(0x40, 0x01, 0x12, 0x34), second = saa.processCall(0x40, 0x02, 0xA0, 0x0B);

            Assert.True(first.Success);
            Assert.Equal(0x12, first.Data.Hi_Byte);
            Assert.Equal(0x34, first.Data.Lo_Byte);
            Assert.Equal(0xA00B, second.Data.To_Uint16());
            // A plain readWord afterwards returns the word the process call carried.
            Assert.Equal(new byte[] { 0x12, 0x34 }, saa.readWord(0x40, 0x01).Bytes);
        }

        [Fact]
        public void blockWriteBlockReadProcessCall_result_carries_the_status()
        {
            SMBusAdapter saa = Discover_1x();

            BlockEncodedResult good = saa.blockWriteBlockReadProcessCall(0x41, 0x05, new byte[] { 1, 2, 3 });
            // Address 0x78 answers with InvalidResponse, and the result then has null Bytes.
            BlockEncodedResult reserved = saa.blockWriteBlockReadProcessCall(0x78, 0x05, new byte[] { 1, 2, 3 });
            byte[] read;

            Assert.Equal(new byte[] { 1, 2, 3 }, good.Bytes);
            // This overload takes an explicit count and returns the reply through an out array
            // plus a status.
            Assert.Equal(SAAStatus.Success, saa.blockWriteBlockReadProcessCall(0x41, 0x06, 2, new byte[] { 7, 8 }, out read));
            Assert.Equal(new byte[] { 7, 8 }, read);
            Assert.Equal(SAAStatus.InvalidResponse, reserved.SAA_Status);
            Assert.Null(reserved.Bytes);
        }

        [Fact]
        public void groupCommand_writes_to_each_target()
        {
            SMBusAdapter saa = Discover_1x();
            // The buffer holds the request ID, then for each target the address shifted left one
            // bit, the command, a count and the data with its low byte first, followed by a
            // trailing 0. So 0x34, 0x12 reads back as 0x1234.
            byte[] buf = { (byte)SMBusAdapter.SAARequestID.GroupCommand, 0x46 * 2, 0x20, 2, 0x34, 0x12, 0x47 * 2, 0x20, 1, 0x77, 0 };

            Assert.Equal(SAAStatus.Success, saa.groupCommand(buf));

            Assert.Equal(0x1234, saa.readWord(0x46, 0x20).Data.To_Uint16());
            Assert.Equal(0x77, saa.readByte(0x47, 0x20).Byte);
        }

        [Fact]
        public void I2C_writes_read_back()
        {
            SMBusAdapter saa = Discover_1x();
            byte[] read;

            Assert.Equal(SAAStatus.Success, saa.i2cWrite(0x48, 0x10, 1, 2, 3));
            Assert.Equal(SAAStatus.Success, saa.i2cRead(0x48, 0x10, 3, out read));
            Assert.Equal(new byte[] { 1, 2, 3 }, read);
            // Asking for 2 of the 3 bytes returns only the first two.
            Assert.Equal(new byte[] { 1, 2 }, saa.i2cRead(0x48, 0x10, 2).Bytes);

            // Generic writes take the raw frame: 0x90 is address 0x48 shifted left with the write
            // bit clear, followed by register 0x11 and the data.
            Assert.Equal(SAAStatus.Success, saa.i2cWriteGeneric(new byte[] { 0x90, 0x11, 9, 8 }));
            // The read sends the two write bytes, then 0x91 (0x48 with the read bit set), and
            // reads 2 bytes.
            Assert.Equal(new byte[] { 9, 8 }, saa.i2cReadGeneric(2, new byte[] { 0x90, 0x11 }, 0x91, 2).Bytes);
            Assert.Equal(SAAStatus.Success, saa.i2cWriteGeneric("90 12 07"));
            // The string form writes 7 to register 0x12, and the read without a restart then
            // returns that 7.
            Assert.Equal(new byte[] { 7 }, saa.i2cReadGenericNoRestart(0x91, 1).Bytes);
        }

        [Fact]
        public void i2cWrite_refuses_more_data_than_the_report_carries()
        {
            SMBusAdapter saa = Discover_1x();

            Assert.Equal(SAAStatus.Success, saa.i2cWrite(0x42, 0x07, new byte[60]));
            // 60 data bytes are accepted and 61 are refused.
            Assert.Equal(SAAStatus.InvalidLength, saa.i2cWrite(0x42, 0x07, new byte[61]));
        }
    }
}
