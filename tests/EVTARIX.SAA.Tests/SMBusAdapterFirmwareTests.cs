using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class SMBusAdapterFirmwareTests : StandInTest
    {
        [Fact]
        public void Download_Latest_Firmware_writes_and_verifies_the_embedded_image()
        {
            SMBusAdapter saa = Discover_1x();
            Assert.Equal(SAAStatus.Success, saa.writeEeprom(0, 4, new byte[] { 1, 2, 3, 4 }));

            saa.Download_Latest_Firmware(true);

            byte[] back = new byte[4];
            Assert.Equal(SAAStatus.Success, saa.readEeprom(0, 4, ref back));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, back);
        }
    }
}
