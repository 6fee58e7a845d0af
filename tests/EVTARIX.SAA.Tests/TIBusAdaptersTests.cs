using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class TIBusAdaptersTests : StandInTest
    {
        [Fact]
        public void Discover_then_words_written_read_back()
        {
            using (TIBusAdapters adapters = new TIBusAdapters())
            {
                Assert.Equal(1, adapters.Discover());
                Assert.True(adapters.Write_Word(1, 0x52, 0x10, 0xAB, 0xCD).Success);
                Assert.True(adapters.Write_Word(1, 0x52, 0x11, "0x0102").Success);

                IReadWordResult first = adapters.Read_Word(1, 0x52, 0x10), second = adapters.Read_Word(1, 0x52, 0x11);
                Assert.Equal(new byte[] { 0xAB, 0xCD }, first.Bytes);
                Assert.Equal(0xAB, first.Word.Hi_Byte);
                Assert.Equal(0x0102, second.Word.To_Uint16());
            }
        }
    }
}
