using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class OfflineAdapterTests
    {
        [Fact]
        public void Offline2_keeps_the_major_settings_it_is_given()
        {
            ISMBusAdapter offline = new SMBusOfflineAdapter2();

            SMBusAdapter.SetMajorResult result = offline.setMajorSettings(SMBusAdapter.BusSpeed.Speed400KHz, true, null, false);

            Assert.Equal(SMBusAdapter.BusSpeed.Speed400KHz, result.New.Speed);
            Assert.True(result.New.PEC);
            Assert.True(result.Modified);
            Assert.Equal(SAAStatus.Success, offline.setMajorSettings(new SMBusAdapter.MajorSettings { PEC = false }, false));
            Assert.False(offline.getMajorSettings().PEC);
        }
    }
}
