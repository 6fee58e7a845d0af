using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class SMBusAdapterReportingTests : StandInTest
    {
        [Fact]
        public void Rediscovered_adapter_reports_an_unplug_once()
        {
            string pathname = Plug("saa-rediscover", "1.0.12");
            int detached = 0;
            System.EventHandler<SMBusAdapter.USBDetachedEventArgs> count = (s, e) => { if (e.Adapter.USB_Pathname == pathname) detached++; };
            SMBusAdapter.Discover();
            SMBusAdapter.Discover();
            SMBusAdapter.USBDetached += count;
            try
            {
                UsbHid.UsbHid.Unplug(pathname);
            }
            finally
            {
                SMBusAdapter.USBDetached -= count;
            }
            Assert.Equal(1, detached);
        }
    }
}
