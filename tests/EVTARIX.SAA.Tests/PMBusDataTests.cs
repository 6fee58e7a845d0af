/*
 * Exercises the PMBus value types and the result types built on them. It covers parsing hex
 * strings, signed and unsigned conversion, equality, cloning, and byte insertion and extraction in
 * blocks. It also checks how a result's status decides whether it exposes bytes and what its text
 * says.
 */
using EVTARIX.Misc;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class PMBusDataTests
    {
        [Fact]
        public void PMBus_values_convert_compare_and_clone()
        {
            PMBusByte a_byte = new PMBusByte("0xFF");
            // 0xFF read as a signed byte is -1 in two's complement.
            Assert.Equal(-1, a_byte.To_Int8());
            Assert.Equal("0xFF", a_byte.Hex);
            Assert.True(a_byte == new PMBusByte(0xFF));
            Assert.True(a_byte != null);

            // In "12 34" the first pair is the high byte, so Hi_Byte is 0x12 and To_Uint16 gives
            // 0x1234.
            PMBusWord word = new PMBusWord("12 34");
            PMBusWord copy = word.Clone();
            copy.Lo_Byte = 0;
            Assert.Equal(0x12, word.Hi_Byte);
            Assert.Equal(0x1234, word.To_Uint16());
            Assert.Equal("12-34", word.ToString(HexFormat.DashUpper));
            // Clone gives an independent copy: clearing copy.Lo_Byte leaves the original's 0x34
            // untouched.
            Assert.Equal(0x34, word.Lo_Byte);
            Assert.False(word.Equals((IWord)copy));
            Assert.True(word.Equals((IWord)word.Clone()));
            // Six hex digits are more than a word's two bytes, so parsing throws.
            Assert.Throws<HexParseException>(() => new PMBusWord("123456"));

            // A block of length 4 with the given bytes placed first and zeros after them, read as
            // a big-endian 0x01020000.
            PMBusBlock block = new PMBusBlock(4, 1, 2);
            Assert.Equal(new byte[] { 1, 2, 0, 0 }, block.Bytes);
            Assert.Equal(0x01020000u, block.To_Uint32());
            // The uint constructor lays out bytes most significant first, so it equals the block
            // built byte by byte.
            Assert.Equal(new PMBusBlock((uint)0x01020000), block);
            block.Insert(2, new byte[] { 9 });
            // After 9 goes in at index 2, taking two bytes from index 1 gives { 2, 9 }.
            Assert.Equal(new byte[] { 2, 9 }, block.Extract(1, 2));
            Assert.Equal(-2, new PMBusBlock("FFFE").To_Int16());
            Assert.True(new PMBusBlock("FF FF").Is_All(0xFF));
            // An empty block is never "all" of any value.
            Assert.False(new PMBusBlock(new byte[0]).Is_All(0x00));
            Assert.Equal("0x0102", ((IBlock)new PMBusBlock((ushort)0x0102)).Clone().Hex);
        }

        [Fact]
        public void Results_report_their_status_and_data()
        {
            // Data is settable after construction, and Bytes then wraps the single byte.
            ByteEncodedResult read = new ByteEncodedResult { SAA_Status = SAAStatus.Success };
            read.Data.Byte = 0x5A;
            ByteEncodedResult nacked = new ByteEncodedResult { SAA_Status = SAAStatus.InvalidResponse };
            WordEncodedResult known = new WordEncodedResult(0x12, 0x34);
            AdapterResult result = new AdapterResult(SAAStatus.Success);
            result.Success = false;

            Assert.Equal(new byte[] { 0x5A }, read.Bytes);
            Assert.Equal("0x5A", read.ToString());
            // Any status other than success gives null Bytes, and InvalidResponse prints as
            // "NACK".
            Assert.Null(nacked.Bytes);
            Assert.Equal("NACK", nacked.ToString());
            Assert.Equal(0x1234, ((IReadWordResult)known).Word.To_Uint16());
            Assert.Equal(SAAStatus.GeneralFailure, WordEncodedResult.Error().SAA_Status);
            Assert.Equal(2, new BlockEncodedResult(SAAStatus.Success, new byte[] { 1, 2 }).Length);
            Assert.Null(new BlockEncodedResult(SAAStatus.InvalidLength, null).Bytes);
            // Clearing Success on a successful result turns its status into SimulatedError.
            Assert.Equal(SAAStatus.SimulatedError, result.SAA_Status);
            Assert.Equal("SIMULATED ERROR", result.SAA_Status_String);
            Assert.Equal("UNSUPPORTEDFEATURE", SAA.Status(SAAStatus.UnsupportedFeature));
            // A null status maps to "UNKNOWN", while known statuses map to upper-case names.
            Assert.Equal("UNKNOWN", SAA.Status(null));
        }
    }
}
