using System.Linq;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class SMBusAdapterReadWriteTests : StandInTest
    {
        [Fact]
        public void block96_read_reads_the_command_code_given()
        {
            SMBusAdapter saa = Discover_1x();
            byte[] block = Enumerable.Range(0, 194).Select(i => (byte)i).ToArray();
            Assert.Equal(SAAStatus.Success, saa.writeBlock(0x43, 0x30, block));
            Assert.Equal(SAAStatus.Success, saa.writeBlock(0x43, 0x02, Enumerable.Repeat((byte)0xEE, 194).ToArray()));

            BlockEncodedResult read = saa.readBlock(0x43, 0x30, true);

            Assert.True(read.Success);
            Assert.Equal(block.Take(96), read.Bytes);
        }
    }
}
