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

            WordEncodedResult first = saa.processCall(0x40, 0x01, 0x12, 0x34), second = saa.processCall(0x40, 0x02, 0xA0, 0x0B);

            Assert.True(first.Success);
            Assert.Equal(0x12, first.Data.Hi_Byte);
            Assert.Equal(0x34, first.Data.Lo_Byte);
            Assert.Equal(0xA00B, second.Data.To_Uint16());
            Assert.Equal(new byte[] { 0x12, 0x34 }, saa.readWord(0x40, 0x01).Bytes);
        }

        [Fact]
        public void blockWriteBlockReadProcessCall_result_carries_the_status()
        {
            SMBusAdapter saa = Discover_1x();

            BlockEncodedResult good = saa.blockWriteBlockReadProcessCall(0x41, 0x05, new byte[] { 1, 2, 3 });
            BlockEncodedResult reserved = saa.blockWriteBlockReadProcessCall(0x78, 0x05, new byte[] { 1, 2, 3 });

            Assert.Equal(new byte[] { 1, 2, 3 }, good.Bytes);
            Assert.Equal(SAAStatus.InvalidResponse, reserved.SAA_Status);
            Assert.Null(reserved.Bytes);
        }

        [Fact]
        public void i2cWrite_refuses_more_data_than_the_report_carries()
        {
            SMBusAdapter saa = Discover_1x();

            Assert.Equal(SAAStatus.Success, saa.i2cWrite(0x42, 0x07, new byte[60]));
            Assert.Equal(SAAStatus.InvalidLength, saa.i2cWrite(0x42, 0x07, new byte[61]));
        }
    }
}
