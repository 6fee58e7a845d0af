using System.Linq;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class UsbiaAdapterTests : StandInTest
    {
        [Fact]
        public void Discover_sorted_orders_adapters_by_serial_number()
        {
            string first = Plug("usbia-sort-a", "2.0.17"), second = Plug("usbia-sort-b", "2.0.17");
            Assert.Equal(SAAStatus.Success, Discover_2x(first).SetSerialNumber(300));
            Assert.Equal(SAAStatus.Success, UsbiaAdapter.Adapters.Find(a => a.USB_Pathname == second).SetSerialNumber(20));

            UsbiaAdapter.Discover(true);

            UsbiaAdapter[] sorted = UsbiaAdapter.Adapters.Where(a => a.Version.Major == 2).ToArray();
            Assert.Equal(new[] { second, first }, sorted.Select(a => a.USB_Pathname));
            Assert.Equal(new[] { 20, 300 }, sorted.Select(a => a.SerialNumber));
        }

        [Fact]
        public void Download_Latest_Firmware_writes_and_verifies_the_embedded_image()
        {
            UsbiaAdapter usbia = Discover_2x(Plug("usbia-latest", "2.0.17"));
            Assert.Equal(SAAStatus.Success, usbia.writeEeprom(0, 4, new byte[] { 1, 2, 3, 4 }));

            usbia.Download_Latest_Firmware(true);

            byte[] back = new byte[4];
            Assert.Equal(SAAStatus.Success, usbia.readEeprom(0, 4, ref back));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, back);
        }

        [Fact]
        public void Rediscovered_adapter_reports_an_unplug_once()
        {
            string pathname = Plug("usbia-rediscover", "2.0.17");
            int detached = 0;
            System.EventHandler<UsbiaAdapter.USBDetachedEventArgs> count = (s, e) => { if (e.Adapter.USB_Pathname == pathname) detached++; };
            UsbiaAdapter.Discover();
            UsbiaAdapter.Discover();
            UsbiaAdapter.USBDetached += count;
            try
            {
                UsbHid.UsbHid.Unplug(pathname);
            }
            finally
            {
                UsbiaAdapter.USBDetached -= count;
            }
            Assert.Equal(1, detached);
        }
    }
}
