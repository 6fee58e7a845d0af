using System.Collections.Generic;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class SMBusAdapterSettingsLinesTests : StandInTest
    {
        [Fact]
        public void setControl_drives_a_line_low_and_high_on_a_fresh_adapter()
        {
            List<string> updates = new List<string>();
            System.EventHandler<SMBusAdapter.ControlLineUpdatedEventArgs> record = (s, e) => updates.Add(e.Msg);
            SMBusAdapter saa = Discover_1x();
            SMBusAdapter.ControlLineUpdated += record;
            try
            {
                Assert.Equal(SAAStatus.Success, saa.setControl(2, LogicLevel.Low));
                Assert.Equal(LogicLevel.Low, saa.getControl(2).Level);
                Assert.Equal(LogicLevel.High, saa.getControl(3).Level);

                Assert.Equal(SAAStatus.Success, saa.setControl(2, true));
                Assert.Equal(LogicLevel.High, saa.getControl(2).Level);
            }
            finally
            {
                SMBusAdapter.ControlLineUpdated -= record;
            }
            Assert.Contains("CONTROL2 now Low", updates);
            Assert.Contains("CONTROL2 now High", updates);
        }
    }
}
