/*
 * Writes values through each SMBus write form. It reads them back through both the out-parameter
 * reads and the result-object reads, using hex strings as well as bytes. It then checks the
 * 96-byte chunked block path and the block lengths that are refused.
 */
using System.Linq;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class SMBusAdapterReadWriteTests : StandInTest
    {
        [Fact]
        public void Writes_read_back_in_both_result_forms()
        {
            SMBusAdapter saa = Discover_1x();
            byte[] block = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            // sendByte has no command code, and the byte it sends is what receiveByte returns
            // below.
            Assert.Equal(SAAStatus.Success, saa.sendByte(0x44, 0x9C));
            Assert.Equal(SAAStatus.Success, saa.writeByte(0x44, 0x01, 0x5A));
            // String overloads parse hex, with or without a 0x prefix or dashes.
            Assert.Equal(SAAStatus.Success, saa.writeByte(0x44, 0x02, "A5"));
            Assert.Equal(SAAStatus.Success, saa.writeWord(0x44, 0x03, 0x12, 0x34));
            Assert.Equal(SAAStatus.Success, saa.writeWord(0x44, 0x04, "0xBEEF"));
            Assert.Equal(SAAStatus.Success, saa.writeBlock(0x44, 0x05, block));
            Assert.Equal(SAAStatus.Success, saa.writeBlock(0x44, 0x06, "01-02-03"));
            // An empty block write succeeds and reads back as an empty array, not null.
            Assert.Equal(SAAStatus.Success, saa.writeBlock(0x44, 0x07, new byte[0]));

            byte received, read, hi, lo;
            byte[] read_block;
            Assert.Equal(SAAStatus.Success, saa.receiveByte(0x44, out received));
            Assert.Equal(0x9C, received);
            Assert.Equal(0x9C, saa.receiveByte(0x44).Byte);
            Assert.Equal(SAAStatus.Success, saa.readByte(0x44, 0x01, out read));
            Assert.Equal(0x5A, read);
            Assert.Equal(0xA5, saa.readByte(0x44, 0x02).Byte);
            Assert.Equal(SAAStatus.Success, saa.readWord(0x44, 0x03, out hi, out lo));
            Assert.Equal(new byte[] { 0x12, 0x34 }, new[] { hi, lo });
            Assert.Equal(0xBEEF, saa.readWord(0x44, 0x04).Data.To_Uint16());
            Assert.Equal(SAAStatus.Success, saa.readBlock(0x44, 0x05, out read_block));
            Assert.Equal(block, read_block);
            Assert.Equal(new byte[] { 1, 2, 3 }, saa.readBlock(0x44, 0x06).Bytes);
            Assert.Empty(saa.readBlock(0x44, 0x07).Bytes);
        }

        [Fact]
        public void Chunked_block_writes_read_back_through_the_96_byte_read()
        {
            SMBusAdapter saa = Discover_1x();
            // 194 bytes is more than the 96 that the chunked read returns, so the truncation shows
            // in the reads.
            byte[] block = Enumerable.Range(0, 194).Select(i => (byte)i).ToArray();
            byte[] other = Enumerable.Range(0, 194).Select(i => (byte)(255 - i)).ToArray();
            Assert.Equal(SAAStatus.Success, saa.writeBlock(0x43, 0x30, block));
            // The 0xEE bytes written to command 0x02 must not appear in the reads of commands 0x30
            // and 0x31.
            Assert.Equal(SAAStatus.Success, saa.writeBlock(0x43, 0x02, Enumerable.Repeat((byte)0xEE, 194).ToArray()));
            // This overload sends 192 of the 194 bytes, and the trailing true selects the chunked
            // mode.
            Assert.Equal(SAAStatus.Success, saa.writeBlock(0x43, 0x31, 192, other, true));

            // With true, readBlock returns 96 bytes, so only the first 96 written bytes come back.
            BlockEncodedResult read = saa.readBlock(0x43, 0x30, true);
            byte[] read_other;
            Assert.Equal(SAAStatus.Success, saa.readBlock(0x43, 0x31, out read_other, true));

            Assert.True(read.Success);
            Assert.Equal(block.Take(96), read.Bytes);
            Assert.Equal(other.Take(96), read_other);
        }

        [Fact]
        public void Block_lengths_past_the_limits_are_refused()
        {
            SMBusAdapter saa = Discover_1x();

            // A plain block write of 33 bytes is refused.
            Assert.Equal(SAAStatus.InvalidLength, saa.writeBlock(0x44, 0x08, new byte[33]));
            // A count of 96 without the chunked flag is refused as well.
            Assert.Equal(SAAStatus.InvalidLength, saa.writeBlock(0x44, 0x08, 96, new byte[194]));
        }
    }
}
